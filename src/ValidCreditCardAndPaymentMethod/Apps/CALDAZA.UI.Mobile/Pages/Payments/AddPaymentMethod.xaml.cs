/*
 * Adds a payment method: the page builds its page model from the chosen method, binds it, and
 * passes strings posted by the embedded web view back to the model through MessagingCenter. On
 * appearing it subscribes to mailbox, announcement and callback messages. While the model's Loaded
 * flag is set, it also loads mail and "Premiums" announcements on a background task, then rebuilds
 * the announcement carousel on the main thread. On disappearing it removes those subscriptions, so
 * showing the page again does not add a second handler.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Helpers;
using CALDAZA.UI.Mobile.PageModels.Payments;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPaymentMethod : ContentPage
    {
        private AddPaymentMethodPageModel _localViewModal;
        /// <summary>
        /// Sets only the iOS safe-area option; the XAML and page model are set up by the other
        /// constructor.
        /// </summary>
        public AddPaymentMethod()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
        public AddPaymentMethod(string PaymentMethod)
        {
            InitializeComponent();
            // The model gets this page's Navigation so it can move between pages itself.
            _localViewModal = new AddPaymentMethodPageModel(Navigation, PaymentMethod);

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            this.BindingContext = _localViewModal;

            // Web view data goes out as a message rather than as a direct call, so it reaches the
            // handler subscribed in OnAppearing and is delivered only while that subscription
            // exists.
            hwvGateWay.RegisterAction(data => { CallBackFromWebview(data); });
        }

        private void CallBackFromWebview(string data)
        {
            MessagingCenter.Send<string, string>("PaymentMehtod", "CallBack", data);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribes User Mail Box Notification
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();

            // To Receive Call back from external app
            MessagingCenter.Subscribe<string, string>("PaymentMehtod", "CallBack", (sender, alert) =>
            {
                _localViewModal.CallBackFromBrowser(alert);
            });
            // Loading runs only while Loaded is true; it is cleared below, so later appearances
            // skip the reload unless the model sets the flag again.
            if (!_localViewModal.Loaded)
                return;

            // Not awaited: Loaded is cleared right away, before this load finishes.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                // The task runs off the UI thread, so view changes are sent back to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var AnnoncementSource = _localViewModal.AnnouncementDetails;
                        // Remove carousel before update
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(AnnoncementSource.Count));

                        // Expanded state uses height 60 and a down arrow and starts the carousel;
                        // collapsed uses height 21 and an up arrow and stops it.
                        if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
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

            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Unsubscribes for User Mail Box popup
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
            MessagingCenter.Unsubscribe<string, string>("PaymentMehtod", "CallBack");
            // This message is not subscribed in this page's code.
            MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "AddNew");
        }
    }
}
