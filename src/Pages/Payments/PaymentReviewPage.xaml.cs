/*
 * Shows a payment review screen bound to a PaymentBaseModel. Each time it appears it subscribes to
 * mailbox and announcement-popup messages, and each time it disappears it unsubscribes, so the two
 * calls pair up. While the model's Loaded flag is set, it loads mail notifications and "Premiums"
 * announcements in the background. It then rebuilds the announcement carousel on the UI thread,
 * expanded or collapsed to match the session's saved state.
 */
using CALDAZA.UI.Mobile.Controls;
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
    public partial class PaymentReviewPage : ContentPage
    {
        PaymentBaseModel _localViewModal;
         
        public PaymentReviewPage()
        {
            InitializeComponent();
            // Keeps the page content inside the iOS safe area.
            On<iOS>().SetUseSafeArea(true);
        }

        public PaymentReviewPage(PaymentBaseModel viewmodel) : this()
        {
            // Setting Loaded here makes the first appearance after construction fetch data.
            viewmodel.Loaded = true;
            this._localViewModal = viewmodel;
            this.BindingContext = viewmodel;
        }

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this._localViewModal.SubscribeMailboxNotification();
            this._localViewModal.SubscribeAnnouncementPopupMessage();
            // Subscriptions renew on every appearance, but loading runs only while Loaded is true.
            if (!this._localViewModal.Loaded) return;

            Task.Run(async () => {
               
                await this._localViewModal.LoadMailNotification();
                this._localViewModal.IsAnnouncementReadyToLoadCarousel = await this._localViewModal.LoadAnnouncementsByArea("Premiums");

                // The loading runs on a pool thread, so child views and bound properties are
                // changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {

                    if (!this._localViewModal.IsAnnouncementReadyToLoadCarousel) return;

                    // Clearing first leaves a single carousel, sized by the announcement count.
                    this.AnnouncementCarouselContainer.Children.Clear();
                    this.AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(this._localViewModal.AnnouncementDetails.Count));

                    // Collapsed gives a 21-high strip with an up arrow and tells the carousel not
                    // to start; expanded gives 60 high, a down arrow, and starts it.
                    if (this._localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                    {

                        this._localViewModal.AnnouncementIsExpanded = false;
                        this._localViewModal.AnnouncementLayoutHeight = 21;
                        this._localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                        MessagingCenter.Send<String, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);

                    }
                    else
                    {
                        this._localViewModal.AnnouncementIsExpanded = true;
                        this._localViewModal.AnnouncementLayoutHeight = 60;
                        this._localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                        MessagingCenter.Send<String, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                    }

                });
            });
            // Cleared right away, before the background load finishes, so later appearances skip
            // reloading.
            this._localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the OnAppearing subscriptions so handlers don't pile up across visits.
            this._localViewModal.UnsubscribeMailboxNotification();
            this._localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        #endregion
    }
}
