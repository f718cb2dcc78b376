/*
 * Auto-payment detail page bound to a shared view model. On each appearance it subscribes to
 * mailbox and announcement messages, and only while the model's Loaded flag is set does it reload
 * mail notifications and "Premiums" announcements in the background. It then rebuilds the
 * announcement carousel on the main thread. Disappearing removes the same subscriptions, keeping
 * them paired with appearances.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Payments;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPaymentDetail : ContentPage
    {
        /// <summary>
        /// Same object as BindingContext, kept typed for the lifecycle methods.
        /// </summary>
        private readonly AutoPaymentBaseModel _localViewModal;
        public AutoPaymentDetail(AutoPaymentBaseModel viewModel)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            _localViewModal = viewModel;
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // When Loaded is false, the subscriptions above are still made but nothing is
            // reloaded.
            if (!_localViewModal.Loaded)
            {
                return;
            }

            // Runs off the UI thread and is not awaited. Only the final layout changes are
            // marshalled back to the main thread.
            _ = Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        return;
                    }
                    // Clearing first keeps repeated loads from stacking several carousels in the
                    // container.
                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                    // Session state picks the layout: expanded uses height 60, a down arrow and
                    // starts the carousel; collapsed uses 21, an up arrow and sends false.
                    if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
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
                });

            });
            // Reset as soon as the task is started, not after it finishes.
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
