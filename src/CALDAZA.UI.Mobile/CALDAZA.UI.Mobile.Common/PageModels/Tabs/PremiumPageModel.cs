/*
 * Builds the fixed list of payment menu entries for the premiums tab and turns a chosen entry into
 * a push of the matching page. Assigning a non-null SelectedMenuItem calls LoadPage, which matches
 * on the entry's display name. The "Recurring" entry first asks the service for the user's
 * recurring enrollment. If one comes back, it opens that enrollment's detail page; otherwise it
 * opens the enrollment page, unless maintenance is reported as on. A separate helper reads the
 * configuration entries and opens the pay-premium link in the device browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.PageModels.Authentication;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Payments;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    ///PremiumPageModel class inherits BasePageModel
    ///Class to perform all operations on PremiumPage.xaml
    /// </summary>
    public class PremiumPageModel : BasePageModel
    {
        #region private vars
        /// <summary>
        /// Backing field for Loaded, which the constructor sets to true as its last view-facing
        /// step.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Backing field for the menu list that LoadMenus builds once, in the constructor.
        /// </summary>
        private List<MoreMenuModel> _PremiumPageSource;
        private MoreMenuModel _selectedMenuItem;
        /// <summary>
        /// Used only by NavigateAutoPay for its maintenance check, on the path where no enrollment
        /// was returned.
        /// </summary>
        LoginPageModel loginPageModelInstance;
        #endregion

        #region public vars
        /// <summary>
        /// Filled by ShowPayPremium from the configuration response; the setter raises no change
        /// notification, so views do not see reassignments.
        /// </summary>
        public ObservableCollection<ConfigurationModel> AllPayPremiumDetails { get; set; }
        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }
        public List<MoreMenuModel> PremiumPageSource
        {
            get
            {
                return this._PremiumPageSource;
            }
            set
            {
                this._PremiumPageSource = value;
                this.OnPropertyChanged("PremiumPageSource");
            }
        }
        public MoreMenuModel SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            // Every non-null assignment navigates, even if the same item is chosen again;
            // assigning null only raises the notification.
            set
            {
                _selectedMenuItem = value;
                OnPropertyChanged("SelectedMenuItem");
                if(_selectedMenuItem != null)
                {
                    LoadPage(_selectedMenuItem);
                }
            }
        }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="navigation">Navigtion instance</param>
        public PremiumPageModel(INavigation navigation)
        {
            SetTabIcons("Premiums");
            IsBusy = false;
            // Builds the menu before Navigation is set, which is fine because building the list
            // does not navigate.
            LoadMenus();
            Navigation = navigation;
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            Loaded = true;
            loginPageModelInstance = new LoginPageModel();
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// load corresponding page associated with the bottom menu items tap
        /// </summary>
        /// <param name="obj"> bottom menu item</param>
        internal void LoadPage(MoreMenuModel obj)
        {
            // Matching uses the exact display strings set in LoadMenus, so renaming an entry there
            // without changing its case here makes a tap do nothing. "Communication Preferences"
            // and "Email Notification Alert" both open the same page.
            switch (obj.MenuName)
            {
                case "Payment Settings":
                    var view1 = new PaymentSettingPage();
                    NavigationPage.SetHasNavigationBar(view1, false);
                    // Not awaited, with animation turned off; each page is shown without its
                    // navigation bar.
                    Navigation.PushAsync(view1, false);
                    break;
                case "Make One-Time Payment":
                    var view2 = new PaymentPage();
                    NavigationPage.SetHasNavigationBar(view2, false);
                    Navigation.PushAsync(view2, false);
                    break;
                case "Recurring":
                    // NavigateAutoPay is async void, so LoadPage goes on and runs its reset below
                    // before the network call returns.
                    NavigateAutoPay();
                    break;
                case "Communication Preferences":
                    var view3 = new EmailNotificationAlert();
                    NavigationPage.SetHasNavigationBar(view3, false);
                    Navigation.PushAsync(view3, false);
                    break;
                case "Payment Activity":
                    var view4 = new TransactionPage();
                    NavigationPage.SetHasNavigationBar(view4, false);
                    Navigation.PushAsync(view4, false);
                    break;
                case "Statement Summary":
                    var view5 = new StatementPage();
                    NavigationPage.SetHasNavigationBar(view5, false);
                    Navigation.PushAsync(view5, false);
                    break;
                case "Email Notification Alert":
                    var view6 = new EmailNotificationAlert();
                    NavigationPage.SetHasNavigationBar(view6, false);
                    Navigation.PushAsync(view6, false);
                    break;
            }
            SelectedMenu = null;
        }

        /// <summary>
        /// To navigate to AutoPayment page
        /// </summary>
        private async void NavigateAutoPay()
        {
            IsBusy = true;
            // A null result means the handler produced no usable response; that case falls through
            // to the maintenance check below.
            var apiResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Payment/RecurringEnrollment", PageTitle);

            if (apiResponse != null)
            {

                var json = await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                // A body that is the literal text "null" means there is no enrollment, so it is
                // treated like a missing response.
                if (json != null && json != "null")
                {
                    var response = JsonConvert.DeserializeObject<RecurringEnrollment>(json);
                    if (response != null)
                    {
                        // Enrollment found: the deserialized record is handed to the detail page's
                        // model, and the method returns early, skipping the maintenance check.
                        var view = new Pages.Payments.AutoPaymentDetail(new AutoPaymentBaseModel(Navigation, response));
                        await Navigation.PushAsync(view, false);
                        IsBusy = false;
                        return;
                    }
                }
                
            }
            // Reached when the response is null, the body is "null", or deserialization gives
            // null; the enrollment page opens only when maintenance is off.
            bool isMaintenanceOn = await loginPageModelInstance.IsMaintenanceEnabled();
            if (isMaintenanceOn == false)
            {
                var view = new AutoPaymentPage();
                NavigationPage.SetHasNavigationBar(view, false);
                await Navigation.PushAsync(view, false);
            }
            IsBusy = false;
        }

        /// <summary>
        /// To Load Menu list
        /// </summary>
        private void LoadMenus()
        {
            // List order is the on-screen order; every entry shows its line and hides its
            // separator.
            PremiumPageSource = new List<MoreMenuModel>()
             {
                 new MoreMenuModel() {MenuIcon = ImageConstants.IcMakeOneTimePayment, MenuName = "Make One-Time Payment",isShowline=true, isShowSperator=false},
                 new MoreMenuModel() {MenuIcon = ImageConstants.IcAutoPay, MenuName = "Recurring",isShowline=true,isShowSperator=false},
                 new MoreMenuModel() {MenuIcon = ImageConstants.IcPaymentSetting, MenuName = "Payment Settings",isShowline=true,isShowSperator=false},
                 new MoreMenuModel() {MenuIcon = ImageConstants.IcStatements, MenuName = "Statement Summary",isShowline=true,isShowSperator=false},
                 new MoreMenuModel() {MenuIcon = ImageConstants.IcPaymentActivity, MenuName = "Payment Activity",isShowline=true,isShowSperator=false},
                 new MoreMenuModel() {MenuIcon = ImageConstants.IcEmailNotification, MenuName = "Communication Preferences",isShowline=true,isShowSperator=false},

            };

        }
        /// <summary>
        /// method to show Pay Premium URL in in device default browser
        /// </summary>
        private async void ShowPayPremium()
        {
            IsBusy = true;
            var apiResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration/", StringResources.ALERT_TITLE_PAYPREMIUM);
            if (apiResponse != null)
            {

                var json = await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                AllPayPremiumDetails = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(json);
                // Takes the first entry whose Code is "PAY_PREMIUM_URL"; its CurrentSetting is
                // used as the address to open.
                var payPremium = AllPayPremiumDetails.Where(x => x.Code == "PAY_PREMIUM_URL").FirstOrDefault();

                // A missing entry and an inactive entry both lead to the generic error alert
                // rather than opening a link.
                if (payPremium != null && payPremium.IsActive == true)
                {
                    IsBusy = false;
                    Device.OpenUri(new Uri(payPremium.CurrentSetting));

                }

                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_TITLE_PAYPREMIUM, Message = StringResources.ALERT_WENT_WRONG });
                }

            }
            else
            {
                // A null response only clears the busy flag; no alert is raised here.
                IsBusy = false;
            }
        }
        #endregion
    }
}
