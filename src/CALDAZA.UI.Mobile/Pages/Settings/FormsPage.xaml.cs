/*
 * Sets up a settings page whose view model is created with the page's navigation and used as its
 * binding context. On each appearance the model subscribes to mailbox and announcement popup
 * messages, and also to the message center on Android. OnDisappearing removes those two
 * subscriptions and three MessagingCenter ones. While the model's Loaded flag is true, appearing
 * also reloads announcements in the background and rebuilds the carousel, and then the flag is
 * cleared.
 */
using System;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Controls;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    public partial class FormsPage : ContentPage
    {
        FormsPageModel FormPageModel { get; }

        public FormsPage()
        {
            InitializeComponent();
            FormPageModel = new FormsPageModel(Navigation);
            BindingContext = FormPageModel;

            // Reports a page view on every appearance, not only the first.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Form Downloads");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            FormPageModel.SubscribeMailboxNotification();
            FormPageModel.SubscribeAnnouncementPopupMessage();

            if (Device.RuntimePlatform == Device.Android)
            {
                FormPageModel.SubscribeMessageCenter();
            }
            // The announcement reload runs only while Loaded is true, and it is set to false
            // further down, so later appearances skip it unless the model sets it again.
            if (!FormPageModel.Loaded) { return; }

            // The load runs off the UI thread, and Loaded is cleared right after the task starts,
            // without waiting for it to finish.
            Task.Run(async () =>
            {
                FormPageModel.IsAnnouncementReadyToLoadCarousel = await FormPageModel.LoadAnnouncements();

                // Child views and bound properties are changed on the main thread, because the
                // code after the await may resume on a pool thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (FormPageModel.IsAnnouncementReadyToLoadCarousel)
                    {
                        var announcementDetails = FormPageModel.AnnouncementDetails;
                        // Clearing first keeps a single carousel when the load runs again.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(announcementDetails.Count));

                        // If the session is not collapsed, the panel gets height 60, a down arrow
                        // and a start message of true. If it is collapsed, it gets height 21, an
                        // up arrow and false.
                        if (FormPageModel.ObjSessionModel.IsAnnouncementCollabsed == false)
                        {
                            FormPageModel.AnnouncementIsExpanded = true;
                            FormPageModel.AnnouncementLayoutHeight = 60;
                            FormPageModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel",
                                                    "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            FormPageModel.AnnouncementIsExpanded = false;
                            FormPageModel.AnnouncementLayoutHeight = 21;
                            FormPageModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel",
                                                             "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });


            FormPageModel.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            FormPageModel.UnsubscribeMailboxNotification();
            FormPageModel.UnsubscribeAnnouncementPopupMessage();

            // The first argument is the subscriber, so an unsubscribe removes only a subscription
            // with the same subscriber, sender type and message.
            MessagingCenter.Unsubscribe<string>("LoadFormDocument", "FormDocument");
            MessagingCenter.Unsubscribe<string>("AlertFormsPage", "AlertFormsPageNoApp");
            MessagingCenter.Unsubscribe<string>("AlertFormsPage", "AlertFormsPageError");
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again to raise the event, and leaves
        /// no row highlighted.
        /// </summary>
        void GroupedView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
