using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    /// <summary>
    /// Sign Up, step 1 of 3: the member's last name, date of birth and SSN, and the agreement to the terms of use.
    /// </summary>
    public class SignupPageModel : BasePageModel
    {
        private bool _isAgreed;
        private ImageSource _checkBoxImageSource;
        private DataStorageService storageService;

        public UserProfile ObjUserProfile { get; set; }

        public DateTime MaxDOBDate { get; set; } = DateTime.Today;

        public bool IsAgreed
        {
            get => this._isAgreed;
            set
            {
                this._isAgreed = value;
                this.CheckBoxImageSource = value ? ImageConstants.CheckBoxChecked : ImageConstants.CheckBoxUnChecked;
                this.OnPropertyChanged("IsAgreed");
            }
        }

        public ImageSource CheckBoxImageSource
        {
            get => this._checkBoxImageSource;
            set
            {
                this._checkBoxImageSource = value;
                this.OnPropertyChanged("CheckBoxImageSource");
            }
        }

        public ICommand AgreeCommand { get; set; }
        public ICommand TermsCommand { get; set; }
        public ICommand PrivacyPolicyCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public SignupPageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.PageTitle = StringResources.ALERT_TITLE_SIGNUP;
            this.ObjUserProfile = new UserProfile { DOB_DateTime = DateTime.Today };
            this.storageService = new DataStorageService();
            this.AgreeCommand = new Command(this.OnAgree);
            this.TermsCommand = new Command(this.OnTerms);
            this.PrivacyPolicyCommand = new Command(this.OnPrivacy);
            this.NextCommand = new Command(this.OnNext);
            this.CancelCommand = new Command(this.OnCancel);
            this.IsAgreed = false;
            this.IsBusy = false;
        }

        /// <summary>
        /// Follows the answer to the version update dialog while the page is shown.
        /// </summary>
        public void Subscribe()
        {
            MessagingCenter.Subscribe<string>(this, "AppUpdateNow", (sender) => StoreUrl.getStoreUrl());
            MessagingCenter.Subscribe<string>(this, "AppUpdateLater", async (sender) =>
            {
                await this.storageService.Delete_Value("appUpdateLater");
                await this.storageService.Save_Value("appUpdateLater", "true");
            });
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<string>(this, "AppUpdateNow");
            MessagingCenter.Unsubscribe<string>(this, "AppUpdateLater");
        }

        private void OnAgree()
        {
            this.IsAgreed = !this.IsAgreed;
        }

        private void OnTerms()
        {
            Device.OpenUri(new Uri(ApplicationConfig.TermsConditionsUrl));
        }

        private void OnPrivacy()
        {
            Device.OpenUri(new Uri(ApplicationConfig.PrivacyUrl));
        }

        private void OnCancel()
        {
            Application.Current.MainPage = new Login(null);
        }

        private async void OnNext()
        {
            if (!this.IsAgreed || !this.IsInputValid())
            {
                return;
            }
            this.IsBusy = true;
            var profile = new UserProfile
            {
                LastName = this.ObjUserProfile.LastName.Trim(),
                DOB_DateTime = this.ObjUserProfile.DOB_DateTime,
                DisplaySSN = this.ObjUserProfile.SSN,
                SSN = this.ObjUserProfile.SSN.Replace("-", ""),
                AppVersion = DependencyService.Get<IAppHelper>().GetAppVersionName(),
                AccessType = "mobile"
            };
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(profile), "/Account/ValidateUserForSignup", StringResources.ALERT_TITLE_SIGNUP, false);
            this.IsBusy = false;
            if (response == null)
            {
                return;
            }
            if (response.HttpResponseMessage.ReasonPhrase == "Bad Request")
            {
                var error = JsonConvert.DeserializeObject<BadRequestError>(await response.HttpResponseMessage.Content.ReadAsStringAsync()).Errors[0];
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_SIGNUP, Message = error.err_desc });
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new SignupEmail(profile);
            });
        }

        private bool IsInputValid()
        {
            if (string.IsNullOrWhiteSpace(this.ObjUserProfile.LastName) || string.IsNullOrEmpty(this.ObjUserProfile.SSN))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_REQUIRED_FIELDS_REGISTER));
                return false;
            }
            if (!Validator.isValidSSN(this.ObjUserProfile.SSN))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_INVALID_SSN));
                return false;
            }
            return true;
        }
    }
}
