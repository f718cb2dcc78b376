/*
 * Backs the account screen. The constructor builds a two-item menu, starts the employee fetch, and
 * for participant users also starts the address fetch. It then wires the commands and message
 * subscriptions that raise alerts and toggle IsBusy while the address form downloads. Fetched data
 * is exposed through properties that raise change notifications, so bound views refresh when each
 * request completes. The constructor never calls ShowReferralMenu or ShowMFALink, so the page must
 * call them to set the referral, EOB, settings and MFA visibility flags. Each of these requests
 * sets IsBusy before the call and clears it on both the response and null-response paths.
 */
using CALDAZA.UI.Mobile.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Utility;
using CALDAZA.UI.Mobile.Pages.Settings;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    public class MyAccountPageModel : BasePageModel
    {
        #region API End Point
        /// <summary>
        /// Relative path that ShowMFALink requests; the response body is read as a single JSON
        /// boolean.
        /// </summary>
        private const string API_MFA_SETTINGS_PAGE_ACCESSIBLE = "/TwoFA/Get2FASettingsPageAccessible";
        #endregion API End Point


        /// <summary>
        /// Replaced by each GetAddress response, and can become null if the body deserializes to
        /// null.
        /// </summary>
        Address _AddressDetails;
        String _FullAddress;
        string _BadAddressInfo;
        Employee _employeeDetails;
        /// <summary>
        /// Set true as the last step of the constructor, after commands and subscriptions exist;
        /// the async fetches may still be running at that point.
        /// </summary>
        bool _loaded;
        List<MyAccountMenuModel> _MyAccountMenu;
        bool _isParticipantUser = false;
        bool _isBadAddressInfoVisible = false;
        bool _isShowSettings = false;
        bool _isShowMFALink = false;
        bool _isShowEOBMenu = false;
        MyAccountMenuModel _SelectedMyAccountMenu;
        PersonalInfo _personalDetails;
        bool _isShowReferralMenu = false;
        public ICommand TapCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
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
        public Address addressDetails
        {
            get
            {
                return _AddressDetails;
            }
            set
            {
                _AddressDetails = value;
                OnPropertyChanged("addressDetails");
            }
        }

        public Employee employeeDetails
        {
            get
            {
                return _employeeDetails;
            }
            set
            {
                _employeeDetails = value;
                OnPropertyChanged("employeeDetails");
            }
        }
        public string badAddressInfo
        {
            get
            {
                return _BadAddressInfo;
            }
            set
            {
                _BadAddressInfo = value;
                OnPropertyChanged("badAddressInfo");
            }
        }
        public String fullAddress
        {
            get
            {
                return _FullAddress;
            }
            set
            {
                _FullAddress = value;
                OnPropertyChanged("fullAddress");
            }
        }

        public List<MyAccountMenuModel> MyAccountMenu
        {
            get
            {
                return _MyAccountMenu;
            }
            set
            {
                _MyAccountMenu = value;
                OnPropertyChanged("MyAccountMenu");
            }
        }
        /// <summary>
        /// Raises a notification only when the value actually changes; the constructor reads it
        /// right after assigning it to decide whether to fetch the address.
        /// </summary>
        public bool IsParticipantUser
        {
            get { return _isParticipantUser; }
            set
            {
                if (_isParticipantUser != value)
                {
                    _isParticipantUser = value;
                    OnPropertyChanged("IsParticipantUser");
                }
            }
        }
        public bool IsBadAddressInfoVisible
        {
            get { return _isBadAddressInfoVisible; }
            set
            {
                if (_isBadAddressInfoVisible != value)
                {
                    _isBadAddressInfoVisible = value;
                    OnPropertyChanged("IsBadAddressInfoVisible");
                }
            }
        }
        public bool IsShowSettings
        {
            get { return _isShowSettings; }
            set
            {
                _isShowSettings = value;
                OnPropertyChanged("IsShowSettings");
            }
        }
        public bool IsShowMFALink
        {
            get { return _isShowMFALink; }
            set
            {
                _isShowMFALink = value;
                OnPropertyChanged("IsShowMFALink");
            }
        }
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
        /// A non-null assignment navigates at once through LoadPage. Assigning null only raises the
        /// notification, so a view can clear its selection without pushing a page.
        /// </summary>
        public MyAccountMenuModel SelectedMyAccountMenu
        {
            get { return _SelectedMyAccountMenu; }
            set
            {
                _SelectedMyAccountMenu = value;
                OnPropertyChanged("SelectedMyAccountMenu");
                if (_SelectedMyAccountMenu != null)
                    LoadPage(SelectedMyAccountMenu);
            }
        }
        public PersonalInfo personalDetails
        {
            get
            {
                return _personalDetails;
            }
            set
            {
                _personalDetails = value;
                OnPropertyChanged("personalDetails");
            }
        }

        /// <summary>
        /// These two are plain auto-properties with no change notification, so assigning them later
        /// will not refresh bindings.
        /// </summary>
        public AddressInfo accountAdress { get; set; }
        public ContactInfo contactDetails { get; set; }

        public bool IsShowReferralMenu
        {
            get { return _isShowReferralMenu; }
            set
            {
                _isShowReferralMenu = value;
                OnPropertyChanged("IsShowReferralMenu");
            }
        }

        /// <summary>
        /// Address, employee and personal objects start as empty instances, so bindings have
        /// non-null targets before the fetches return.
        /// </summary>
        public MyAccountPageModel(INavigation navigation) : base()
        {
            this.Navigation = navigation;
            this.NavigationPageTitle = "Manage Your Account";
            this.addressDetails = new Address();
            this.employeeDetails = new Employee();
            personalDetails = new PersonalInfo();
            LoadMenus();
            badAddressInfo = "";

            // Passes the name of the enum member PersonTypes.Participant as a string, not its
            // numeric value, to hasPersonType.
            IsParticipantUser = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), (int)PersonTypes.Participant));


            this.MenuCommand = new Command(OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);

            // GetEmployee is async void, so the constructor continues without waiting for the
            // response to arrive.
            GetEmployee();
            if (IsParticipantUser)
            {
                GetAddressDetails();
            }
            else
            {
                // Non-participants never request the address, so fullAddress stays null and the
                // bad-address notice stays hidden.
                IsBadAddressInfoVisible = false;
            }


            TapCommand = new Xamarin.Forms.Command(OnTapped_AddressChangeFormDownload);

            // The "AlertAddressForm" sender key matches the channel string that
            // OnTapped_AddressChangeFormDownload passes to DownloadFile. These three subscriptions
            // let that channel raise an error alert and set or clear IsBusy.
            MessagingCenter.Subscribe<string>("AlertAddressForm", "AlertAddressFormError", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_WENT_WRONG });

            });
            Xamarin.Forms.MessagingCenter.Subscribe<string>("AlertAddressForm", "SetBusyTrue", (sender) =>
            {
                this.IsBusy = true;

            });
            Xamarin.Forms.MessagingCenter.Subscribe<string>("AlertAddressForm", "SetBusyFalse", (sender) =>
            {
                this.IsBusy = false;
            });

            Loaded = true;
        }
        /// <summary>
        /// Sets IsBusy before starting the download; in this class only the "SetBusyFalse"
        /// subscription clears it again. The title "Change Address" loses its spaces and quotes,
        /// giving the file name "ChangeAddress.pdf".
        /// </summary>
        void OnTapped_AddressChangeFormDownload(object sender)
        {
            this.IsBusy = true;
            FormsModel address = new FormsModel("Change Address", ApplicationConfig.WebHomeUrl + "/src/assets/files/forms/general/ChangeofAddress.pdf", true, true);
            string title = address.Title.Replace(" ", "").Replace("\"", "").Trim();
            DependencyService.Get<IDownloadManager>().DownloadFile(address.FilePath, title + ".pdf", "AlertAddressForm");
        }
        /// <summary>
        /// Kept separate from the constructor's subscriptions; until a caller invokes it, the
        /// "AlertAddressFormNoApp" message shows no alert.
        /// </summary>
        public void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<string>("AlertAddressForm", "AlertAddressFormNoApp", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_FORM_NO_APP_DOCUMENT });

            });

        }

        /// <summary>
        /// The constructor cannot await, so this async void wrapper starts GetAddress without
        /// anyone observing its task.
        /// </summary>
        private async void GetAddressDetails()
        {
            await GetAddress();
        }
        private async void GetEmployee()
        {
            await GetEmployeeDetails();
        }
        /// <summary>
        /// Menu names double as the keys of the switch in LoadPage, so renaming an entry here needs
        /// the matching case changed there too.
        /// </summary>
        private void LoadMenus()
        {
            MyAccountMenu = new List<MyAccountMenuModel>();

            MyAccountMenu.Add(new MyAccountMenuModel { MenuIcon = ImageConstants.ChangePasswordIcon, MenuName = "Change Password" });
            MyAccountMenu.Add(new MyAccountMenuModel { MenuIcon = ImageConstants.ChangeUserIDIcon, MenuName = "Change Username" });
        }

        /// <summary>
        /// A name with no matching case does nothing. Both pages are pushed without animation and
        /// with the navigation bar hidden, and PushAsync is not awaited.
        /// </summary>
        private void LoadPage(MyAccountMenuModel obj)
        {
            switch (obj.MenuName)
            {
                case "Change Password":
                    ChangePasswordPage changePasswordPage = new ChangePasswordPage();
                    NavigationPage.SetHasNavigationBar(changePasswordPage, false);
                    Navigation.PushAsync(changePasswordPage, false);
                    break;
                case "Change Username":
                    ChangeUserNamePage changeuserNamePage = new ChangeUserNamePage();
                    NavigationPage.SetHasNavigationBar(changeuserNamePage, false);
                    Navigation.PushAsync(changeuserNamePage, false);
                    break;
            }
        }

        public async Task GetAddress()
        {
            this.IsBusy = true;
            var requestUri = "";
            requestUri = $"/Account/Address";

            // A null response is treated as a failed request: only IsBusy is cleared, and the
            // address properties keep their earlier values.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(requestUri, StringResources.ALERT_TITLE_ADDRESS);
            if (response != null)
            {
                addressDetails = JsonConvert.DeserializeObject<Address>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                if (addressDetails != null)
                {
                    // The server's IsBadAddress flag directly shows or hides the notice; the same
                    // flag also gates the message text below.
                    IsBadAddressInfoVisible = addressDetails.IsBadAddress;

                    // State and zip are joined with " - " after empty parts are dropped: "ST" and
                    // "12345" give "ST - 12345", while "ST" and an empty zip give just "ST".
                    var addressConcat = new String[] { addressDetails.State, addressDetails.ZipCode };
                    var addressConcat2 = String.Join(" - ", addressConcat.Where(s => !String.IsNullOrEmpty(s)));
                    var faddressConcat = new String[] { addressDetails.AddressLine1, addressDetails.City, addressConcat2, addressDetails.Country };

                    fullAddress = String.Join("\n", faddressConcat.Where(s => !String.IsNullOrEmpty(s)));
                    // The notice text is only assigned, never cleared; it stays at the
                    // constructor's empty string unless an address is flagged as bad.
                    if (addressDetails.IsBadAddress)
                        badAddressInfo = "To change your address, please download the Change of Address form below (click on the icon).\nPlease print the form and then complete and submit it to CALDAZA at your earliest convenience.";
                }
                this.IsBusy = false;
            }
            else
            {
                this.IsBusy = false;
            }
        }

        public async Task GetEmployeeDetails()
        {
            this.IsBusy = true;
            var requestUri = "";
            requestUri = $"/Account/EmployeeInfo";
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(requestUri, "My Account- Get employee details");
            if (response != null)
            {
                // After deserialization, Email is overwritten with the session's email, so any
                // email in the response body is not shown.
                employeeDetails = JsonConvert.DeserializeObject<Employee>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                employeeDetails.Email = ObjSessionModel.Email;
                this.IsBusy = false;
            }
            else
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the configuration list once and deserializes it twice, once per setting code.
        /// For each code, only the first matching entry is used.
        /// </summary>
        public async void ShowReferralMenu()
        {
            this.IsBusy = true;
            // Reset to false before the request, so the referral menu stays hidden unless the
            // server's setting turns it on.
            IsShowReferralMenu = false;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration", "Email Notification Settings");
            if (response != null)
            {
                String result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                ConfigurationModel[] configuration = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(result)
                                                    .Where(setting => setting.Code == "SHOW_MP3_MENU").ToArray();
                if(configuration != null && configuration.Length > 0 && !System.String.IsNullOrEmpty(configuration[0].CurrentSetting))
                {
                    // CurrentSetting itself holds JSON text. It is trimmed and parsed, and its
                    // referral flag decides the menu's visibility.
                    MP3MenuSetting setting = JsonConvert.DeserializeObject<MP3MenuSetting>(configuration[0].CurrentSetting.Trim());
                    if (setting != null)
                    {
                        IsShowReferralMenu = ((MP3MenuSetting)setting).referral;
                    }
                    else
                    {
                        IsShowReferralMenu = false;
                    }
                    // IsBusy is cleared here and again at the end of the success path, so an early
                    // return is not needed for the flag to drop.
                    this.IsBusy = false;
                }
                else
                {
                    IsShowReferralMenu = false;
                }
                ConfigurationModel[] configEOBConfiguration = JsonConvert.DeserializeObject<
                                                            ObservableCollection<ConfigurationModel>>(result).Where(setting => setting.Code == "EOB_VENDOR").ToArray();
                if (configEOBConfiguration != null && configEOBConfiguration.Length > 0 && !System.String.IsNullOrEmpty(configEOBConfiguration[0].CurrentSetting))
                {
                    EOBSetting eobSetting = JsonConvert.DeserializeObject<EOBSetting>(configEOBConfiguration[0].CurrentSetting.Trim());
                    if (eobSetting != null)
                    {
                        // Parses accessTo by member name. A numeric string such as "5" parses to
                        // an undefined value and falls to the default case, which hides the menu.
                        EOBAccessTo eobAccessTo = (EOBAccessTo)Enum.Parse(typeof(EOBAccessTo), eobSetting.accessTo);
                        switch (eobAccessTo)
                        {
                            case EOBAccessTo.None:
                                IsShowEOBMenu = false;
                                break;
                            case EOBAccessTo.All:
                                IsShowEOBMenu = true;
                                break;
                            case EOBAccessTo.VIPOnly:
                                // VIPOnly shows the EOB menu only when the session's vip value is
                                // "y" in any letter case.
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
                        IsShowEOBMenu = false;

                    this.IsBusy = false;
                }
                else
                {
                    IsShowEOBMenu = false;
                }
                // The settings entry appears only for participant or dependent users, and only
                // when the referral menu or the EOB menu is visible. If both are hidden, or the
                // user is neither type, it stays hidden.
                if (IsParticipant || IsDependent)
                {
                    if (IsShowReferralMenu || IsShowEOBMenu)
                        IsShowSettings = true;
                    else
                        IsShowSettings = false;
                }
                else
                {
                    IsShowSettings = false;
                }
                this.IsBusy = false;
            }
            else
            {
                // When the configuration request fails, all three flags are hidden rather than
                // keeping earlier values.
                IsShowReferralMenu = false;
                IsShowEOBMenu = false;
                IsShowSettings = false;
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Hides the MFA link before the request, so it appears only after the server confirms
        /// access.
        /// </summary>
        public async void ShowMFALink()
        {
            this.IsBusy = true;
            IsShowMFALink = false;
            // Passes PageTitle where the other calls pass a title string for the request.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_MFA_SETTINGS_PAGE_ACCESSIBLE, this.PageTitle);
            if (response != null)
            {
                // The body must be a bare JSON true or false. True shows the link; false, like a
                // null response, leaves it hidden.
                var result = JsonConvert.DeserializeObject<bool>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                if (result)
                {
                    IsShowMFALink = true;
                    this.IsBusy = false;
                }
                else
                {
                    IsShowMFALink = false;
                    this.IsBusy = false;
                }
            }
            else
            {
                IsShowMFALink = false;
                this.IsBusy = false;
            }
        }
    }
}
