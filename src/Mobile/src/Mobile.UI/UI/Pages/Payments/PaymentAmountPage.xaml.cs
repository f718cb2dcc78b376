/*
 * Runs a payment amount page whose lifecycle handlers drive a shared payment page model. A
 * constructor hands the model to the page as both a field and the binding context. Each appearance
 * subscribes the model to mailbox and announcement-popup notifications, and each disappearance
 * unsubscribes them. The mail and "Premiums" announcement load runs only while the model's Loaded
 * flag is true, and that flag is then cleared. When announcements are ready, the page rebuilds the
 * carousel on the main thread and sets its expanded or collapsed state from the session.
 */
using CALDAZA.UI.Mobile.Controls;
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
    public partial class PaymentAmountPage : ContentPage
    {
        /// <summary>
        /// Same instance as the binding context when the model constructor is used; every lifecycle
        /// handler reads it.
        /// </summary>
        private OneTimePaymentBaseModel _localViewModal;

        public PaymentAmountPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);
        }

        /// <summary>
        /// Storing the model in both places lets code-behind and XAML bindings act on one object.
        /// </summary>
        public PaymentAmountPage(OneTimePaymentBaseModel oneTimeBaseModel)
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);
            _localViewModal = oneTimeBaseModel;
            this.BindingContext = oneTimeBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            //Subscribe the Mailbox Notification
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Subscriptions repeat on every appearance to pair with OnDisappearing, but the load
            // below runs only while Loaded is true; Loaded is cleared at the end, so later
            // appearances only resubscribe.
            if (!_localViewModal.Loaded) return;

            // The load is started without awaiting, so the title and the Loaded reset below take
            // effect before it finishes.
            Task.Run(async () =>
            {
                //Load Mail Notification
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // The Task.Run body runs off the UI thread, and the view tree may only be changed
                // on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        // Clearing first keeps a single carousel if this block runs again.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // Not collapsed gives height 60, a down arrow and true sent to start the
                        // carousel; collapsed gives 21, an up arrow and false.
                        if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
                        {//Expanded version
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            //MESSAGING CENTER: To trigger the banner message
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            _localViewModal.AnnouncementIsExpanded = false;
                            _localViewModal.AnnouncementLayoutHeight = 21;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            //MESSAGING CENTER: To trigger the banner message
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });

            // The cast requires the binding context to derive from BasePageModel.
            if (this.BindingContext != null)
                ((BasePageModel)this.BindingContext).NavigationPageTitle = "Amount";


            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The page holds no notification subscriptions while it is hidden.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
