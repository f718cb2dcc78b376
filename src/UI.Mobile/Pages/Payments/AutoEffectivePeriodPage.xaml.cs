/*
 * Code-behind for a Xamarin.Forms page bound to an AutoPaymentBaseModel. On appearing, it
 * subscribes the model to announcement and mailbox messages and, when the model is flagged as
 * loaded, fetches mail notifications and "Premiums" announcements on a background task, then
 * rebuilds the announcement carousel on the main thread. On disappearing, it resets
 * effective-period state and unsubscribes. With the parameterless constructor the model stays
 * null, so every lifecycle step is skipped.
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
    public partial class AutoEffectivePeriodPage : ContentPage
    {
        AutoPaymentBaseModel viewModel;
        public AutoEffectivePeriodPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }
        public AutoEffectivePeriodPage(AutoPaymentBaseModel autoPaymentBaseModel) {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // The typed field lets lifecycle handlers reach the model without casting
            // BindingContext.
            BindingContext = viewModel = autoPaymentBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel?.SubscribeAnnouncementPopupMessage();
            viewModel?.SubscribeMailboxNotification();
            if (viewModel!=null){
                // Loaded works as a one-shot gate: it is cleared right after the load task starts,
                // so later appearances skip reloading until something sets it true again.
                if (!viewModel.Loaded){
                    return;
                }
                viewModel.NavigationPageTitle = "Effective";
                // The task is not awaited, so Loaded is cleared before loading finishes.
                Task.Run(async () => {await viewModel.LoadMailNotification();
                    viewModel.IsAnnouncementReadyToLoadCarousel = await viewModel.LoadAnnouncementsByArea("Premiums");

                    // The container's children may only be changed on the main thread.
                    Device.BeginInvokeOnMainThread(() => {
                        if(!viewModel.IsAnnouncementReadyToLoadCarousel){ return; }

                        var annoucements = viewModel.AnnouncementDetails;
                        AnnouncementCarouselContainer.Children.Clear();
                        // The carousel is replaced each time, sized to the current announcement
                        // count.
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(viewModel.AnnouncementDetails.Count));
                        // The collapsed state comes from the session, so it persists across pages:
                        // collapsed gives height 21, an up arrow and a stopped carousel.
                        if (viewModel.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                           viewModel.AnnouncementIsExpanded = false;
                           viewModel.AnnouncementLayoutHeight = 21;
                           viewModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                           MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false); // stop carousel
                        }
                        else
                        {
                            viewModel.AnnouncementIsExpanded = true;
                            viewModel.AnnouncementLayoutHeight = 60;
                            viewModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                           MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true); // start carousel
                        }
                    });
                });
                viewModel.Loaded = false;
            }
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing runs in the reverse order of the subscriptions in OnAppearing.
            viewModel?.ResetEffectivePeriodProperties();
            viewModel?.UnsubscribeMailboxNotification();
            viewModel?.UnsubscribeAnnouncementPopupMessage();
            base.OnDisappearing();
        }
    }
}
