/*
 * Code-behind for a payment settings page that builds its page model from the page's navigation
 * and binds to it. Each appearance, when the model's Loaded flag allows, it subscribes to mailbox
 * and announcement messages, loads mail and "Premiums" announcements in the background, builds the
 * announcement carousel on the main thread and requests account details. Disappearing unsubscribes
 * and sets Loaded back to true, so the next appearance reloads.
 */
using CALDAZA.UI.Mobile.Controls;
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
    public partial class PaymentSettingPage : ContentPage
    {
        /// <summary>
        /// Built once in the constructor and used as the BindingContext, so the handlers below
        /// change the same state the XAML binds to.
        /// </summary>
        private PaymentSettingPageModel _localViewModal;
        public PaymentSettingPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            _localViewModal = new PaymentSettingPageModel(Navigation);
            BindingContext = _localViewModal;
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loaded is cleared at the end of this method and set again only in OnDisappearing, so
            // appearing twice in a row without disappearing skips the reload and the duplicate
            // subscriptions.
            if (!_localViewModal.Loaded)
                return;

            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();



            // Awaits run off the UI thread, so every carousel and view change is marshalled back
            // through BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                //Load Announcement Carousel
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var data = _localViewModal.AnnouncementDetails;

                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // Expanded when not collapsed: height 60, down arrow, carousel message
                        // true; collapsed gives height 21, up arrow, false.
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

            _localViewModal.IsShowPaymentMethod = false;


            Device.BeginInvokeOnMainThread(() =>
            {
                _localViewModal.GetAccountDetails();
            });

            // Set after the work above is queued, not after it finishes.
            _localViewModal.Loaded = false;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
            // Re-arms the load that OnAppearing checks for.
            _localViewModal.Loaded = true;
        }
    }
}
