/*
 * Runs the recurring auto-payment screen and binds it to an AutoPaymentBaseModel, either a new one
 * or one passed in for editing an existing enrollment. Each time the page appears it subscribes to
 * mailbox and announcement messages. On the first appearance after the model's Loaded flag is set,
 * it loads mail and the "Premiums" announcements on a background task, then rebuilds the
 * announcement carousel on the main thread. Disappearing unsubscribes both, so every appearance
 * has a matching unsubscribe.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Payments;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPaymentPage : ContentPage
    {
        /// <summary>
        /// One model instance, also used as BindingContext, shared by the constructors and both
        /// lifecycle handlers.
        /// </summary>
        private AutoPaymentBaseModel _localViewModal;

        public AutoPaymentPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            this._localViewModal = new AutoPaymentBaseModel(Navigation);
            this.BindingContext = this._localViewModal;
        }
        public AutoPaymentPage(AutoPaymentBaseModel model)
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            this._localViewModal = model;
            this.BindingContext = _localViewModal;
            // Copies the stored enrollment's account, amount, effective period and interval into
            // the model's editable state. EditRecurringEnrollment must be non-null, or this line
            // throws a NullReferenceException.
            this._localViewModal.SetSelectedAccount(model.EditRecurringEnrollment.PaymentMethodID);
            this._localViewModal.SetAmountFromAPI(model.EditRecurringEnrollment);
            this._localViewModal.SetEffectivePeriodFromAPI(model.EditRecurringEnrollment);
            this._localViewModal.SetPaymentInterval(model.EditRecurringEnrollment);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (_localViewModal.Loaded)
            {
                Task.Run(async () =>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                    // The work above runs on a thread-pool thread, and the carousel and layout
                    // changes below must be made on the main UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            //Clear the children before re-adding the Announcements Carousel 
                            //otherwise these lines will add another announcement element
                            var annv = _localViewModal.AnnouncementDetails;
                            AnnouncementCarouselContainer.Children.Clear();
                            AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                            // Restores the expand state saved in the session. Expanded uses height
                            // 60, a down arrow and a true start message. Collapsed uses height 21,
                            // an up arrow and a false message.
                            if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                            {
                                _localViewModal.AnnouncementIsExpanded = true;
                                _localViewModal.AnnouncementLayoutHeight = 60;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                                MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel",  true);
                            }
                            else
                            {
                                _localViewModal.AnnouncementIsExpanded = false;
                                _localViewModal.AnnouncementLayoutHeight = 21;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                                MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                            }
                        }
                    });
                        
                });

                //Update Page Title
                if (BindingContext != null)
                    (BindingContext as BasePageModel).NavigationPageTitle = "Recurring";

                // Cleared without awaiting the task, so a load that is still in progress is not
                // started again on the next appearance.
                _localViewModal.Loaded = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Matches the subscriptions made in OnAppearing so that handlers are not left
            // registered while the page is hidden.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
