/*
 * Code-behind for a transaction detail screen that builds its page model, optionally around a
 * selected Transaction, and binds the page to it. Each time the page appears, it subscribes the
 * model to mailbox and announcement-popup messages, and it unsubscribes them when the page
 * disappears. When the model's Loaded flag is set, it fetches the "Premiums" announcements on a
 * background task. Then, on the main thread, it rebuilds the carousel and sets it expanded or
 * collapsed from the session's saved state.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Payments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System;
using CALDAZA.UI.Mobile.Models;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionDetailPage : ContentPage
    {
        /// <summary>
        /// Created in either constructor and used as the BindingContext; every lifecycle override
        /// reads it.
        /// </summary>
        TransactionDetailPageModel _localViewModal;

        #region "Constructor"
        public TransactionDetailPage()
        {
            InitializeComponent();

            ((ContentPage)this).On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            this._localViewModal = new TransactionDetailPageModel(Navigation);
            this.BindingContext = _localViewModal;

        }
        public TransactionDetailPage(Transaction SelectedTransaction)
        {
            InitializeComponent();

            ((ContentPage)this).On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            this._localViewModal = new TransactionDetailPageModel(Navigation, SelectedTransaction);
            this.BindingContext = _localViewModal;

        }
        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Stop Eariler call
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // The announcement load runs only when Loaded is true; Loaded is cleared below, so
            // later appearances skip it unless the model sets it again.
            if (!_localViewModal.Loaded) return;

            // The fetch runs off the UI thread and is not awaited, so Loaded is cleared at once
            // while the load may still be running.
            System.Threading.Tasks.Task.Run(async () =>
            {
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // Child views and bound properties are changed only on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel) return;
                    var localAnnouncements = _localViewModal.AnnouncementDetails;

                    // Clearing first keeps a single carousel view in the container across reloads;
                    // the new view is given the announcement count.
                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                    // If not collapsed, the panel gets a height of 60 with a down arrow and the
                    // carousel is told to start; if collapsed, it gets 21 with an up arrow and
                    // false is sent.
                    if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                    {
                        _localViewModal.AnnouncementIsExpanded = true;
                        _localViewModal.AnnouncementLayoutHeight = 60;
                        _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                        MessagingCenter.Send<string, Boolean>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                    }
                    else
                    {
                        _localViewModal.AnnouncementIsExpanded = false;
                        _localViewModal.AnnouncementLayoutHeight = 21;
                        _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                        MessagingCenter.Send<string, Boolean>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                    }

                });
            });
            _localViewModal.Loaded = false;


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Undoes the two subscriptions made in OnAppearing.
            this._localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
