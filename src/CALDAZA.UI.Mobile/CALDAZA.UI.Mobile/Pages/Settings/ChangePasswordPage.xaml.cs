/*
 * Sets up the change-password screen and runs its appearance cycle. The constructor builds the
 * page model with this page's Navigation and binds to it. It also chains the three password
 * entries so Return moves to the next field, and on the last field runs the update command. Each
 * appearance subscribes the model to mailbox and announcement messages, and each disappearance
 * unsubscribes them. Only while the model's Loaded flag is true does appearing fetch MFA access
 * and announcements in the background, then rebuild the announcement carousel on the main thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Controls;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Services;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        private EventHandler oldPasswordEntryHandler;
        private EventHandler newPasswordEntryHandler;
        private EventHandler confirmPasswordEntryHandler;

        private ChangePasswordPageModel vm;

        public ChangePasswordPage()
        {
            InitializeComponent();

            vm = new ChangePasswordPageModel(this.Navigation);

            // Events
            oldPasswordEntryHandler = new EventHandler((sender, e) => NewPasswordEntry.Focus());

            newPasswordEntryHandler = new EventHandler((sender, e) => ConfirmPasswordEntry.Focus());

            confirmPasswordEntryHandler = new EventHandler((sender, e) => vm.UpdateCommand.Execute(null));

            // Return on the confirmation field runs UpdateCommand with a null parameter, so the
            // form can be submitted from the keyboard.
            OldPasswordEntry.Completed += oldPasswordEntryHandler;
            NewPasswordEntry.Completed += newPasswordEntryHandler;
            ConfirmPasswordEntry.Completed += confirmPasswordEntryHandler;

            this.BindingContext = vm;

            this.Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Change Password");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.SubscribeMailboxNotification();
            vm.SubscribeAnnouncementPopupMessage();
            // The subscriptions above happen before this check, so they are made on every
            // appearance and stay paired with the unsubscribes in OnDisappearing.
            if (!vm.Loaded)
            {
                IsBusy = false;
                return;
            }

            // The loading runs off the UI thread, so the carousel and layout changes are
            // marshalled back through BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                await vm.GetMFASettingsPageAccessible();
                vm.IsAnnouncementReadyToLoadCarousel = await vm.LoadAnnouncements();

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!vm.IsAnnouncementReadyToLoadCarousel)
                        return;
                    var announcementData = vm.AnnouncementDetails;

                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(vm.AnnouncementDetails.Count));

                    // Expanded uses height 60, a down arrow and starts the carousel; collapsed
                    // uses height 21, an up arrow and sends false.
                    if (!vm.ObjSessionModel.IsAnnouncementCollabsed)
                    {
                        vm.AnnouncementIsExpanded = true;
                        vm.AnnouncementLayoutHeight = 60;
                        vm.AnnouncementStateIcon = ImageConstants.DownArrowWhite;

                        MessagingCenter.Send<string, Boolean>(
                                "StartAnnouncementCarousel",
                                "isStartAnnouncementCarousel",
                                true);
                    }
                    else
                    {
                        vm.AnnouncementIsExpanded = false;
                        vm.AnnouncementLayoutHeight = 21;
                        vm.AnnouncementStateIcon = ImageConstants.UpArrowWhite;

                        MessagingCenter.Send<string, Boolean>(
                            "StartAnnouncementCarousel",
                            "isStartAnnouncementCarousel",
                            false);
                    }
                });
            });

            // This is set as soon as the task starts, without awaiting it, so later appearances
            // skip the reload unless Loaded is set true again.
            vm.Loaded = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not navigate
            // back from this page.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.UnsubscribeMailboxNotification();
            vm.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
