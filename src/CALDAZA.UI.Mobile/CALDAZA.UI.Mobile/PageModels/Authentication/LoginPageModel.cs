/*
 * Runs the login screen. Before any sign-in or navigation it asks the server whether maintenance
 * is on, signs in through SessionManager, decodes the returned access token into a SessionModel,
 * and then replaces the app's main page with one chosen by the user's person types. State is
 * shared between the fetch methods and the navigation methods through fields. IsMaintenanceEnabled
 * fills maintenanceConfigData, which the maintenance alerts then read. GetAddress and
 * GetFlashMessagePageSettings fill addressDetails and IsShowFlashMessage, which decide which
 * prompt appears after navigation. Subscribe and Unsubscribe add and remove MessagingCenter
 * handlers; the page is expected to call them as it appears and disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using JWT;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.Pages.Settings;
using CALDAZA.UI.Mobile.PageModels;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    /// <summary>
    /// View model bound by the login page. Every bindable property raises OnPropertyChanged with
    /// its own name, so the setter must be used (not the backing field) for the page to refresh.
    /// </summary>
    public class LoginPageModel : BasePageModel
    {

        private LoginModel _LoginDetails;
        private Boolean _isRememberEmail;
        /// <summary>
        /// Created in both constructors. It persists the remembered username under "cache", the
        /// four per-section visit flags, and "appUpdateLater".
        /// </summary>
        public DataStorageService storageService;
        private Boolean _isMaintenanceAlertVisible;
        private Boolean _isDisableApplicationAlertVisible;
        private List<FlashMessageSetting> _flashMessage;
        private Boolean _IsShowFlashMessage;
        /// <summary>
        /// Starts empty, so bindings show nothing until IsApplicationDisabled reads the
        /// DISABLE_MESSAGE and DISABLE_TITLE entries.
        /// </summary>
        private string _applicationDisableMessage = "";
        private string _applicationDisableTitle = "";
        private List<KeyValueObject> _applicationDisabled;

        public LoginModel LoginDetails
        {
            get => this._LoginDetails;
            set
            {
                this._LoginDetails = value;
                this.OnPropertyChanged("LoginDetails");
            }
        }
        public Boolean isRememberEmail
        {
            get => this._isRememberEmail;
            set
            {
                this._isRememberEmail = value;
                // Keeps RememberMeStatus in step with the flag, so one assignment refreshes both
                // the bool and the checkbox image (checked for true, unchecked for false).
                this.RememberMeStatus = isRememberEmail == true ? ImageConstants.CheckBoxChecked : ImageConstants.CheckBoxUnChecked;
                this.OnPropertyChanged("isRememberEmail");
            }
        }
        /// <summary>
        /// Backing store for RememberMeStatus; it has no notification of its own.
        /// </summary>
        private ImageSource _RememberMeStatus { get; set; }
        public ImageSource RememberMeStatus
        {
            get => this._RememberMeStatus;
            set
            {
                this._RememberMeStatus = value;
                this.OnPropertyChanged("RememberMeStatus");
            }
        }
        /// <summary>
        /// Starts as an empty Address from the main constructor. GetAddress replaces it, and
        /// NavigateToTabbedPages / NavigateToHomePage read IsBadAddress from it.
        /// </summary>
        public Address addressDetails { get; set; }
        /// <summary>
        /// Null until IsMaintenanceEnabled gets a response. VerifyMaintenance,
        /// OnMaintenanceAlertCommand and Login read its MaintenanceMessage.
        /// </summary>
        public MaintenanceConfig maintenanceConfigData { get; set; }
        /// <summary>
        /// Filled by CheckMaintenanceOnLogin and read straight afterwards in Login to decide
        /// whether the password login may go ahead.
        /// </summary>
        public MaintenanceResponse maintenanceResponse { get; set; }
        public Boolean IsMaintenanceAlertVisible
        {
            get => this._isMaintenanceAlertVisible;
            set
            {
                this._isMaintenanceAlertVisible = value;
                this.OnPropertyChanged("IsMaintenanceAlertVisible");
            }
        }
        public Boolean IsDisableApplicationAlertVisible
        {
            get => this._isDisableApplicationAlertVisible;
            set
            {
                this._isDisableApplicationAlertVisible = value;
                this.OnPropertyChanged("IsDisableApplicationAlertVisible");
            }
        }
        public List<FlashMessageSetting> FlashMessageSettingList
        {
            get => this._flashMessage;
            set
            {
                this._flashMessage = value;
                this.OnPropertyChanged("FlashMessageSettingList");
            }
        }
        public Boolean IsShowFlashMessage
        {
            get => this._IsShowFlashMessage;
            set
            {
                this._IsShowFlashMessage = value;
                this.OnPropertyChanged("IsShowFlashMessage");
            }
        }
        public List<KeyValueObject> ApplicationDisabledList
        {
            get => this._applicationDisabled;
            set
            {
                this._applicationDisabled = value;
                this.OnPropertyChanged("ApplicationDisabledList");
            }
        }
        public String ApplicationDisableMessage
        {
            get => this._applicationDisableMessage;
            set
            {
                this._applicationDisableMessage = value;
                this.OnPropertyChanged("ApplicationDisableMessage");
            }
        }
        public String ApplicationDisableTitle
        {
            get => this._applicationDisableTitle;
            set
            {
                this._applicationDisableTitle = value;
                this.OnPropertyChanged("ApplicationDisableTitle");
            }
        }
        public System.Windows.Input.ICommand TapForgotCommand { get; set; }

        public System.Windows.Input.ICommand TapForgotUsernameCommand { get; set; }

        public System.Windows.Input.ICommand ChangeUsernameCommand { get; set; }

        public System.Windows.Input.ICommand RegisterCommand { get; set; }

        public System.Windows.Input.ICommand NeedHelpCommand { get; set; }

        public System.Windows.Input.ICommand VerifyCodeCommand { get; set; }

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new Command around
        /// LoginButtonPressed rather than returning a stored one.
        /// </summary>
        public System.Windows.Input.ICommand SigninCommand => new Command(LoginButtonPressed);

        public System.Windows.Input.ICommand RememberMeCommand { get; set; }

        public System.Windows.Input.ICommand MaintenanceAlertCommand { get; set; }
        public System.Windows.Input.ICommand ApplicationDisableCommand { get; set; }
        public System.Windows.Input.ICommand TermsCommand { get; set; }
        public System.Windows.Input.ICommand PrivacyPolicyCommand { get; set; }



        /// <summary>
        /// Sets up storage only. LoginDetails stays null and no commands are assigned, so this
        /// instance cannot drive the page's bindings.
        /// </summary>
        public LoginPageModel()
        {
            this.storageService = new DataStorageService();
        }

        /// <summary>
        /// Wires every command to its handler and resets the alert flags. If an email is given, it
        /// prefills the username field (used after a password change).
        /// </summary>
        public LoginPageModel(INavigation navigation, String emailIdOnPasswordChange = null)
        {
            this.Navigation = navigation;
            ApplicationDisableCommand = new Command(OnApplicationDisableCommand);
            this.LoginDetails = new LoginModel();
            this.addressDetails = new Address();
            this.TapForgotCommand = new Command(OnTapForgot);
            this.TapForgotUsernameCommand = new Command(OnTapForgotUsername);
            this.ChangeUsernameCommand = new Command(OnChangeUsername);
            this.RegisterCommand = new Command(OnRegister);
            this.NeedHelpCommand = new Command(OnNeedHelp);
            this.VerifyCodeCommand = new Command(OnVerify);
            this.RememberMeCommand = new Command(OnRememberMe);
            this.MaintenanceAlertCommand = new Command(this.OnMaintenanceAlertCommand);
            this.TermsCommand = new Command(this.OnTerms);
            this.PrivacyPolicyCommand = new Command(this.OnPrivacy);
            this.storageService = new DataStorageService();
            // Set to false before the cache lookup so the checkbox image starts unchecked.
            // CheckRememberEmailID is async void and not awaited, so its replacement of
            // LoginDetails and its switch to true may happen after the constructor has returned.
            this.isRememberEmail = false;
            this.CheckRememberEmailID();
            this.IsBusy = false;
            // Clears the shared session instance whenever a login page model is built, so nothing
            // from a previous session stays attached.
            SessionManager.Instance = null;
            this.IsMaintenanceAlertVisible = false;
            this.IsDisableApplicationAlertVisible = false;
            // A null argument leaves the username as LoginDetails was created, or as the cached
            // email sets it.
            if (emailIdOnPasswordChange != null)
            {
                this.LoginDetails.UserName = emailIdOnPasswordChange;
            }
        }

        /// <summary>
        /// Registers four MessagingCenter handlers. An invalid-login message clears only the
        /// password, keeping the username. The two AppUpdate messages open the store link or record
        /// a "later" choice. The IncorrectAddress message opens MyAccountPage.
        /// </summary>
        public void Subscribe()
        {
            MessagingCenter.Subscribe<String>("Errorhandler", "Invalid_login", (sender) =>
            {
                this.LoginDetails.Password = string.Empty;
                OnPropertyChanged("LoginDetails");
            });

            MessagingCenter.Subscribe<String>("AppUpdate", "AppUpdateNow", (sender) =>
            {
                StoreUrl.getStoreUrl();
            });
            MessagingCenter.Subscribe<String>("AppUpdate", "AppUpdateLater", (sender) =>
            {
                // The storage writes run on the main thread; the stored value is rewritten by
                // deleting the key and then saving "true".
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.storageService.Delete_Value("appUpdateLater");
                    await this.storageService.Save_Value("appUpdateLater", "true");
                });
            });
            MessagingCenter.Subscribe<string>("IncorrectAddress", "MyAccount", (sender) =>
            {
                // Uses the last page in the main page's navigation stack as the current page.
                Page currentPage = App.Current.MainPage;
                if (currentPage.Navigation != null)
                {
                    currentPage = currentPage.Navigation.NavigationStack.Last();
                    // Compares the top page's ToString to the MyAccountPage type name, so a second
                    // copy is never pushed on top of one already showing. The page is pushed
                    // without animation and without a navigation bar.
                    if (currentPage.ToString() != "CALDAZA.UI.Mobile.Pages.Settings.MyAccountPage")
                    {
                        MyAccountPage myAccountPage = new MyAccountPage();
                        NavigationPage.SetHasNavigationBar(myAccountPage, false);
                        App.Current.MainPage.Navigation.PushAsync(myAccountPage, false);
                    }

                }
            });
        }

        /// <summary>
        /// Removes the Errorhandler and AppUpdate handlers added by Subscribe.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<String>("Errorhandler", "Invalid_login");
            MessagingCenter.Unsubscribe<String>("AppUpdate", "AppUpdateNow");
            MessagingCenter.Unsubscribe<String>("AppUpdate", "AppUpdateLater");
        }

        /// <summary>
        /// Like the other navigation handlers below, it goes on only when VerifyMaintenance returns
        /// true. It replaces MainPage outright, so the new page has no back stack to the login
        /// page.
        /// </summary>
        private async void OnTapForgot()
        {
            if (await VerifyMaintenance())
            {
                App.Current.MainPage = new ForgotPassword();
            }
        }

        private async void OnTapForgotUsername()
        {
            if (await VerifyMaintenance())
            {
                App.Current.MainPage = new ForgotUsername();
            }
        }

        private async void OnChangeUsername()
        {
            if (await VerifyMaintenance())
            {
                App.Current.MainPage = new ChangeUsername();
            }
        }

        /// <summary>
        /// Identity-server sign-in. It is async void, so its try/catch is the only thing that
        /// handles errors from the maintenance check, the sign-in call or the post-login work.
        /// </summary>
        public async void LoginButtonPressed()
        {
            try
            {
                if (await VerifyMaintenance())
                {
                    this.IsBusy = true;
                    LoginResult loginResult = await SessionManager.Instance.LoginWithIdentityServer();
                    // A null result, or one with an empty access token, does nothing except clear
                    // IsBusy: no alert and no navigation.
                    if (loginResult != null)
                    {
                        if (!string.IsNullOrEmpty(loginResult.AccessToken))
                            await HandleLoginSuccessWithIdentityServer(loginResult);
                    }
                    // Runs after HandleLoginSuccessWithIdentityServer returns. This clears IsBusy
                    // for the admin branch as well, which does not clear it itself.
                    this.IsBusy = false;
                }
            }
            catch (Exception)
            {
                // Any exception, including network failures inside VerifyMaintenance, is reported
                // as server unavailable.
                this.IsBusy = false;
                this.HandleServerUnavailable();
            }
        }

        /// <summary>
        /// Reads the access token's payload as JSON into Token. Admins go to the base class's admin
        /// flow. Any other user gets fresh visit flags, a stored SessionModel, participant-only
        /// data and then the home page.
        /// </summary>
        private async Task HandleLoginSuccessWithIdentityServer(LoginResult loginResult)
        {
            this.IsBusy = true;

            // Extracting info from access token
            Token extractToken = JsonConvert.DeserializeObject<Token>(JsonWebToken.Decode(loginResult.AccessToken, JsonWebToken.Base64UrlDecode("JWT_SECRET_PLACEHOLDER"), false));

            // Compared with == true, so both false and a missing value (if the property is
            // nullable) take the non-admin path.
            if (extractToken.isAdmin == true)
            {
                // If admin login
                this.HandleAdminLogin();
            }
            else
            {
                // Each visit key is deleted and then saved as "false", so every login starts with
                // all four section visit flags reset.
                await this.storageService.Delete_Value("eligibilityVisit");
                await this.storageService.Save_Value("eligibilityVisit", "false");
                await this.storageService.Delete_Value("claimsVisit");
                await this.storageService.Save_Value("claimsVisit", "false");
                await this.storageService.Delete_Value("pensionVisit");
                await this.storageService.Save_Value("pensionVisit", "false");
                await this.storageService.Delete_Value("workHistoryVisit");
                await this.storageService.Save_Value("workHistoryVisit", "false");
                // Storing session state model which holds credientals
                SessionModel sessionModel = new SessionModel() { employeeName = extractToken.employeeName, mpid = extractToken.mpid, vip = extractToken.vip, empId = extractToken.empId, access_token = loginResult.AccessToken, identity_token = loginResult.IdentityToken, Email = extractToken.employeeEmail, sessiontimeout = extractToken.sessiontimeout, personTypes = extractToken.persontypes, isRetiree = extractToken.retiree, UserID = extractToken.sub };
                // Stored before the person-type check below, which is asked of the same
                // SessionManager instance. This path also keeps the identity token and the token
                // subject as UserID.
                SessionManager.Instance.Properties["SessionModel"] = sessionModel;

                // Only participants fetch their address and flash settings. For dependents and
                // beneficiaries, addressDetails stays the empty Address and IsShowFlashMessage
                // keeps its current value.
                if (SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant)))
                {
                    await GetAddress();
                    await GetFlashMessagePageSettings();
                }
                // IsBusy is cleared before navigation, because NavigateToHomePage posts its work
                // to the main thread and returns at once.
                this.IsBusy = false;

                this.NavigateToHomePage();
            }
        }

        private Boolean IsInputValid()
        {
            if (string.IsNullOrEmpty(this.LoginDetails.UserName))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_USERNAME_PASSWORD));
                return false;
            }

            if (!Validator.isValidEmail(this.LoginDetails.UserName.Trim()))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_INVALID_USERNAME));
                return false;
            }

            if (string.IsNullOrEmpty(this.LoginDetails.Password))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_USERNAME_PASSWORD));
                return false;
            }

            if (!Validator.isValidLoginpassword(this.LoginDetails.Password))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_INVALID_PASSWORD));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Password-grant login posted straight to the token endpoint. The order is connectivity
        /// check, then server maintenance check for this email, then the token request, then
        /// storing the remembered email, then decoding the token and navigating. Each failure
        /// branch clears IsBusy and shows its own alert.
        /// </summary>
        private async void Login(LoginModel loginDetails)
        {
            this.IsBusy = true;
            try
            {
                var formData = new Dictionary<string, string>();
                formData.Add("grant_type", "password");
                string email = loginDetails.UserName.ToLower().Trim();
                string Password = System.Net.WebUtility.UrlEncode(loginDetails.Password);

                formData.Add("username", email);
                formData.Add("password", Password);
                formData.Add("client_id", "MPIAPP");
                formData.Add("app_version", DependencyService.Get<IAppHelper>().GetAppVersionName());
                formData.Add("access_type", "mobile");
                var formContent = new FormUrlEncodedContent(formData);

                // When offline, no request is made and HandleNoInternet reports it.
                if (CrossConnectivity.Current.IsConnected)
                {
                    await CheckMaintenanceOnLogin(email);
                    // Blocks login only when maintenance is active and a message exists. An active
                    // flag with an empty message lets the login go on.
                    if ((maintenanceResponse.IsMaintenanceActive && (maintenanceResponse.MaintenanceMessage.Length > 0)))
                    {
                        this.LoginDetails.Password = string.Empty;
                        OnPropertyChanged("LoginDetails");
                        // Copies the server's message into maintenanceConfigData so that
                        // OnMaintenanceAlertCommand shows the same text later.
                        maintenanceConfigData.MaintenanceMessage = maintenanceResponse.MaintenanceMessage;
                        IsMaintenanceAlertVisible = true;
                        AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_APP_MAINTENANCE, Message = maintenanceResponse.MaintenanceMessage });
                        return;
                    }
                    else
                    {
                        IsMaintenanceAlertVisible = false;
                        maintenanceConfigData.MaintenanceMessage = string.Empty;
                    }
                    var client = new HttpClient();
                    var response = await client.PostAsync(new Uri(ApplicationConfig.TokenBaseUrl), formContent);

                    if (response != null)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The username is saved exactly as typed (not lowercased) under
                            // "cache" for CheckRememberEmailID to restore. Without Remember Me,
                            // the key is removed so the next launch starts empty.
                            if (isRememberEmail)
                            {
                                await this.storageService.Delete_Value("cache");
                                await this.storageService.Save_Value("cache", this.LoginDetails.UserName);

                            }
                            else
                            {
                                await this.storageService.Delete_Value("cache");
                            }
                            this.IsBusy = false;
                            // The token endpoint's JSON body is read for access_token, whose
                            // payload is then read into Token.
                            JWToken jwTokenResponse = JsonConvert.DeserializeObject<JWToken>(await response.Content.ReadAsStringAsync());

                            // Extracting info from access token
                            Token extractToken = JsonConvert.DeserializeObject<Token>(JsonWebToken.Decode(jwTokenResponse.access_token, JsonWebToken.Base64UrlDecode("JWT_SECRET_PLACEHOLDER"), false));

                            if (extractToken.isAdmin == true)
                            {
                                // If admin login
                                this.HandleAdminLogin();
                            }
                            else
                            {

                                await this.storageService.Delete_Value("eligibilityVisit");
                                await this.storageService.Save_Value("eligibilityVisit", "false");
                                await this.storageService.Delete_Value("claimsVisit");
                                await this.storageService.Save_Value("claimsVisit", "false");
                                await this.storageService.Delete_Value("pensionVisit");
                                await this.storageService.Save_Value("pensionVisit", "false");
                                await this.storageService.Delete_Value("workHistoryVisit");
                                await this.storageService.Save_Value("workHistoryVisit", "false");

                                // Storing session state model which holds credientals
                                SessionModel sessionModel = new SessionModel() { employeeName = extractToken.employeeName, mpid = extractToken.mpid, vip = extractToken.vip, empId = extractToken.empId, access_token = jwTokenResponse.access_token, Email = extractToken.sub, sessiontimeout = extractToken.sessiontimeout, personTypes = extractToken.persontypes, isRetiree = extractToken.retiree };
                                SessionManager.Instance.Properties["SessionModel"] = sessionModel;

                                if (SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant)))
                                {
                                    await GetAddress();
                                    await GetFlashMessagePageSettings();
                                }
                         
                                // This path lands on the eligibility or claims page rather than
                                // the home page.
                                this.NavigateToTabbedPages();
                            }
                        }
                        else
                        {
                            // Any non-success status code goes to HandleUnsuccessfulLoginRequest
                            // with the full response.
                            this.IsBusy = false;
                            this.HandleUnsuccessfulLoginRequest(response);
                        }
                    }
                    else
                    {
                        this.IsBusy = false;
                        // A null response from PostAsync is treated the same as an unreachable
                        // server.
                        this.HandleServerUnavailable();
                    }
                }
                else
                {
                    this.IsBusy = false;
                    this.HandleNoInternet();
                }
            }
            catch (Exception)
            {
                this.IsBusy = false;
                this.HandleServerUnavailable();
            }
        }
        private async void OnRegister()
        {
            if (await VerifyMaintenance())
            {
                App.Current.MainPage = new SignupNext();
            }
        }

        private async void OnNeedHelp()
        {
            if (await VerifyMaintenance())
            {
                App.Current.MainPage = new NeedHelp(false);
            }
        }

        /// <summary>
        /// The terms and privacy links open in the device browser without a maintenance check.
        /// </summary>
        private void OnTerms()
        {
            Device.OpenUri(new Uri(ApplicationConfig.TermsConditionsUrl));
        }

        private void OnPrivacy()
        {
            Device.OpenUri(new Uri(ApplicationConfig.PrivacyUrl));
        }

        private async void OnVerify()
        {
            if (await VerifyMaintenance())
            {
                App.Current.MainPage = new SignupComplete();
            }
        }

        /// <summary>
        /// Starts the session timer, then switches pages on the main thread. Participants and
        /// dependents get EligibilityPage. A beneficiary with neither of those types gets
        /// ClaimsPage. A user with none of the three types is not navigated anywhere.
        /// </summary>
        private void NavigateToTabbedPages()
        {
            SessionManager.Instance.StartTimer();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    bool participant = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant));
                    bool dependent = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Dependent));
                    bool beneficiary = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Beneficiary));
                    if (participant || dependent)
                    {
                        EligibilityPage eligibilitypage = new EligibilityPage();
                        NavigationPage.SetHasNavigationBar(eligibilitypage, false);
                        App.Current.MainPage = new NavigationPage(eligibilitypage);
                        // The bad-address dialog appears only for participants when no flash
                        // message is due. If both apply, the flash message wins and the address
                        // prompt is skipped.
                        if (participant && this.addressDetails != null && !this.IsShowFlashMessage && this.addressDetails.IsBadAddress)
                        {
                            DependencyService.Get<IIncorrectAddressDialog>().ShowDialog("Incorrect Address", "Your address has been flagged as ‘Incorrect’ in our system. Click ‘Ok’ to review your address.", "Ok", "");
                        }
                        if (participant && this.IsShowFlashMessage)
                        {
                            eligibilitypage.CallFlashMessage();
                        }
                    }
                    else if (beneficiary)
                    {
                        ClaimsPage claimspage = new ClaimsPage();
                        NavigationPage.SetHasNavigationBar(claimspage, false);
                        App.Current.MainPage = new NavigationPage(claimspage);
                    }
                }
                catch (Exception)
                {
                    // An exception while building or switching pages shows a generic alert and
                    // logs the user out, so a half-built session does not remain.
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = this.PageTitle, Message = StringResources.ALERT_WENT_WRONG });
                    SessionManager.Instance.Logout(false);
                }
            });
        }
        /// <summary>
        /// Same routing and prompt rules as NavigateToTabbedPages, except that every allowed user
        /// lands on HomePage. Users with none of the three person types stay where they are.
        /// </summary>
        private void NavigateToHomePage()
        {
            SessionManager.Instance.StartTimer();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    bool participant = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant));
                    bool dependent = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Dependent));
                    bool beneficiary = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Beneficiary));
                    if (participant || dependent)
                    {
                        HomePage eligibilitypage = new HomePage();
                        NavigationPage.SetHasNavigationBar(eligibilitypage, false);
                        App.Current.MainPage = new NavigationPage(eligibilitypage);
                        if (participant && this.addressDetails != null && !this.IsShowFlashMessage && this.addressDetails.IsBadAddress)
                        {
                            DependencyService.Get<IIncorrectAddressDialog>().ShowDialog("Incorrect Address", "Your address has been flagged as ‘Incorrect’ in our system. Click ‘Ok’ to review your address.", "Ok", "");
                        }
                        if (participant && this.IsShowFlashMessage)
                        {
                            eligibilitypage.CallFlashMessage();
                        }
                    }
                    else if (beneficiary)
                    {
                        HomePage claimspage = new HomePage();
                        NavigationPage.SetHasNavigationBar(claimspage, false);
                        App.Current.MainPage = new NavigationPage(claimspage);
                    }
                }
                catch (Exception)
                {
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = this.PageTitle, Message = StringResources.ALERT_WENT_WRONG });
                    SessionManager.Instance.Logout(false);
                }
            });
        }

        /// <summary>
        /// Flips the flag; the isRememberEmail setter then updates the checkbox image. Nothing is
        /// awaited here.
        /// </summary>
        private async void OnRememberMe(object obj)
        {
            this.isRememberEmail = !this.isRememberEmail;
        }

        /// <summary>
        /// Restores a remembered username from "cache". When one exists, it replaces LoginDetails
        /// with a new model holding only that username and ticks Remember Me. An empty or missing
        /// value changes nothing.
        /// </summary>
        private async void CheckRememberEmailID()
        {
            string email = await this.storageService.Get_Value("cache");
            if (!String.IsNullOrEmpty(email))
            {
                LoginModel loginDetails = new LoginModel();
                loginDetails.UserName = email;
                this.LoginDetails = loginDetails;
                this.isRememberEmail = true;
            }
        }
        /// <summary>
        /// Posts the installed version to the version check. Only a BadRequest status is acted on,
        /// through ErrorHandler; any other response is ignored apart from clearing IsBusy.
        /// </summary>
        public async Task GetAppVersion()
        {
            IsBusy = true;
            AppVersion appVersion = new AppVersion() { versionNumber = DependencyService.Get<IAppHelper>().GetAppVersionName() };
            CaldazaResponseMessage getAppVersionResponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(appVersion), "/Version/VerifyAppVersion");
            if (getAppVersionResponse != null)
            {
                if (getAppVersionResponse.HttpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    ErrorHandler.HandleBadRequest(getAppVersionResponse.HttpResponseMessage, "");
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                return;
            }
        }

        /// <summary>
        /// Gets the address asynchronous.
        /// </summary>
        public async Task GetAddress()
        {
            // Replaces addressDetails with the response body. The status code is not checked, so
            // the result is whatever the body parses to. A null response leaves the previous
            // address in place.
            IsBusy = true;
            CaldazaResponseMessage getAddressResponse = await CaldazaServiceHandler.HttpClientGetAsync($"/Account/Address", StringResources.ALERT_TITLE_ADDRESS);
            if (getAddressResponse != null)
            {
                addressDetails = JsonConvert.DeserializeObject<Address>(await getAddressResponse.HttpResponseMessage.Content.ReadAsStringAsync());
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                return;
            }
        }


        /// <summary>
        /// Gets the flash message page settings asynchronous.
        /// </summary>
        public async Task GetFlashMessagePageSettings()
        {
            IsBusy = true;
            // This initial instance is overwritten at once by the service call's result.
            CaldazaResponseMessage FlashMessagePageSettingsResponse = new CaldazaResponseMessage();

            FlashMessagePageSettingsResponse = await CaldazaServiceHandler.HttpClientGetAsync($"/Configuration/MobileAppFlashPageSetting", "");

            if (FlashMessagePageSettingsResponse != null)
            {
                string msg = await FlashMessagePageSettingsResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                // A body that is null or the literal text "null" means no settings.
                // IsShowFlashMessage then keeps its current value.
                if (msg != null && msg != "null")
                {
                    this.FlashMessageSettingList = JsonConvert.DeserializeObject<List<FlashMessageSetting>>(msg);
                    foreach (var flash in FlashMessageSettingList)
                    {
                        // Only the FLASH_MESSAGE_ENABLED entry is read. If it appears more than
                        // once, the last one wins. Convert.ToBoolean accepts "true"/"false" in any
                        // case and throws for other text.
                        if (flash.Key.Trim() == "FLASH_MESSAGE_ENABLED")
                        {
                            this.IsShowFlashMessage = Convert.ToBoolean(flash.value.Trim());      
                        } 
                    }
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                return;
            }
        }

        /// <summary>
        /// Returns true when the caller may proceed. When maintenance is on, it shows the
        /// configured message and returns false.
        /// </summary>
        public async Task<Boolean> VerifyMaintenance()
        {
            if (await IsMaintenanceEnabled())
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_APP_MAINTENANCE, Message = this.maintenanceConfigData.MaintenanceMessage });
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Re-shows the maintenance message. It depends on maintenanceConfigData having been filled
        /// by an earlier maintenance check.
        /// </summary>
        public void OnMaintenanceAlertCommand()
        {
            AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_APP_MAINTENANCE, Message = this.maintenanceConfigData.MaintenanceMessage });
        }

        public async Task CheckMaintenanceOnLogin(string email)
        {
            IsBusy = true;
            // Sends the email and isWeb=0 in the query string, so the server answers for this user
            // on the mobile channel.
            CaldazaResponseMessage getMaintenanceResponse = await CaldazaServiceHandler.HttpClientGetAsync($"/Account/CheckMaintenanceActive?email={email}&&isWeb={(int)0}", StringResources.ALERT_TITLE_MAINTENANCE_ON_LOGIN);
            if (getMaintenanceResponse != null)
            {
                maintenanceResponse = JsonConvert.DeserializeObject<MaintenanceResponse>(await getMaintenanceResponse.HttpResponseMessage.Content.ReadAsStringAsync());
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                return;
            }
        }

        /// <summary>
        /// Maintenance counts as on only when both IsActive and IsPDBActive are true. As a side
        /// effect, IsMaintenanceAlertVisible is set to match. A null response returns false, so
        /// callers treat an unreachable config endpoint as no maintenance.
        /// </summary>
        public async Task<Boolean> IsMaintenanceEnabled()
        {
            IsBusy = true;
            // Fetch maintenance configuration values
            CaldazaResponseMessage getAppConfigurationResponse = await CaldazaServiceHandler.HttpClientGetAsync($"/Configuration/MaintenanceConfig", StringResources.ALERT_TITLE_MAINTENANCE_APPLICATION_CONFIG);
            if (getAppConfigurationResponse != null)
            {
                this.maintenanceConfigData = JsonConvert.DeserializeObject<MaintenanceConfig>(await getAppConfigurationResponse.HttpResponseMessage.Content.ReadAsStringAsync());

                if (this.maintenanceConfigData.IsActive == true && this.maintenanceConfigData.IsPDBActive == true)
                {
                    this.IsMaintenanceAlertVisible = true;
                }
                else
                {
                    this.IsMaintenanceAlertVisible = false;
                }
                IsBusy = false;
                return this.IsMaintenanceAlertVisible;
            }
            IsBusy = false;
            return false;
        }

        // To verify whether the application is disabled...
        public async Task IsApplicationDisabled()
        {
            // The flag is reset before the fetch, so a null response or an empty body leaves the
            // disable alert hidden.
            IsBusy = true;
            this.IsDisableApplicationAlertVisible = false;
            CaldazaResponseMessage IsAppDisableResponse = await CaldazaServiceHandler.HttpClientGetAsync($"/Configuration/MobileApplicationSetting", StringResources.ALERT_TITLE_DISABLE_APPLICATION);
            if (IsAppDisableResponse != null)
            {
                string msg = await IsAppDisableResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                if (msg != null && msg != "null")
                {
                    try
                    {
                        this.ApplicationDisabledList = JsonConvert.DeserializeObject<List<KeyValueObject>>(msg);
                        foreach (var item in ApplicationDisabledList)
                        {
                            // Keys are matched after trimming and unknown keys are skipped.
                            // IS_APPLICATION_DISABLED is parsed with Convert.ToBoolean, so text
                            // other than true/false throws into the catch below.
                            switch (item.Key.Trim())
                            {
                                case "IS_APPLICATION_DISABLED":
                                    this.IsDisableApplicationAlertVisible = Convert.ToBoolean(item.value.Trim());
                                    break;
                                case "DISABLE_MESSAGE":
                                    // Single quotes in the message are turned into double quotes
                                    // before display.
                                    this.ApplicationDisableMessage = item.value.Trim().Replace("'", "\"");
                                    break;
                                case "DISABLE_TITLE":
                                    this.ApplicationDisableTitle = item.value.Trim();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // IsBusy is cleared before rethrowing, so a parse failure does not leave
                        // the page stuck in its busy state.
                        this.IsBusy = false;
                        throw (ex);
                    }
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// The command parameter decides the outcome. "Cancel" closes the app through the
        /// platform's ICloseApplication service. Any other value keeps the disable alert shown, so
        /// the user cannot dismiss it and carry on.
        /// </summary>
        private void OnApplicationDisableCommand(object obj)
        {
            if (obj.ToString() == "Cancel")
            {
                DependencyService.Get<ICloseApplication>().closeApplication();
            }
            else
            {
                IsDisableApplicationAlertVisible = true;
            }
        }
    }

}
