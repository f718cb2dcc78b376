/*
 * Code-behind for an FAQ page that creates its page model as the binding context and passes search
 * text changes to it. On appearing it subscribes to mailbox and announcement messages. On first
 * load it fetches FAQs, category questions and announcements off the UI thread, then builds the
 * announcement carousel on the main thread. Tapping a question row toggles its answer, and fields
 * remember the last tapped row so a different row's answer can be collapsed.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    public partial class FaqPage : BaseContentPage
    {
        readonly FaqPageModel _localViewModal;
        /// <summary>
        /// The last tapped row's cell and grid; the three label and image fields below are looked
        /// up from that grid on each later tap.
        /// </summary>
        ViewCell _previousViewCell = null;
        Grid _previousparentGrid = null;
        Label _plblQuestion = null;
        Label _plblAnswer = null;
        Image _pimgExpand = null;

        public FaqPage()
        {
            InitializeComponent();

            _localViewModal = new FaqPageModel();
            BindingContext = _localViewModal;

            Appearing += (sender, e) =>
            {
                // Runs on every appearance, alongside the OnAppearing override.
                GASConnect.TrackAppPage("FAQ");
            };
        }

        private void FAQSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            _localViewModal.OnFaqSearch();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on every appearance and undone in OnDisappearing, so subscriptions don't
            // pile up.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loading runs only while Loaded is true; the flag is cleared at the end of this
            // method, so later appearances skip it unless the page model sets it again.
            if (!_localViewModal.Loaded)
                return;

            // Started without awaiting, so Loaded is cleared before this work finishes.
            Task.Run(async () =>
            {
                if (_localViewModal.FaqList == null || _localViewModal.FaqList.Count == 0)  
                    await _localViewModal.GetFaqs();

                // Refetches when the list is missing or holds exactly one entry.
                if (_localViewModal.CategoryQuestionsList == null || _localViewModal.CategoryQuestionsList.Count == 1)  
                    await _localViewModal.GetCategoryQuestions();

                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();

                // Controls and the carousel are touched only on the main thread, because this code
                // runs on a pool thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var detailsCount = _localViewModal.AnnouncementDetails;

                        // Clearing first stops repeated loads from stacking carousels; the new one
                        // is sized by the announcement count.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // The session flag picks expanded (height 60, down arrow, carousel
                        // started) or collapsed (height 21, up arrow, carousel stopped).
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

        void OnParentStackLayoutTapped(object sender, EventArgs args)
        {
            // Stays empty on the first tap, which then counts as having no previous row.
            var _prevAnswer = string.Empty;
            if (_previousViewCell != null && _previousparentGrid != null)
            {

                _plblQuestion = _previousparentGrid.FindByName<Label>("lblQuestion");
                _plblAnswer = _previousparentGrid.FindByName<Label>("lblAnswer");
                _pimgExpand = _previousparentGrid.FindByName<Image>("imgExpand");
                _prevAnswer = _plblAnswer.Text;
            }

            var layour = sender as Grid;
            var viewCell = (layour?.Parent as ViewCell);
            // Saved before toggling so the next tap can compare against this row.
            _previousViewCell = viewCell;
            _previousparentGrid = layour;


            var lblQuestion = layour.FindByName<Label>("lblQuestion");
            var lblAnswer = layour.FindByName<Label>("lblAnswer");
            var imgExpand = layour.FindByName<Image>("imgExpand");

            // With no previous answer text the answer is always shown: blue question, minus icon.
            if (string.IsNullOrEmpty(_prevAnswer))
            {
                lblAnswer.IsVisible = true;
                lblQuestion.TextColor = lblAnswer.IsVisible ? Color.FromHex("326295") : Color.FromHex("000000");
                imgExpand.Source = lblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;
            }
            else
            {
                // Rows are matched by answer text, not by control, so rows with the same answer
                // count as the same row and simply toggle.
                if (_prevAnswer.Equals(lblAnswer.Text))
                {
                    lblAnswer.IsVisible = !lblAnswer.IsVisible;
                    lblQuestion.TextColor = lblAnswer.IsVisible ? Color.FromHex("326295") : Color.FromHex("000000");
                    imgExpand.Source = lblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;

                }
                else
                {
                    lblAnswer.IsVisible = !lblAnswer.IsVisible;
                    lblQuestion.TextColor = lblAnswer.IsVisible ? Color.FromHex("326295") : Color.FromHex("000000");
                    imgExpand.Source = lblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;

                    // A different row was tapped, so the previous row is forced closed with a
                    // black question and plus icon.
                    _plblQuestion.TextColor = Color.FromHex("000000");
                    _plblAnswer.IsVisible = false;
                    _pimgExpand.Source = _plblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;

                    (_previousparentGrid as Layout)?.ForceLayout();
                    _previousViewCell?.ForceUpdateSize();

                }
            }

            (layour as Layout)?.ForceLayout();
            // The cell is resized after the relayout so the ListView picks up the height change
            // from showing or hiding the answer.
            viewCell?.ForceUpdateSize();
        }
        private void listView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var myListView = (ListView)sender;
            // Clearing the selection stops the row staying highlighted and lets the same row be
            // selected again.
            myListView.SelectedItem = null;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();

        }
    }
}
