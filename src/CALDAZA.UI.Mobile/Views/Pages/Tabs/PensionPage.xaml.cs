/*
 * Shows pension data through a PensionPageModel that serves as the binding context. Each
 * appearance subscribes the model to mailbox and announcement-popup messages, and each
 * disappearance unsubscribes them. The heavier loading (summaries, a visit step and the
 * announcement carousel) runs only while the model's Loaded flag is true, and the page then clears
 * that flag.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PensionPage : ContentPage
    {
        readonly PensionPageModel _pensionPageModel;

        public PensionPage()
        {
            InitializeComponent();

            _pensionPageModel = new PensionPageModel();
            BindingContext = _pensionPageModel;

            // Fires on every appearance, so the page is tracked even when loading is skipped.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Pension");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _pensionPageModel.SubscribeMailboxNotification();
            _pensionPageModel.SubscribeAnnouncementPopupMessage();
            // Returning here also skips the Android subscription, the session refetch and the flag
            // reset.
            if (!_pensionPageModel.Loaded)
                return;

            if (Device.RuntimePlatform == Device.Android)
                _pensionPageModel.SubscribeMessageCenter();

            // Not awaited, so RefetchSessionModel and the Loaded reset run before this work
            // finishes.
            Task.Run(async () =>
            {
                await _pensionPageModel.GetPensionSummary();
                await _pensionPageModel.GetAnnualBenefitSummary();

                var isVisited = await _pensionPageModel.storageService.Get_Value("pensionVisit");
                // PageVisit runs only when the stored value is exactly "false"; a null, empty or
                // other value skips it.
                if (!string.IsNullOrEmpty(isVisited))
                {
                    if (isVisited == "false")
                        await _pensionPageModel.PageVisit();
                }
                _pensionPageModel.IsAnnouncementReadyToLoadCarousel = await _pensionPageModel.LoadAnnouncementsByArea("Pension");
                // This work runs on a pool thread, so the view changes are marshalled to the main
                // thread.
                Device.BeginInvokeOnMainThread(() => {

                    if (_pensionPageModel.IsAnnouncementReadyToLoadCarousel)
                    {
                        // Clearing first keeps repeated loads from stacking carousels.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_pensionPageModel.AnnouncementDetails.Count));
                        // Expanded uses height 60 and the down arrow and starts the carousel;
                        // collapsed uses 21 and the up arrow and sends false.
                        if (!_pensionPageModel.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            _pensionPageModel.AnnouncementIsExpanded = true;
                            _pensionPageModel.AnnouncementLayoutHeight = 60;
                            _pensionPageModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }

                        else
                        {
                            _pensionPageModel.AnnouncementIsExpanded = false;
                            _pensionPageModel.AnnouncementLayoutHeight = 21;
                            _pensionPageModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }



                    }


                });

            });

            _pensionPageModel.RefetchSessionModel();

            _pensionPageModel.Loaded = false;
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays open.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _pensionPageModel.UnsubscribeMailboxNotification();
            _pensionPageModel.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
