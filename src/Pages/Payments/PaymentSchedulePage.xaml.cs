/*
 * Code-behind for a payment schedule page that drives its bound one-time payment model through the
 * page lifecycle. Each appearance subscribes the model to mailbox and announcement popup messages,
 * and each disappearance unsubscribes them. When the model's Loaded flag is set, it loads mail
 * notifications and "Premiums" announcements in the background, then rebuilds the announcement
 * carousel on the main thread.
 */
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Payments;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Timers;
using System;
using System.Linq;
using CALDAZA.UI.Mobile.Controls;
using System.Threading.Tasks;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    public partial class PaymentSchedulePage
    {
        /// <summary>
        /// Set only by the constructor that takes a model, and shared by both lifecycle handlers.
        /// </summary>
        private OneTimePaymentBaseModel _localViewModal = null;
        public PaymentSchedulePage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
        }

        public PaymentSchedulePage(OneTimePaymentBaseModel oneTimeBaseModel)
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            this._localViewModal = oneTimeBaseModel;
            this.BindingContext = oneTimeBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These subscriptions run on every appearance, before the Loaded check, and are paired
            // with the unsubscribes in OnDisappearing.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // When Loaded is false, the reload, the title update and the reset below are all
            // skipped.
            if (!_localViewModal.Loaded)
                return;

            // Loading runs off the UI thread, and OnAppearing continues without waiting for it.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                // The carousel and the expanded-state properties are changed on the main thread,
                // after both loads have finished.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if(_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var lst = _localViewModal.AnnouncementDetails;
                        // Clearing first means the container holds exactly one carousel, sized by
                        // the announcement count.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // The session flag picks the state: open uses height 60, a down arrow and
                        // sends true; collapsed uses 21, an up arrow and sends false.
                        if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
                        {
                            //Default to open
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            _localViewModal.AnnouncementIsExpanded = false;
                            _localViewModal.AnnouncementLayoutHeight = 21;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                   
                });

            });

            if (BindingContext != null)
                (BindingContext as BasePageModel).NavigationPageTitle = "Date";

            // Loaded is cleared as soon as the task starts, so later appearances skip reloading
            // until the model sets it again.
            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
