/*
 * Drives an auto-payment info page through its lifecycle, using an AutoPaymentBaseModel that is
 * also its binding context. Each appearance subscribes the model to mailbox and announcement-popup
 * messages, and each disappearance unsubscribes them. When the model's Loaded flag is set,
 * appearing also loads mail and "Premiums" announcements in the background, rebuilds the
 * announcement carousel on the main thread, and clears Loaded.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Payments;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPaymentTypeInfo : ContentPage
    {
        private AutoPaymentBaseModel _localViewModal;
        public AutoPaymentTypeInfo()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
        public AutoPaymentTypeInfo(AutoPaymentBaseModel autoPaymentBaseModel)
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            _localViewModal = autoPaymentBaseModel;
            this.BindingContext = autoPaymentBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // When Loaded is false, nothing is reloaded, and the title assignment and Loaded reset
            // below are skipped too.
            if (!_localViewModal.Loaded)
            {
                return;
            }

            // Not awaited, so the title and the Loaded reset run without waiting for the fetch to
            // finish.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // Changes to the carousel children and bound properties are marshalled back to the
                // main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        return;
                    }
                    var items = _localViewModal.AnnouncementDetails;
                    // Clearing first keeps repeated loads from stacking carousels.
                    this.AnnouncementCarouselContainer.Children.Clear();
                    this.AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(items.Count));
                    // Expanded state uses height 60 and a down arrow and sends true to start the
                    // carousel; collapsed uses 21 and an up arrow and sends false.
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
                });
            });

            if (BindingContext != null)
            {
                (BindingContext as BasePageModel).NavigationPageTitle = "Info";
            }

            // Later appearances only resubscribe until Loaded becomes true again.
            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Undoes the two subscriptions made in OnAppearing.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

    }
}
