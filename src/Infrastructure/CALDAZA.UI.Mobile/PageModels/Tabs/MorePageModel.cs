/*
 * Backs the More tab. It builds the menu rows, sends a tapped row to a page, a URL or an action,
 * and runs the benefit ID card picker and PDF download. ShowNotificationSettingsMenu reads server
 * configuration to set the referral, EOB and settings flags, then calls
 * GetMFASettingsPageAccessible on every path. That method sets the MFA flag and calls LoadMenus,
 * so the row list is built only after every visibility flag is known. Setting SelectedMoreMenuItem
 * calls LoadPage, which switches on the exact MenuName text that LoadMenus writes.
 * ShowBenefitIdCard fills two parallel card collections; OnCheckBoxClicked keeps their IsChecked
 * values in step, and DownloadBenefitIdCard posts the checked source cards.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Pages.Settings;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    /// Each property setter stores the value and raises PropertyChanged with the property's own
    /// name, so bindings in the view must use those exact names. IsBusy, Navigation, SelectedMenu,
    /// ObjSessionModel, IsParticipant and IsDependent are not declared here and come from
    /// Common.BasePageModel.
    /// </summary>
    internal class MorePageModel : Common.BasePageModel
    {
        /// <summary>
        /// Relative path of an endpoint whose JSON body is a single boolean that decides whether
        /// the MFA row is shown. Only GetMFASettingsPageAccessible reads it.
        /// </summary>
        private const string API_MFA_SETTINGS_PAGE_ACCESSIBLE = "/TwoFA/Get2FASettingsPageAccessible";
        /// <summary>
        /// Full configuration list from the last ShowPayPremium call. It stays null until that call
        /// gets a response.
        /// </summary>
        public ObservableCollection<ConfigurationModel> AllPayPremiumDetails { get; set; }

        List<MoreMenuModel> _morePageSource;
        /// <summary>
        /// Rows bound by the More list, in display order. LoadMenus replaces the whole list on each
        /// call.
        /// </summary>
        public List<MoreMenuModel> MorePageSource
        {
            get { return _morePageSource; }
            set
            {
                _morePageSource = value;
                OnPropertyChanged("MorePageSource");
            }
        }

        MoreMenuModel _selectedMoreMenuItem;
        /// <summary>
        /// When the list binds its selected item here, a tap navigates: any non-null value is
        /// passed to LoadPage, while setting null only raises the notification.
        /// </summary>
        public MoreMenuModel SelectedMoreMenuItem
        {
            get { return _selectedMoreMenuItem; }
            set
            {
                _selectedMoreMenuItem = value;
                OnPropertyChanged("SelectedMoreMenuItem");
                if (_selectedMoreMenuItem != null)
                {
                    LoadPage(SelectedMoreMenuItem);
                }
            }
        }

        bool _IsShowBenefitIDCard;
        /// <summary>
        /// Shows or hides the benefit ID card view. ShowBenefitIdCard clears it before its request,
        /// both Subscribe handlers set it, and any command parameter other than Download clears it.
        /// </summary>
        public bool IsShowBenefitIDCard
        {
            get { return _IsShowBenefitIDCard; }
            set
            {
                _IsShowBenefitIDCard = value;
                OnPropertyChanged("IsShowBenefitIDCard");
            }
        }

        bool _isEnrolledInHealthAndDental;
        /// <summary>
        /// Copied from the first non-MA card's IsHealthPlanHasSubmittedDocument, or set to false
        /// when no non-MA card came back.
        /// </summary>
        public bool IsEnrolledInHealthAndDental
        {
            get { return _isEnrolledInHealthAndDental; }
            set
            {
                _isEnrolledInHealthAndDental = value;
                OnPropertyChanged("IsEnrolledInHealthAndDental");
            }
        }

        bool _showDownload;
        /// <summary>
        /// True while the download button is enabled. ShowBenefitIdCard sets it when loading the
        /// cards, and OnCheckBoxClicked recomputes it as "at least one card is checked".
        /// </summary>
        public bool ShowDownload
        {
            get { return _showDownload; }
            set
            {
                _showDownload = value;
                OnPropertyChanged("ShowDownload");
            }
        }

        bool _showNames;
        /// <summary>
        /// Derived in ShowBenefitIdCard. When true and the user lacks the Participant person type,
        /// the PDF is requested at once instead of showing the picker.
        /// </summary>
        public bool ShowNames
        {
            get { return _showNames; }
            set
            {
                _showNames = value;
                OnPropertyChanged("ShowNames");
            }
        }

        bool _cardUnavailable;
        public bool CardUnavailable
        {
            get { return _cardUnavailable; }
            set
            {
                _cardUnavailable = value;
                OnPropertyChanged("CardUnavailable");
            }
        }

        bool _hasEnrolledInMA;
        public bool HasEnrolledInMA
        {
            get { return _hasEnrolledInMA; }
            set
            {
                _hasEnrolledInMA = value;
                OnPropertyChanged("HasEnrolledInMA");
            }
        }

        bool _showMessage;
        public bool ShowMessage
        {
            get { return _showMessage; }
            set
            {
                _showMessage = value;
                OnPropertyChanged("ShowMessage");
            }
        }

        /// <summary>
        /// Holds either the colour name "Blue" (enabled) or the hex "#768692" (disabled). Wherever
        /// ShowDownload is set in this class, this value is set with it.
        /// </summary>
        string _downloadBtnColour = "Blue";
        public string DownloadBtnColour
        {
            get { return _downloadBtnColour; }
            set
            {
                _downloadBtnColour = value;
                OnPropertyChanged("DownloadBtnColour");
            }
        }

        bool _isIneligible;
        /// <summary>
        /// Set to true only by the BenefitIdCardIneligible handler in Subscribe. While true,
        /// ShowNames is false.
        /// </summary>
        public bool IsIneligible
        {
            get { return _isIneligible; }
            set
            {
                _isIneligible = value;
                OnPropertyChanged("IsIneligible");
            }
        }

        bool _benefitIdCardNotExist;
        /// <summary>
        /// Set to true only by the BenefitIdCardNotExist handler in Subscribe. When no non-MA cards
        /// come back, it keeps HasEnrolledInMA false and it also forces ShowNames false.
        /// </summary>
        public bool BenefitIdCardNotExist
        {
            get { return _benefitIdCardNotExist; }
            set
            {
                _benefitIdCardNotExist = value;
                OnPropertyChanged("BenefitIdCardNotExist");
            }
        }

        CustomObservableCollection<BenefitIdCard> _benefitIdCardsSourceData;
        /// <summary>
        /// Non-MA cards in the plain BenefitIdCard shape. DownloadBenefitIdCard serializes and
        /// posts the checked items of this collection.
        /// </summary>
        public CustomObservableCollection<BenefitIdCard> BenefitIdCardsSourceData
        {
            get { return _benefitIdCardsSourceData; }
            set
            {
                _benefitIdCardsSourceData = value;
                OnPropertyChanged("BenefitIdCardsSourceData");
            }
        }

        CustomObservableCollection<BenefitIdCardExtended> _benefitIdCards;
        /// <summary>
        /// Non-MA cards in the extended shape the view binds to. OnCheckBoxClicked toggles
        /// IsChecked and the checkbox image here and mirrors IsChecked into
        /// BenefitIdCardsSourceData by BenefitIdCardId.
        /// </summary>
        public CustomObservableCollection<BenefitIdCardExtended> BenefitIdCards
        {
            get { return _benefitIdCards; }
            set
            {
                _benefitIdCards = value;
                OnPropertyChanged("BenefitIdCards");
            }
        }

        BenefitIdCardExtended _selectedItem;
        /// <summary>
        /// Card being toggled inside OnCheckBoxClicked; it is reset to null once the toggle is
        /// finished.
        /// </summary>
        public BenefitIdCardExtended SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        bool _loaded;
        /// <summary>
        /// Set to true at the end of the constructor, after the commands and both card collections
        /// exist.
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }
        /// <summary>
        /// Commands bound by the view. MenuCommand runs OnMenuTap, the same handler LoadPage uses
        /// for the Forms row.
        /// </summary>
        public ICommand MenuCommand { get; set; }
        public ICommand CheckBoxCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        public ICommand BenefitIDCardCommand { get; set; }
        bool _isShowReferralMenu;
        /// <summary>
        /// True only when a SHOW_MP3_MENU configuration entry parses and its referral value is
        /// true. ShowNotificationSettingsMenu returns this value.
        /// </summary>
        public bool IsShowReferralMenu
        {
            get { return _isShowReferralMenu; }
            set
            {
                _isShowReferralMenu = value;
                OnPropertyChanged("IsShowReferralMenu");
            }
        }
        bool _isShowSettings;
        /// <summary>
        /// Decides whether LoadMenus adds the Communication Preferences row. It is true only when
        /// IsParticipant or IsDependent holds and either the referral or the EOB row is enabled.
        /// </summary>
        public bool IsShowSettings
        {
            get { return _isShowSettings; }
            set
            {
                _isShowSettings = value;
                OnPropertyChanged("IsShowSettings");
            }
        }
        bool _isShowMFAMenu;
        /// <summary>
        /// Set from the MFA endpoint. When true, LoadMenus places the Multi-Factor Authentication
        /// row directly after My Account.
        /// </summary>
        public bool IsShowMFAMenu
        {
            get { return _isShowMFAMenu; }
            set
            {
                _isShowMFAMenu = value;
                OnPropertyChanged("IsShowMFAMenu");
            }
        }
        bool _isShowEOBMenu;
        /// <summary>
        /// Derived from the accessTo value of the EOB_VENDOR configuration entry in
        /// ShowNotificationSettingsMenu.
        /// </summary>
        public bool IsShowEOBMenu
        {
            get { return _isShowEOBMenu; }
            set
            {
                _isShowEOBMenu = value;
                OnPropertyChanged("IsShowEOBMenu");
            }
        }
        /// <summary>
        /// MorePageSource stays null after construction. The menu exists only once
        /// ShowNotificationSettingsMenu has run and, through GetMFASettingsPageAccessible, called
        /// LoadMenus.
        /// </summary>
        public MorePageModel(INavigation navigation)
        {
            SetTabIcons("More");
            IsBusy = false;
            // The mail notification load runs on a thread-pool task that is not awaited. The
            // constructor returns before it finishes, and any exception stays on that task.
            Task.Run(async () =>
            {
                await LoadMailNotification();
            });
            Navigation = navigation;
            MenuCommand = new Command(OnMenuTap);
            CheckBoxCommand = new Command(OnCheckBoxClicked);
            BenefitIDCardCommand = new Command(OnBenefitIDCardCommand);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);

            // Both card collections start empty, so bindings and the checkbox lookups have a
            // collection before ShowBenefitIdCard replaces them.
            BenefitIdCards = new CustomObservableCollection<BenefitIdCardExtended>();
            BenefitIdCardsSourceData = new CustomObservableCollection<BenefitIdCard>();

            Loaded = true;
        }

        /// <summary>
        /// Matches on the exact MenuName text, so a row renamed in LoadMenus must be renamed here
        /// too, or tapping it does nothing. Pages are pushed without animation and with the
        /// navigation bar hidden, and the push is not awaited. Benefit ID Card loads data in this
        /// view model instead of pushing a page, and Visit Full Site opens
        /// ApplicationConfig.WebHomeUrl outside the app.
        /// </summary>
        internal void LoadPage(MoreMenuModel obj)
        {
            switch (obj.MenuName)
            {
                case "Help":
                    NeedHelp help = new NeedHelp(true);
                    NavigationPage.SetHasNavigationBar(help, false);
                    Navigation.PushAsync(help, false);
                    break;
                case "Communication Preferences":
                    EmailNotificationAlert emailNotificationAlert = new EmailNotificationAlert();
                    NavigationPage.SetHasNavigationBar(emailNotificationAlert, false);
                    Navigation.PushAsync(emailNotificationAlert, false);
                    break;
                case "Benefit ID Card":
                    ShowBenefitIdCard();
                    break;
                case "My Account":
                    MyAccountPage accountSetting = new MyAccountPage();
                    NavigationPage.SetHasNavigationBar(accountSetting, false);
                    Navigation.PushAsync(accountSetting, false);
                    break;
                case "Visit Full Site":
                    Device.OpenUri(new System.Uri(ApplicationConfig.WebHomeUrl));
                    break;
                case "FAQ":
                    FaqPage faqpage = new FaqPage();
                    NavigationPage.SetHasNavigationBar(faqpage, false);
                    Navigation.PushAsync(faqpage, false);
                    break;
                case "Feedback":
                    FeedbackPage feedbackPage = new FeedbackPage();
                    NavigationPage.SetHasNavigationBar(feedbackPage, false);
                    Navigation.PushAsync(feedbackPage, false);
                    break;
                case "Contact Us":
                    Pages.Common.ContactPage contactPage = new Pages.Common.ContactPage();
                    NavigationPage.SetHasNavigationBar(contactPage, false);
                    Navigation.PushAsync(contactPage, false);
                    break;
                case "Forms":
                    // Forms goes through the same handler as MenuCommand and passes the row name
                    // as its parameter.
                    OnMenuTap(obj.MenuName);
                    break;
                case "Disclaimer":
                    DisclaimerPage disclaimerPage = new DisclaimerPage();
                    NavigationPage.SetHasNavigationBar(disclaimerPage, false);
                    Navigation.PushAsync(disclaimerPage, false);
                    break;
                case "Multi-Factor Authentication":
                    var multiFactorAuthPage = new MultiFactorAuthenticationPage();
                    NavigationPage.SetHasNavigationBar(multiFactorAuthPage, false);
                    Navigation.PushAsync(multiFactorAuthPage, false);
                    break;
                case "Change Password":
                    ChangePasswordPage changePassword = new ChangePasswordPage();
                    NavigationPage.SetHasNavigationBar(changePassword, false);
                    Navigation.PushAsync(changePassword, false);
                    break;
                case "Logout":
                    SessionManager.Instance.Logout(false);
                    break;
            }
            // Clears the base SelectedMenu after every case, including a name that matches no
            // case.
            SelectedMenu = null;
        }

        /// <summary>
        /// Fetches the configuration list once and derives three flags from it: referral from
        /// SHOW_MP3_MENU, EOB from EOB_VENDOR, and settings from those two plus IsParticipant or
        /// IsDependent. Every path, including a null response, ends in
        /// GetMFASettingsPageAccessible, which rebuilds the menu. The method returns the referral
        /// flag.
        /// </summary>
        public async Task<bool> ShowNotificationSettingsMenu()
        {

            IsBusy = true;
            // Cleared before the request, so the flag reads false while the call is in flight.
            IsShowReferralMenu = false;
            CaldazaResponseMessage mpiresponse
                = await CaldazaServiceHandler.HttpClientGetAsync($"/Configuration", StringResources.ALERT_TITLE_FAQ);

            if (mpiresponse != null)
            {
                string responseBody = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();
                // Only the first entry with code SHOW_MP3_MENU is used. Its CurrentSetting is
                // itself a JSON object string, which is parsed again below.
                var Result = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(responseBody).Where(setting => setting.Code == "SHOW_MP3_MENU").ToArray();
                if (Result.Length > 0 && !string.IsNullOrEmpty(Result[0].CurrentSetting))
                {
                    // The string is trimmed before parsing. A body of literal JSON null gives a
                    // null setting, which the else branch turns into a hidden referral row.
                    var setting = JsonConvert.DeserializeObject<MP3MenuSetting>(Result[0].CurrentSetting.Trim());
                    if (setting != null)
                    {
                        IsShowReferralMenu = setting.referral;
                    }
                    else
                    {
                        IsShowReferralMenu = false;
                    }
                    IsBusy = false;
                }
                else
                {
                    IsShowReferralMenu = false;
                }
                // The same body is deserialized a second time to find EOB_VENDOR. A missing entry
                // or an empty setting hides the EOB row.
                var settingEOB = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(responseBody).Where(setting => setting.Code == "EOB_VENDOR").ToArray();
                if (settingEOB.Length > 0 && !string.IsNullOrEmpty(settingEOB[0].CurrentSetting))
                {
                    var setting = JsonConvert.DeserializeObject<EOBSetting>(settingEOB[0].CurrentSetting.Trim());
                    if (setting != null)
                    {
                        // Enum.Parse is case-sensitive and throws ArgumentException for a name
                        // that is not an EOBAccessTo member. accessTo must therefore carry the
                        // exact member name, for example "VIPOnly".
                        EOBAccessTo accessHtp = (EOBAccessTo)
                    System.Enum.Parse(typeof(EOBAccessTo), setting.accessTo);
                        switch (accessHtp)
                        {
                            case EOBAccessTo.None:
                                IsShowEOBMenu = false;
                                break;
                            case EOBAccessTo.All:
                                IsShowEOBMenu = true;
                                break;
                            case EOBAccessTo.VIPOnly:
                                // For VIPOnly, the row shows only when the session's vip value
                                // lower-cases to "y", so both "Y" and "y" qualify and any other
                                // value hides it.
                                if (ObjSessionModel.vip.ToLower() == "y")
                                {
                                    IsShowEOBMenu = true;
                                }
                                else
                                {
                                    IsShowEOBMenu = false;
                                }
                                break;
                            default:
                                IsShowEOBMenu = false;
                                break;

                        }
                    }
                    else
                    {
                        IsShowEOBMenu = false;
                    }
                    IsBusy = false;
                }
                else
                {
                    IsShowEOBMenu = false;
                }
                // Example: when IsParticipant is true, referral is false and EOB is true,
                // IsShowSettings becomes true and Communication Preferences appears. When neither
                // IsParticipant nor IsDependent holds, the row never appears, whatever the
                // configuration says.
                if(IsParticipant || IsDependent)
                {
                    if(IsShowReferralMenu || IsShowEOBMenu)
                    {
                        IsShowSettings = true;
                        await GetMFASettingsPageAccessible();
                    }
                    else
                    {
                        IsShowSettings = false;
                        await GetMFASettingsPageAccessible();
                    }
                }
                else
                {
                    IsShowSettings = false;
                    await GetMFASettingsPageAccessible();
                }
                IsBusy = false;
            }
            else
            {
                // With no response, every optional row except MFA is hidden; the MFA row still
                // depends on its own endpoint.
                IsShowReferralMenu = false;
                IsShowEOBMenu = false;
                IsShowSettings = false;
                await GetMFASettingsPageAccessible();
            }
            return IsShowReferralMenu;
        }
        /// <summary>
        /// Rebuilds the whole row list from the current IsShowMFAMenu and IsShowSettings values, so
        /// both must be set before it runs. With both true there are 11 rows; with both false there
        /// are 9. Visit Full Site is the only row with a separator instead of a bottom line, and
        /// Disclaimer, the last row, has neither.
        /// </summary>
        void LoadMenus()
        {
            MorePageSource = new List<MoreMenuModel>();
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.MyAccount, MenuName = "My Account", isShowline = true, isShowSperator = false });
            if (IsShowMFAMenu)
            {
                MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.IcMFA, MenuName = "Multi-Factor Authentication", isShowline = true, isShowSperator = false });
            }
            if(IsShowSettings)
            {
                MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.IcEmailNotification, MenuName = "Communication Preferences", isShowline = true, isShowSperator = false });
            }
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.IdCard, MenuName = "Benefit ID Card", isShowline = true, isShowSperator = false });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.MyAccountPagePDFIcon, MenuName = "Forms", isShowline = true, isShowSperator = false });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.ViewFullSite, MenuName = "Visit Full Site", isShowline = false, isShowSperator = true });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.Help, MenuName = "Help", isShowline = true, isShowSperator = false });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.FAQ, MenuName = "FAQ", isShowline = true, isShowSperator = false });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.Feedback, MenuName = "Feedback", isShowline = true, isShowSperator = false });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.InfoIcon, MenuName = "Contact Us", isShowline = true, isShowSperator = false });
            MorePageSource.Add(new MoreMenuModel() { MenuIcon = ImageConstants.Disclaimer, MenuName = "Disclaimer", isShowline = false, isShowSperator = false });
        }
        /// <summary>
        /// The body must be a JSON boolean such as true or false. Every branch, including a null
        /// response, calls LoadMenus and clears IsBusy, so the menu is built even when this
        /// endpoint returns nothing. This is the only caller of LoadMenus in the class.
        /// </summary>
        async Task GetMFASettingsPageAccessible()
        {
            IsBusy = true;
            IsShowMFAMenu = false;
            CaldazaResponseMessage mpiresponse
               = await CaldazaServiceHandler.HttpClientGetAsync($"{API_MFA_SETTINGS_PAGE_ACCESSIBLE}", "");
            if (mpiresponse != null)
            {
                var accessible = JsonConvert.DeserializeObject<bool>(await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync());
                if (accessible)
                {
                    IsShowMFAMenu = true;
                    LoadMenus();
                    IsBusy = false;
                }
                else
                {
                    IsShowMFAMenu = false;
                    LoadMenus();
                    IsBusy = false;
                }
            }
            else
            {
                IsShowMFAMenu = false;
                LoadMenus();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Looks up PAY_PREMIUM_URL in the configuration. When the entry exists and IsActive is
        /// true, its CurrentSetting is opened through new Uri, which needs an absolute URL string.
        /// A missing or inactive entry shows the pay premium alert, and a null response only clears
        /// IsBusy.
        /// </summary>
        async void ShowPayPremium()
        {
            IsBusy = true;
            CaldazaResponseMessage mpiresponse
                = await CaldazaServiceHandler.HttpClientGetAsync($"/Configuration/", StringResources.ALERT_TITLE_PAYPREMIUM);
            if (mpiresponse != null)
            {
                string responseBody = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();
                AllPayPremiumDetails = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(responseBody);
                var Response = AllPayPremiumDetails.Where(x => x.Code == "PAY_PREMIUM_URL").FirstOrDefault();
                if (Response != null && Response.IsActive)
                {
                    IsBusy = false;
                    Device.OpenUri(new System.Uri(Response.CurrentSetting));
                }
                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel
                    {
                        Title = StringResources.ALERT_TITLE_PAYPREMIUM,
                        Message = StringResources.ALERT_WENT_WRONG
                    });
                }
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Requests the current employee's cards and keeps only those with IsEnrolledInMA false. It
        /// then derives HasEnrolledInMA, IsEnrolledInHealthAndDental, ShowNames, ShowMessage and
        /// CardUnavailable, and either shows the picker or starts the download directly. The flags
        /// set by the Subscribe handlers feed into these results.
        /// </summary>
        async void ShowBenefitIdCard()
        {
            IsBusy = true;
            IsShowBenefitIDCard = false;

            CaldazaResponseMessage mpiresponse
                = await CaldazaServiceHandler.HttpClientGetAsync($"/Benefits/BenefitIDCardHtmlV2/{SessionManager.EmployeeId()}",
                StringResources.ALERT_TITLE_FORMDOCUMENT);

            if (mpiresponse != null)
            {
                string responseBody = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();

                // The body is parsed once as BenefitIdCard for the download request and once as
                // BenefitIdCardExtended for display; each copy keeps only the non-MA cards.
                BenefitIdCardsSourceData
                    = new CustomObservableCollection<BenefitIdCard>(JsonConvert.DeserializeObject<List<BenefitIdCard>>(responseBody).Where(x => x.IsEnrolledInMA == false));

                // NotEnrolledInMA holds every card in the response, MA ones included. After the
                // filter below, only its count is used, for ShowMessage.
                var NotEnrolledInMA
                    = JsonConvert.DeserializeObject<List<BenefitIdCardExtended>>(responseBody);

                BenefitIdCards
                    = new CustomObservableCollection<BenefitIdCardExtended>(NotEnrolledInMA.Where(x => x.IsEnrolledInMA == false));

                // With at least one non-MA card, the first card decides
                // IsEnrolledInHealthAndDental, and downloading starts enabled with the blue
                // button.
                if (BenefitIdCards.Count() > 0)
                {
                    HasEnrolledInMA = false;
                    IsEnrolledInHealthAndDental = BenefitIdCards[0].IsHealthPlanHasSubmittedDocument;
                    ShowDownload = true;
                    DownloadBtnColour = "Blue";
                }
                else
                {
                    // With no non-MA cards, HasEnrolledInMA is true unless the
                    // BenefitIdCardNotExist message has already set that flag.
                    if (!BenefitIdCardNotExist)
                    {
                        HasEnrolledInMA = true;
                    }
                    else
                    {
                        HasEnrolledInMA = false;
                    }
                    ShowDownload = false;
                    DownloadBtnColour = "#768692";
                    IsEnrolledInHealthAndDental = false;
                }

                // Example: two non-MA cards, the first with a submitted health plan document, and
                // neither Subscribe flag set, give HasEnrolledInMA false and ShowNames true. If
                // the response also held a third card with IsEnrolledInMA true, the counts 3 and 2
                // differ and ShowMessage becomes true.
                ShowNames = !HasEnrolledInMA && IsEnrolledInHealthAndDental && !IsIneligible && !BenefitIdCardNotExist;
                OnPropertyChanged("ShowNames");

                // ShowMessage is for plan/policy view from where the benefit id cards were combined,
                // but not all of them being displayed (only non-MA ones being displayed).
                // It shows the message to inform the user the reason to have any card missing.
                ShowMessage = ShowNames && NotEnrolledInMA.Count() != BenefitIdCards.Count();
                OnPropertyChanged("ShowMessage");

                // Example: no non-MA cards and BenefitIdCardNotExist already true give
                // HasEnrolledInMA false and IsEnrolledInHealthAndDental false, so CardUnavailable
                // is true.
                CardUnavailable = !HasEnrolledInMA && !IsEnrolledInHealthAndDental;
                OnPropertyChanged("CardUnavailable");

                // A user with the Participant person type always sees the picker. Otherwise, when
                // ShowNames holds, the view stays hidden and the PDF is requested at once for
                // whichever source cards are already checked.
                if (SessionManager.Instance.hasPersonType(System.Enum.GetName(typeof(PersonTypes), PersonTypes.Participant)))
                {
                    IsShowBenefitIDCard = true;
                }
                else if (ShowNames)
                {                    
                    IsShowBenefitIDCard = false;
                    DownloadBenefitIdCard();
                }
                else
                {
                    IsShowBenefitIDCard = true;
                }

                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Registers the string "AlertMorePage" as subscriber for the "AlertMorePageNoApp" message
        /// from a string sender, and shows the no-app document alert when it arrives. Unsubscribing
        /// needs the same subscriber and message name.
        /// </summary>
        public void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<string>("AlertMorePage", "AlertMorePageNoApp", (sender) => {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = StringResources.ALERT_TITLE_FORMDOCUMENT,
                    Message = StringResources.ALERT_FORM_NO_APP_DOCUMENT
                });
            });
        }
        /// <summary>
        /// The parameter must be the numeric BenefitIdCardId, as text, of a card present in both
        /// collections. Each tap flips that card's checked state, then enables or disables download
        /// according to whether any card is still checked.
        /// </summary>
        private void OnCheckBoxClicked(object obj)
        {
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                SelectedItem = BenefitIdCards.Where(x => x.BenefitIdCardId == Convert.ToInt32(obj.ToString())).FirstOrDefault();
                if (SelectedItem.IsChecked)
                {
                    // Every change is written to the matching card in both collections, because
                    // DownloadBenefitIdCard posts BenefitIdCardsSourceData and not the displayed
                    // list.
                    BenefitIdCards.Where(x => x.BenefitIdCardId == SelectedItem.BenefitIdCardId).FirstOrDefault().IsChecked = false;
                    BenefitIdCards.Where(x => x.BenefitIdCardId == SelectedItem.BenefitIdCardId).FirstOrDefault().CheckBoxImageSource = ImageConstants.CheckBoxUnChecked;
                    BenefitIdCardsSourceData.Where(x => x.BenefitIdCardId == SelectedItem.BenefitIdCardId).FirstOrDefault().IsChecked = false;
                }
                else
                {
                    BenefitIdCards.Where(x => x.BenefitIdCardId == SelectedItem.BenefitIdCardId).FirstOrDefault().IsChecked = true;
                    BenefitIdCards.Where(x => x.BenefitIdCardId == SelectedItem.BenefitIdCardId).FirstOrDefault().CheckBoxImageSource = ImageConstants.CheckBoxChecked;
                    BenefitIdCardsSourceData.Where(x => x.BenefitIdCardId == SelectedItem.BenefitIdCardId).FirstOrDefault().IsChecked = true;
                }

                // Example: with cards 11 and 12 unchecked, tapping "11" checks it, so ShowDownload
                // is true and the colour is "Blue". Tapping "11" again leaves nothing checked, so
                // ShowDownload is false and the colour is "#768692".
                var IsChecked = BenefitIdCards.Where(x => x.IsChecked);
                ShowDownload = IsChecked.Count() > 0 ? true : false;
                if (ShowDownload)
                {
                    DownloadBtnColour = "Blue";
                }
                else
                {
                    DownloadBtnColour = "#768692";
                }

                OnPropertyChanged("ShowDownload");
                SelectedItem = null;
            }
        }

        /// <summary>
        /// The command parameter "Download" starts the PDF request; any other value closes the card
        /// view.
        /// </summary>
        private void OnBenefitIDCardCommand(object obj)
        {
            if (obj.ToString() == "Download")
            {
                DownloadBenefitIdCard();
            }
            else
            {
                IsShowBenefitIDCard = false;
            }
        }

        /// <summary>
        /// Posts the checked source cards, receives the PDF as bytes and hands them to the platform
        /// download manager. An empty body raises the unable-to-open alert, and a null response
        /// only clears IsBusy.
        /// </summary>
        private async void DownloadBenefitIdCard()
        {
            IsBusy = true;

            // Only cards checked in BenefitIdCardsSourceData are serialized; with none checked,
            // the body sent is the empty JSON array "[]".
            CaldazaResponseMessage mpiresponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(BenefitIdCardsSourceData.Where(x => x.IsChecked)), "/Benefits/BenefitIDCardPDFV2", string.Empty, false);

            if (mpiresponse != null)
            {
                byte[] responseBytes = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();

                if (responseBytes.Length > 0)
                {
                    // The name comes from the Content-Disposition header through PdfFileName. When
                    // the header is absent, filename is null, and an empty or null name falls back
                    // to BenefitIDCard.pdf.
                    var filename = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();

                   // Along with the bytes and the name, the download manager gets the tag
                   // "AlertMorePage", the same string SubscribeMessageCenter registers as
                   // subscriber.
                   DependencyService.Get<IDownloadManager>().Download(responseBytes, string.IsNullOrEmpty(filename) ? "BenefitIDCard.pdf" : filename, "AlertMorePage");
                   IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel
                    {
                        Title = StringResources.ALERT_TITLE_FORMDOCUMENT,
                        Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT
                    });
                }
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Registers the string "Errorhandler" as subscriber for two messages. Each handler sets
        /// its flag and shows the card view, and ShowBenefitIdCard reads both flags when it derives
        /// HasEnrolledInMA and ShowNames.
        /// </summary>
        public void Subscribe()
        {
            MessagingCenter.Subscribe<string>("Errorhandler", "BenefitIdCardIneligible", (sender) => {
                IsIneligible = true;
                OnPropertyChanged("IsIneligible");
                IsShowBenefitIDCard = true;
            });
            MessagingCenter.Subscribe<string>("Errorhandler", "BenefitIdCardNotExist", (sender) => {
                BenefitIdCardNotExist = true;
                OnPropertyChanged("BenefitIdCardNotExist");
                IsShowBenefitIDCard = true;
            });
        }

    }
}
