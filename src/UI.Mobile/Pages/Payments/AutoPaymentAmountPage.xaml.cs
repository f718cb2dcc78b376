/*
 * Shows the auto-payment amount screen bound to an AutoPaymentBaseModel, hooking its mailbox and
 * announcement messages while the page is visible. On the first appearance only, it loads mail
 * notifications and "Premiums" announcements off the UI thread. It then rebuilds the announcement
 * carousel on the main thread. Expanded or collapsed state comes from the session model.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Payments;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPaymentAmountPage : ContentPage
    {
        /// <summary>
        /// The model given to the second constructor, also used as BindingContext.
        /// </summary>
        AutoPaymentBaseModel _localViewModal;

        public AutoPaymentAmountPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }

        public AutoPaymentAmountPage(AutoPaymentBaseModel autoPaymentBaseModel)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            _localViewModal = autoPaymentBaseModel;
            BindingContext = autoPaymentBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscribes in OnDisappearing, so each visible period holds one
            // subscription.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loaded gates the one-time load; it is cleared below, so later appearances only
            // resubscribe.
            if (_localViewModal.Loaded)
            {
                // Not awaited, so OnAppearing returns and Loaded is cleared before loading
                // finishes.
                Task.Run(async () =>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                    // Carousel children and bound properties are changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                       {
                           var AnnouncementDetails = _localViewModal.AnnouncementDetails;
                           // Clearing first keeps one carousel, sized by the announcement count.
                           AnnouncementCarouselContainer.Children.Clear();
                           AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                           // Not collapsed means expanded: height 60, down arrow, carousel
                           // started. Otherwise height 21, up arrow, not started.
                           if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
                           {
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

                // The title is set through the BasePageModel cast of BindingContext.
                if (BindingContext != null)
                {
                    (BindingContext as BasePageModel).NavigationPageTitle = "Amount";
                }
                _localViewModal.Loaded = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
