/*
 * Shows the auto-payment cancellation screen, with an AutoPaymentBaseModel as both binding context
 * and holder of the page's state. Each time the page appears it subscribes the model to mailbox
 * and announcement-popup messages, and each time it disappears it unsubscribes them, so the two
 * sets of calls stay paired. Only while the model's Loaded flag is set does it fetch mail
 * notifications and "Premiums" announcements in the background, then rebuild the announcement
 * carousel on the main thread, expanded or collapsed as the session model records.
 */
namespace CALDAZA.UI.Mobile.Pages.Payments
{
    using System;

    using System.Linq;
    using System.Threading.Tasks;
    using CALDAZA.UI.Mobile.Controls;
    using CALDAZA.UI.Mobile.PageModels.Payments;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;
    using CALDAZA.UI.Mobile.Pages;
    using CALDAZA.UI.Mobile.Helpers;

    /// <summary>
    /// auto payment cancelled page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPaymentCancel : ContentPage
    {
        /// <summary>
        /// Backing field for the AutoPaymentBaseModel
        /// </summary>
        private AutoPaymentBaseModel _localViewModal;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoPaymentCancel"/> class.
        /// </summary>
        public AutoPaymentCancel()
        {
            this.InitializeComponent();
            // Keeps the page content inside the iOS safe area.
            this.On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoPaymentCancel"/> class.
        /// </summary>
        /// <param name="_LocalViewmodel">_localViewmodel parameter</param>
        public AutoPaymentCancel(AutoPaymentBaseModel _LocalViewmodel)
        {
            this.InitializeComponent();
            this.On<iOS>().SetUseSafeArea(true);
            // The lifecycle handlers below use this field rather than BindingContext; the
            // parameterless constructor leaves it unset.
            this._localViewModal = _LocalViewmodel;
            this.BindingContext = _LocalViewmodel;
        }

        /// <summary>
        /// Override appearing method
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this._localViewModal.SubscribeMailboxNotification();
            this._localViewModal.SubscribeAnnouncementPopupMessage();
            // Loaded gates the reload, so a page that reappears without the flag being set again
            // keeps its current carousel.
            if (this._localViewModal.Loaded)
            {
                // The awaits run off the UI thread, so any change to view elements has to go
                // through BeginInvokeOnMainThread.
                Task.Run(async () =>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            // Clearing first means a repeated load replaces the carousel instead
                            // of stacking a second one; the new view is sized by the announcement
                            // count.
                            AnnouncementCarouselContainer.Children.Clear();
                            AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                            // Not collapsed gives height 60, a down arrow and a start message of
                            // true; collapsed gives height 21, an up arrow and false.
                            if (this._localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
                            {
                                this._localViewModal.AnnouncementIsExpanded = true;
                                this._localViewModal.AnnouncementLayoutHeight = 60;
                                this._localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                                MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                            }
                            else
                            {
                                this._localViewModal.AnnouncementIsExpanded = false;
                                this._localViewModal.AnnouncementLayoutHeight = 21;
                                this._localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                                MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                            }
                        }
                    });
                });
                // Cleared as soon as the work is queued, not when it finishes.
                this._localViewModal.Loaded = false;
            }
        }

        /// <summary>
        /// Override disappearing method
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this._localViewModal.UnsubscribeMailboxNotification();
            this._localViewModal.UnsubscribeAnnouncementPopupMessage();
            
        }
    }
}
