/*
 * Code-behind for a statement screen: it creates its own page model, binds to it and drives
 * mailbox and announcement setup from the page lifecycle. Subscriptions are added on each
 * appearance and removed on each disappearance. While the model's Loaded flag is set, appearing
 * loads mail notifications and "Premiums" announcements in the background, then rebuilds the
 * announcement carousel on the main thread.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    /// <summary>
    /// Statement Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatementPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and used as both the binding context and the target of
        /// every lifecycle call.
        /// </summary>
        private PageModels.Payments.StatementPageModel _localViewModal;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public StatementPage()
        {

            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            _localViewModal = new PageModels.Payments.StatementPageModel();
            BindingContext = _localViewModal;
        }

        #endregion

        #region Events

        /// <summary>
        /// Override the OnAppearing handler
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (_localViewModal.Loaded)
            {
                // Not awaited, so OnAppearing returns at once and Loaded is cleared before the
                // loads finish.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                    // The container and bound layout properties are changed on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                            {
                                var data = _localViewModal.AnnouncementDetails;
                                // Clearing first leaves a single carousel in the container.
                                AnnouncementCarouselContainer.Children.Clear();
                                AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                                // Not collapsed gives height 60, the down arrow and a start
                                // message of true; collapsed gives height 21, the up arrow and
                                // false.
                                if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed.Equals(false))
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

                // Later appearances skip the background load while this flag stays false.
                _localViewModal.Loaded = false;
            }
        }

        /// <summary>
        /// Override the OnDisappearing handler
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the two subscriptions in OnAppearing, so messages are not handled while
            // the page is hidden.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        #endregion Events

    }
}
