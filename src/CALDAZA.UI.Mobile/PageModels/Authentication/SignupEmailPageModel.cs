/*
 * Posts the entered e-mail, together with the member's details from step 1, to /Account/Register;
 * on success it shows the sent-code notice and then opens step 3 with that e-mail. Two refusals
 * open popups instead of an alert. EmailNotMatchedFromOPUS carries the fund's address and offers a
 * choice between that address and the entered one, and EmailNotFoundFromOPUS asks for an
 * acknowledgement. The OK button of each popup calls Register again with different flags, so one
 * signup may call Register more than once. The radio choice lives in _selectedEmailAddressType;
 * RadioBtnChange sets it and the email-update popup handler reads it.
 */
using System;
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
    /// Sign Up, step 2 of 3: the e-mail address that becomes the username; the fund sends a verification code to it.
    /// When the fund's records hold another e-mail address, or none, the member chooses as on the Change Username page.
    /// </summary>
    public class SignupEmailPageModel : BasePageModel
    {
        private bool _isShowAknowledgementPopup;
        private bool _isShowEmailUpdatePopup;
        private string _opusEmailAddress;
        private string _enteredEmailAddress;
        /// <summary>
        /// A value of 1 means the fund's address is chosen and 2 the entered one; before any choice
        /// it is 0, which the update popup handler treats like 2.
        /// </summary>
        private int _selectedEmailAddressType;
        private ImageSource _enteredEmailRadioButton;
        private ImageSource _opusEmailRadioButton;

        public UserProfile ObjUserProfile { get; set; }

        public SignupRequest ObjSignupCompleteRequest { get; set; }

        public bool IsShowAknowledgementPopup { get => this._isShowAknowledgementPopup; set { this._isShowAknowledgementPopup = value; this.OnPropertyChanged("IsShowAknowledgementPopup"); } }

        public bool IsShowEmailUpdatePopup { get => this._isShowEmailUpdatePopup; set { this._isShowEmailUpdatePopup = value; this.OnPropertyChanged("IsShowEmailUpdatePopup"); } }

        public string OPUSEmailAddress { get => this._opusEmailAddress; set { this._opusEmailAddress = value; this.OnPropertyChanged("OPUSEmailAddress"); } }

        public string EnteredEmailAddress { get => this._enteredEmailAddress; set { this._enteredEmailAddress = value; this.OnPropertyChanged("EnteredEmailAddress"); } }

        public ImageSource OPUSEmailRadioButton { get => this._opusEmailRadioButton; set { this._opusEmailRadioButton = value; this.OnPropertyChanged("OPUSEmailRadioButton"); } }

        public ImageSource EnteredEmailRadioButton { get => this._enteredEmailRadioButton; set { this._enteredEmailRadioButton = value; this.OnPropertyChanged("EnteredEmailRadioButton"); } }

        public ICommand RegisterCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand RadiobtnCommand { get; set; }
        public ICommand ChangeUserNameAknowledgementCommand { get; set; }
        public ICommand ChangeUserNameEmailUpdateCommand { get; set; }

        /// <summary>
        /// The parameterless form has no INavigation and a new, empty UserProfile, so a
        /// registration started from it sends empty member details.
        /// </summary>
        public SignupEmailPageModel() : this(null, new UserProfile())
        {
        }

        public SignupEmailPageModel(INavigation navigation, UserProfile objUserProfile)
        {
            this.Navigation = navigation;
            this.PageTitle = StringResources.ALERT_TITLE_SIGNUP;
            this.ObjUserProfile = objUserProfile;
            this.ObjSignupCompleteRequest = new SignupRequest();
            this.RegisterCommand = new Command(this.OnRegister);
            this.CancelCommand = new Command(this.OnCancel);
            this.RadiobtnCommand = new Command(this.RadioBtnChange);
            this.ChangeUserNameAknowledgementCommand = new Command(this.OnChangeUserNameAknowledgementCommand);
            this.ChangeUserNameEmailUpdateCommand = new Command(this.OnChangeUserNameEmailUpdateCommand);
            this.IsBusy = false;
        }

        private void OnCancel()
        {
            Application.Current.MainPage = new Login(null);
        }

        private void OnRegister()
        {
            // One alert covers both an empty and a malformed address, and the trim lets
            // surrounding spaces pass the check.
            if (string.IsNullOrEmpty(this.ObjSignupCompleteRequest.Email) || !Validator.isValidEmail(this.ObjSignupCompleteRequest.Email.Trim()))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return;
            }
            // The first attempt asks for no change to the fund's records and names no fund
            // address.
            this.Register(this.ObjSignupCompleteRequest.Email.ToLower().Trim(), false, string.Empty);
        }

        /// <summary>
        /// Registers the e-mail as the member's username; the server sends the verification code, or says which choice it needs first.
        /// </summary>
        private async void Register(string email, bool isUpdateEmailInOPUS, string opusEmailId)
        {
            this.IsBusy = true;
            // The member details come from the step-1 profile, and AccessType is fixed to mobile.
            var request = new RegisterRequest
            {
                LastName = this.ObjUserProfile.LastName,
                DOB_DateTime = this.ObjUserProfile.DOB_DateTime,
                SSN = this.ObjUserProfile.SSN,
                Email = email,
                UpdateEmailInOPUS = isUpdateEmailInOPUS,
                OPUSEmailId = opusEmailId,
                AppVersion = this.ObjUserProfile.AppVersion,
                AccessType = "mobile"
            };
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), "/Account/Register", StringResources.ALERT_TITLE_SIGNUP, false);
            this.IsBusy = false;
            if (response == null)
            {
                return;
            }
            // The body is read once, before branching, because both the error path and the success
            // path parse it.
            string result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
            if (response.HttpResponseMessage.ReasonPhrase == "Bad Request")
            {
                var error = JsonConvert.DeserializeObject<BadRequestError>(result).Errors[0];
                // Here err_desc holds the fund's address, which the popup shows beside the entered
                // one, and the fund's option is selected in advance.
                if (error.err_key == "EmailNotMatchedFromOPUS")
                {
                    this.OPUSEmailAddress = error.err_desc;
                    this.EnteredEmailAddress = email;
                    this.RadioBtnChange("opusemail");
                    this.IsShowEmailUpdatePopup = true;
                }
                else if (error.err_key == "EmailNotFoundFromOPUS")
                {
                    // With no address on record, the acknowledgement popup's OK registers again
                    // with UpdateEmailInOPUS set to true.
                    this.IsShowAknowledgementPopup = true;
                }
                else
                {
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_SIGNUP, Message = error.err_desc });
                }
                return;
            }
            // completeRequest captures the e-mail that was actually registered, which may be the
            // fund's address rather than the typed one.
            var completeRequest = new SignupRequest { Email = email };
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The success body is a JSON string, which is deserialized and placed into the
                // sent-code message; step 3 replaces the main page only in the OK callback.
                await this.ConfirmMessage(StringResources.ALERT_TITLE_SIGNUP, string.Format(StringResources.ALERT_VERIFICATION_SENT, JsonConvert.DeserializeObject<string>(result)), StringResources.ALERT_BUTTON_OK, () =>
                {
                    Application.Current.MainPage = new SignupComplete(completeRequest);
                });
            });
        }

        private void RadioBtnChange(object obj)
        {
            // Any parameter other than "opusemail", null included, selects the entered address.
            // For example, "opusemail" sets 1, checks the fund's image and unchecks the entered
            // one.
            this._selectedEmailAddressType = Convert.ToString(obj) == "opusemail" ? 1 : 2;
            this.OPUSEmailRadioButton = this._selectedEmailAddressType == 1 ? ImageConstants.RadioButtonChecked : ImageConstants.RadioButtonUnChecked;
            this.EnteredEmailRadioButton = this._selectedEmailAddressType == 2 ? ImageConstants.RadioButtonChecked : ImageConstants.RadioButtonUnChecked;
        }

        private void OnChangeUserNameAknowledgementCommand(object obj)
        {
            this.IsShowAknowledgementPopup = false;
            // Only the "ok" parameter goes on; any other one just closes the popup.
            if (Convert.ToString(obj) == "ok")
            {
                // Reads the bound e-mail again and asks for the fund's records to be updated with
                // it; there is no fund address to send.
                this.Register(this.ObjSignupCompleteRequest.Email.ToLower().Trim(), true, string.Empty);
            }
        }

        private void OnChangeUserNameEmailUpdateCommand(object obj)
        {
            this.IsShowEmailUpdatePopup = false;
            if (Convert.ToString(obj) != "ok")
            {
                return;
            }
            if (this._selectedEmailAddressType == 1)
            {
                // Choosing the fund's address puts it into the bound request and raises the change
                // so the entry shows it, then registers that address without any record update.
                this.ObjSignupCompleteRequest.Email = this.OPUSEmailAddress;
                this.OnPropertyChanged("ObjSignupCompleteRequest");
                this.Register(this.OPUSEmailAddress, false, string.Empty);
            }
            else
            {
                // Keeping the entered address sets UpdateEmailInOPUS and passes the fund's address
                // as OPUSEmailId.
                this.Register(this.EnteredEmailAddress, true, this.OPUSEmailAddress);
            }
        }
    }
}
