/*
 * Code-behind for the mailbox tab page, which creates its own page model and uses it as the
 * binding context. Each appearance subscribes the model to mail and announcement messages, and
 * each disappearance unsubscribes them. When the model's Loaded flag is set, announcements are
 * loaded on a background task and the carousel is then built on the main thread; site links are
 * also fetched and Loaded is cleared. Group headers toggle an Expanded flag in the model's full
 * group list, and the displayed groups are rebuilt from it. Changing the sort picker reloads the
 * list unless the model says the change came from the details page.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MailboxPage : ContentPage
    {
        /// <summary>
        /// Built by the page itself; both constructors create a fresh model with this page's
        /// Navigation, and the same instance is handed to each detail page pushed from here.
        /// </summary>
        private readonly MailboxPageModel _localViewModal;
        public bool IsReadytoLoadCarousel = false;
        public MailboxPage()
        {
            InitializeComponent();
            _localViewModal = new MailboxPageModel(Navigation);
            BindingContext = _localViewModal;
        }
        public MailboxPage(MailboxPageModel localViewModel)
        {
            InitializeComponent();
            _localViewModal = new MailboxPageModel(Navigation);
            BindingContext = _localViewModal;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loaded gates the one-off loading below; it is cleared at the end, so later
            // appearances skip the reload unless it is set true again.
            if (!_localViewModal.Loaded)
                return;

            // Announcements load off the UI thread, and the carousel is only touched inside
            // BeginInvokeOnMainThread because view children must change on the main thread.
            Task.Run(async () =>
            {
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                        // The session's collapsed flag picks the state: collapsed gives height 21,
                        // the up arrow and a false start message; expanded gives height 60, the
                        // down arrow and true.
                        if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            _localViewModal.AnnouncementIsExpanded = false;
                            _localViewModal.AnnouncementLayoutHeight = 21;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                        else
                        {
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                    }
                });
            });
            Task.Run(async () =>
            {
                await _localViewModal.GetSiteLinks();
            });
            // Runs as soon as both tasks are started, not after they finish.
            _localViewModal.Loaded = false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
        private async void lvMailbox_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            var selectedMessage = e.SelectedItem as CALDAZAMailMessage;
            if (!selectedMessage.IsRead)
            {
                selectedMessage.IsRead = false;
                await _localViewModal.UpdateReadUnreadSelectedMail(selectedMessage, true);
            }              
            // Drops the carousel subscription before leaving, then opens the details page with
            // this page's model.
            MessagingCenter.Unsubscribe<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel");
            await Navigation.PushAsync(new InboxDetailsPage(selectedMessage,_localViewModal));
        }
        private void ViewCell_Tapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Keeps a single highlighted row: the previously tapped cell goes back to
                // transparent, and the new one is tinted and remembered.
                if (_localViewModal.LastViewCell != null)
                {
                    _localViewModal.LastViewCell.View.BackgroundColor = Color.Transparent;
                }
                var viewCell = (ViewCell)sender;
                if (viewCell.View != null)
                {
                    viewCell.View.BackgroundColor = (Color)Color.FromHex("#ebf0eb");
                    _localViewModal.LastViewCell = viewCell;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back press, so the page stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //To remove the back button in my mailbox page.
            return true;
        }
        private void MailMessageHeader_Tabbed(object sender, EventArgs e)
        {
            // The header grid's first gesture recognizer carries its group as CommandParameter.
            // The group is found by Title in _expandedGroups, and that index is used in
            // _allGroups, which relies on both lists sharing order, as UpdateListContent builds
            // them; tapping the third header flips _allGroups[2].
            var tapGestureRecognizer = (TapGestureRecognizer)((Grid)sender).GestureRecognizers[0];
            var msGroup = (MailMessageGroup)tapGestureRecognizer.CommandParameter;
            var g = _localViewModal._expandedGroups.Where((message) => message.Title == msGroup.Title).FirstOrDefault();
            var index = _localViewModal._expandedGroups.IndexOf(g);
            _localViewModal._allGroups[index].Expanded = !_localViewModal._allGroups[index].Expanded;
            UpdateListContent();
        }
        private void UpdateListContent()
        {
            try
            {
                // Builds a new collection of copies, so the full groups in _allGroups keep all
                // their messages.
                _localViewModal._expandedGroups = new ObservableCollection<MailMessageGroup>();
                foreach (MailMessageGroup group in _localViewModal._allGroups)
                {
                    var newGroup = new MailMessageGroup(group.Title, group.Expanded);
                    // Keeps the full message count, so a collapsed header, which gets no items,
                    // still has its total.
                    newGroup.MailMessageCount = group.Count;
                    if (group.Expanded)
                    {
                        foreach (CALDAZAMailMessage item in group)
                        {
                            newGroup.Add(item);
                        }
                    }
                    _localViewModal._expandedGroups.Add(newGroup);
                }
                _localViewModal.GroupedMessage = _localViewModal._expandedGroups;
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void pickerArrangeBy_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A change flagged as coming from the details page is skipped once, and the flag is
            // reset.
            if (_localViewModal.FromDetailsPage == false)
            {
                if (_localViewModal.GroupedMessage != null && _localViewModal.GroupedMessage.Count > 0)
                {
                    // Scrolls to the first message of the first group with a nonzero count before
                    // reloading.
                    var dt = _localViewModal.GroupedMessage.Where(dg => dg.MailMessageCount > 0).FirstOrDefault();
                    if (dt != null && dt.Count > 0)
                    {
                        lvMailbox.ScrollTo(dt[0], dt, ScrollToPosition.Center, false);
                    }
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _localViewModal.SelectAllCheckBox.IsChecked = false;
                    // Clears any multi-selection, because the list is about to be replaced.
                    _localViewModal.SelectedMailIds = null;
                    await _localViewModal.GetMailboxList();
                    // The freshly loaded groups become the full list, then the rebuild shows items
                    // only for expanded groups.
                    _localViewModal._allGroups = _localViewModal.GroupedMessage;
                    UpdateListContent();
                });
            }
            else
            {
                _localViewModal.FromDetailsPage = false;
            }
        }
    }
}
