/*
 * Code-behind for a trash mailbox page that binds to a MailboxPageModel and routes list, header,
 * picker and back-button events to it. On each appearance it subscribes to mail and announcement
 * messages. Only while the model's Loaded flag is set does it load announcements in the
 * background, rebuild the carousel on the main thread, fetch site links and then clear Loaded.
 * Grouped mail is held in two model collections: _allGroups keeps every group with its Expanded
 * flag, and UpdateListContent derives _expandedGroups from it and publishes that as GroupedMessage
 * for the list.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Converter;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrashMailboxPage : ContentPage
    {
        private readonly MailboxPageModel _localViewModal;
        public bool IsReadytoLoadCarousel = false;
        public TrashMailboxPage()
        {
            InitializeComponent();
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Mailbox");
            };
            _localViewModal = new MailboxPageModel(Navigation);
            BindingContext = _localViewModal;
        }
        public TrashMailboxPage(MailboxPageModel localViewModel)
        {
            InitializeComponent();
            _localViewModal = new MailboxPageModel(Navigation);
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Mailbox");
            };
            BindingContext = _localViewModal;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These subscriptions are made on every appearance and are paired with the
            // unsubscribes in OnDisappearing, so they are not left active while the page is
            // hidden.
            _localViewModal.SubscribeMailNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // When Loaded is false, both loads below are skipped, so announcements and site links
            // reload only on appearances where the model has Loaded set.
            if (!_localViewModal.Loaded)
                return;
            Task.Run(async () =>
            {
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                // The loop above runs on a thread-pool task, so changes to the carousel container
                // and the announcement layout are marshalled back to the UI thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var Data = _localViewModal.AnnouncementDetails;
                        // The container is cleared before the new view is added, so repeated loads
                        // replace the carousel instead of stacking copies of it.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));


                        // The session's collapsed flag chooses the layout: expanded uses height 60
                        // and a down arrow, collapsed uses 21 and an up arrow. The bool sent
                        // through MessagingCenter tells the carousel which state applies.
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
                    }

                });
            });
            Task.Run(async () =>
            {
                await _localViewModal.GetSiteLinks();
            });
            // Loaded is cleared right away, before either background task finishes.
            this._localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
        private async void lvMailbox_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // ItemSelected also fires with a null item when the selection is cleared, and that
            // case is ignored.
            if (e.SelectedItem == null)
                return;

            CALDAZAMailMessage selectedMessage = e.SelectedItem as CALDAZAMailMessage;
            if (!selectedMessage.IsRead)
            {
                selectedMessage.IsRead = false;
                await _localViewModal.UpdateReadUnreadSelectedMail(selectedMessage, false);
            }
            // The carousel start message is unsubscribed before the details page is pushed over
            // this one.
            MessagingCenter.Unsubscribe<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel");
            await Navigation.PushAsync(new TrashDetailsPage(selectedMessage, _localViewModal));
        }


        private void ViewCell_Tapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Resets the previously highlighted cell and tints the tapped one, then stores it
                // in LastViewCell so only one cell stays highlighted across taps.
                if (_localViewModal.LastViewCell != null && _localViewModal.LastViewCell.View != null)
                    _localViewModal.LastViewCell.View.BackgroundColor = Color.Transparent;
                ViewCell viewCell = (ViewCell)sender;
                if (viewCell.View != null)
                {
                    viewCell.View.BackgroundColor = (Color)ColorConverters.FromHex("#ebf0eb");
                    _localViewModal.LastViewCell = viewCell;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so this page is not popped by it.
            return true;
        }


        private void MailMessageHeader_Tabbed(object sender, EventArgs e)
        {
            TapGestureRecognizer r = (TapGestureRecognizer)((Grid)sender).GestureRecognizers[0];
            MailMessageGroup msGroup = (MailMessageGroup)r.CommandParameter;
            // The tapped header is located by title in _expandedGroups, and its index is used in
            // _allGroups. This works because UpdateListContent adds one entry per group in the
            // same order, so tapping the third header toggles _allGroups[2].Expanded.
            var g = _localViewModal._expandedGroups.Where(message => message.Title == msGroup.Title).FirstOrDefault();
            var con = _localViewModal._expandedGroups.IndexOf(g);
            _localViewModal._allGroups[con].Expanded = !_localViewModal._allGroups[con].Expanded;
            UpdateListContent();
        }
        private void UpdateListContent()
        {
            // A new collection is built each time rather than editing the bound one.
            // MailMessageCount keeps the full count even for collapsed groups, which hold no
            // items.
            _localViewModal._expandedGroups = new ObservableCollection<MailMessageGroup>();
            foreach (MailMessageGroup group in _localViewModal._allGroups)
            {
                var temp = new MailMessageGroup(group.Title, group.Expanded);
                temp.MailMessageCount = group.Count;
                if (group.Expanded)
                {
                    foreach (var item in group)
                    {
                        temp.Add(item);
                    }
                }
                _localViewModal._expandedGroups.Add(temp);
            }

            _localViewModal.GroupedMessage = _localViewModal._expandedGroups;
        }

        private void pickerArrangeBy_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When FromDetailsPage is true, a picker change only clears that flag and does not
            // reload the list.
            if (!_localViewModal.FromDetailsPage)
            {
                if (_localViewModal.GroupedMessage != null && _localViewModal.GroupedMessage.Count > 0)
                {
                    // The first group with messages is chosen even if it is collapsed. The
                    // result.Count check then allows a scroll only when that group is expanded and
                    // holds items. The scroll uses the list as it was before the reload below.
                    var result = _localViewModal.GroupedMessage.Where(dg => dg.MailMessageCount > 0).FirstOrDefault();
                    if (result != null && result.Count > 0)
                        lvTrashMailbox.ScrollTo(result[0], result, ScrollToPosition.Center, false);
                }
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    _localViewModal.SelectAllCheckBox.IsChecked = false;
                    _localViewModal.SelectedMailIds = null;
                    await _localViewModal.GetTrashMailboxList();
                    // The reloaded GroupedMessage becomes the new _allGroups, and it is then
                    // rebuilt into the expanded view.
                    _localViewModal._allGroups = _localViewModal.GroupedMessage;
                    UpdateListContent();
                });
            }
            else
                _localViewModal.FromDetailsPage = false;
        }
    }
}
