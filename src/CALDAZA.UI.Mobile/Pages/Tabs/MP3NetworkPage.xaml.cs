/*
 * Code-behind for a tab page that creates its page model, tracks each appearance for analytics,
 * and drives four collapsible sections plus an announcement carousel. Every OnAppearing subscribes
 * the model to mailbox and announcement-popup messages, and the matching OnDisappearing
 * unsubscribes them. While the model's Loaded flag is true, an appearance loads the hyperlink
 * section, toggles About, fetches announcements on a worker thread and then builds the carousel on
 * the main thread. Each section title handler animates its layout's height and opacity, flips its
 * own expanded flag and icon, and resets the other three sections' flags and icons.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MP3NetworkPage : BaseContentPage
    {
        /// <summary>
        /// Page model shared by every handler here; it is also the BindingContext, so the property
        /// changes made below reach the XAML bindings.
        /// </summary>
        internal readonly MP3NetworkPageModel _localViewModal;
        public MP3NetworkPage()
        {
            InitializeComponent();

            // The model gets this page's Navigation so it can push or pop pages itself.
            _localViewModal = new MP3NetworkPageModel(Navigation);
            BindingContext = _localViewModal;
            // This handler fires on each appearance, alongside the OnAppearing override, so the
            // page is tracked every time it is shown.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("MP3 Network");
            };
        }
        #region Overriden Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each subscribe here is matched by an unsubscribe in OnDisappearing, so every
            // show/hide cycle adds and removes one set.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loaded gates the one-time loading; it is cleared below once the background work has
            // been started.
            if (_localViewModal.Loaded)
            {
                // Runs synchronously on the UI thread, before the background task starts.
                _localViewModal.LoadHyperLinkSection();

                //We have to make this part call in background Thread otherwise Modal animation will be affected.
                Task.Run(async () =>
                {
                    //About Expandable
                    await Device.InvokeOnMainThreadAsync(() => LoadAboutContent());

                    //Announcement Carousal
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();

                    //To update the GUI elements we need to execuate it in MainThread
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Runs on the main thread after LoadAnnouncements has returned; when it
                        // reported false, the carousel container is left as it was.
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            AnnouncementCarouselContainer.Children.Clear();
                            // Clearing first keeps one carousel in the container if this block
                            // runs again; the view is sized by the number of announcement details.
                            AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                            // The session's collapsed flag picks the state: not collapsed gives
                            // height 60, the down arrow and a start message of true; collapsed
                            // gives height 21, the up arrow and false.
                            if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                            {
                                _localViewModal.AnnouncementIsExpanded = true;
                                _localViewModal.AnnouncementLayoutHeight = 60;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;

                                // Receivers must subscribe with the same <string, bool> types, the
                                // same sender and the same message name, or they will not get
                                // this.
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
                // Cleared as soon as the task is started, not when it finishes, so an appearance
                // during the background loading does not start the load again.
                _localViewModal.Loaded = false;
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Undoes the two subscriptions made in OnAppearing.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        #endregion
        #region Page Events

        /// <summary>
        /// Tapping the title runs the same toggle that OnAppearing calls when Loaded is set.
        /// </summary>
        private async void AboutTitle_Clicked(object sender, EventArgs e)
        {
            await LoadAboutContent();
        }

        /// <summary>
        /// Toggles the About section. AboutIsExpanding ignores new calls while an animation is
        /// awaited, so rapid taps cannot interleave two toggles.
        /// </summary>
        private async Task LoadAboutContent()
        {
            if (!_localViewModal.AboutIsExpanding)
            {
                _localViewModal.AboutIsExpanding = true;
                // The inner content's measured height is the full size; the outer layout's
                // HeightRequest is animated between 0 and that value, for example from 0 up to 300
                // when the content measures 300.
                var currentHeight = AboutExpandableContent.Height;
                if (_localViewModal.AboutIsExpanded == true)
                {
                    // Collapsing awaits a 250 ms fade to 0 first, then starts the shrink (16 ms
                    // frames over 250 ms) without awaiting it, so the flags below update while it
                    // shrinks.
                    Animation animation = new Animation(v => AboutExpandableLayout.HeightRequest = v, currentHeight, 0);
                    await AboutExpandableLayout.FadeTo(0, 250);
                    animation.Commit(this, "ExpandSize", 16, 250);
                }
                else
                {
                    // Expanding starts the growth animation and awaits the 250 ms fade-in, so the
                    // height and the opacity change together.
                    Animation animation = new Animation(v => AboutExpandableLayout.HeightRequest = v, 0, currentHeight);
                    animation.Commit(this, "ExpandSize", 16, 250);
                    await AboutExpandableLayout.FadeTo(1, 250);
                }
                // The flag flips only after the awaited fade, so the icon chosen next matches the
                // new state.
                _localViewModal.AboutIsExpanded = !_localViewModal.AboutIsExpanded;
                _localViewModal.AboutStateIcon = _localViewModal.AboutIsExpanded == true ? ImageConstants.IcFilterArrowUp : ImageConstants.IcFilterArrowDown;
                _localViewModal.AboutIsExpanding = false;
                // Only the flags and icons of the other sections are reset here; their layouts'
                // HeightRequest is not changed by this method.
                _localViewModal.ProviderListIsExpanded = false;
                _localViewModal.ProviderListStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.PediatricIsExpanded = false;
                _localViewModal.PediatricStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.MP3FAQIsExpanded = false;
                _localViewModal.MP3FAQStateIcon = ImageConstants.IcFilterArrowDown;
            }
        }

        /// <summary>
        /// Same pattern as LoadAboutContent for the provider list, with its own
        /// ProviderListIsExpanding guard.
        /// </summary>
        private async void ProviderListTitle_Clicked(object sender, EventArgs e)
        {
            if (!_localViewModal.ProviderListIsExpanding)
            {
                _localViewModal.ProviderListIsExpanding = true;
                // Full height of the provider list content, used as the start or end of the height
                // animation.
                var currentHeight = ProviderListExpandableContent.Height;
                if (_localViewModal.ProviderListIsExpanded == true)
                {
                    Animation animation = new Animation(v => ProviderListExpandableLayout.HeightRequest = v, currentHeight, 0);
                    await ProviderListExpandableLayout.FadeTo(0, 250);
                    animation.Commit(this, "ExpandSize", 16, 250);
                }
                else
                {
                    Animation animation = new Animation(v => ProviderListExpandableLayout.HeightRequest = v, 0, currentHeight);
                    animation.Commit(this, "ExpandSize", 16, 250);
                    await ProviderListExpandableLayout.FadeTo(1, 250);
                }
                // Flipped after the awaited fade; the other sections are reset below.
                _localViewModal.ProviderListIsExpanded = !_localViewModal.ProviderListIsExpanded;
                _localViewModal.ProviderListStateIcon = _localViewModal.ProviderListIsExpanded == true ? ImageConstants.IcFilterArrowUp : ImageConstants.IcFilterArrowDown;
                _localViewModal.ProviderListIsExpanding = false;
                _localViewModal.AboutIsExpanded = false;
                _localViewModal.AboutStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.PediatricIsExpanded = false;
                _localViewModal.PediatricStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.MP3FAQIsExpanded = false;
                _localViewModal.MP3FAQStateIcon = ImageConstants.IcFilterArrowDown;
            }
        }

        /// <summary>
        /// Same toggle pattern for the pediatric section, guarded by PediatricIsExpanding.
        /// </summary>
        private async void PediatricTitle_Clicked(object sender, EventArgs e)
        {
            if (!_localViewModal.PediatricIsExpanding)
            {
                _localViewModal.PediatricIsExpanding = true;
                var currentHeight = PediatricExpandableContent.Height;
                if (_localViewModal.PediatricIsExpanded == true)
                {
                    Animation animation = new Animation(v => PediatricExpandableLayout.HeightRequest = v, currentHeight, 0);
                    await PediatricExpandableLayout.FadeTo(0, 250);
                    animation.Commit(this, "ExpandSize", 16, 250);
                }
                else
                {
                    Animation animation = new Animation(v => PediatricExpandableLayout.HeightRequest = v, 0, currentHeight);
                    animation.Commit(this, "ExpandSize", 16, 250);
                    await PediatricExpandableLayout.FadeTo(1, 250);
                }
                // Flipped after the awaited fade; About, the provider list and the FAQ are reset
                // below.
                _localViewModal.PediatricIsExpanded = !_localViewModal.PediatricIsExpanded;
                _localViewModal.PediatricStateIcon = _localViewModal.PediatricIsExpanded == true ? ImageConstants.IcFilterArrowUp : ImageConstants.IcFilterArrowDown;
                _localViewModal.PediatricIsExpanding = false;
                _localViewModal.AboutIsExpanded = false;
                _localViewModal.AboutStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.ProviderListIsExpanded = false;
                _localViewModal.ProviderListStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.MP3FAQIsExpanded = false;
                _localViewModal.MP3FAQStateIcon = ImageConstants.IcFilterArrowDown;
            }
        }

        /// <summary>
        /// Same toggle pattern for the FAQ section, guarded by MP3FAQIsExpanding.
        /// </summary>
        private async void MP3FAQTitle_Clicked(object sender, EventArgs e)
        {
            if (!_localViewModal.MP3FAQIsExpanding)
            {
                _localViewModal.MP3FAQIsExpanding = true;
                var currentHeight = MP3FAQExpandableContent.Height;
                if (_localViewModal.MP3FAQIsExpanded == true)
                {
                    Animation animation = new Animation(v => MP3FAQExpandableLayout.HeightRequest = v, currentHeight, 0);
                    await MP3FAQExpandableLayout.FadeTo(0, 250);
                    animation.Commit(this, "ExpandSize", 16, 250);
                }
                else
                {
                    Animation animation = new Animation(v => MP3FAQExpandableLayout.HeightRequest = v, 0, currentHeight);
                    animation.Commit(this, "ExpandSize", 16, 250);
                    await MP3FAQExpandableLayout.FadeTo(1, 250);
                }
                // Flipped after the awaited fade; the other three sections' flags and icons are
                // reset below.
                _localViewModal.MP3FAQIsExpanded = !_localViewModal.MP3FAQIsExpanded;
                _localViewModal.MP3FAQStateIcon = _localViewModal.MP3FAQIsExpanded == true ? ImageConstants.IcFilterArrowUp : ImageConstants.IcFilterArrowDown;
                _localViewModal.MP3FAQIsExpanding = false;
                _localViewModal.AboutIsExpanded = false;
                _localViewModal.AboutStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.ProviderListIsExpanded = false;
                _localViewModal.ProviderListStateIcon = ImageConstants.IcFilterArrowDown;
                _localViewModal.PediatricIsExpanded = false;
                _localViewModal.PediatricStateIcon = ImageConstants.IcFilterArrowDown;
            }
        }
        #endregion
    }
}
