/*
 * Page for picking an auto-payment interval, bound to an AutoPaymentBaseModel that the caller
 * passes in. On appearing it subscribes the model to mailbox and announcement messages. While the
 * model's Loaded flag is set, it also loads mail notifications and "Premiums" announcements off
 * the UI thread and then rebuilds the announcement carousel on the main thread. On disappearing it
 * resets the model's interval properties and drops both subscriptions.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Payments;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPaymentInterval : ContentPage
    {
        AutoPaymentBaseModel _localViewModal;
        public AutoPaymentInterval()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }

        public AutoPaymentInterval(AutoPaymentBaseModel autoPaymentBaseModel)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            _localViewModal = autoPaymentBaseModel;
            this.BindingContext = autoPaymentBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (!_localViewModal.Loaded)
            {
                return;
            }
            // The loads run in the background so OnAppearing returns at once; the title and Loaded
            // reset below run before they finish.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // Child views and bound properties are changed on the main thread, so the carousel
                // rebuild is marshalled there.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        return;
                    }

                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                    // Restores the saved collapse state: expanded gives height 60 with the down
                    // arrow and sends true on the StartAnnouncementCarousel message; collapsed
                    // gives 21 with the up arrow and sends false.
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
                });
            });
            if (this.BindingContext != null)
                (this.BindingContext as BasePageModel).NavigationPageTitle = "Interval";
            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            // Clears the interval selections so the next visit to this page starts fresh.
            if (this.BindingContext != null)
                (this.BindingContext as AutoPaymentBaseModel).ResetPaymentIntervalProperties();
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
