/*
 * Drives a screen where the signed-in user submits a new email address to become their username.
 * OnVerify validates the typed address and posts it to a verification endpoint. It then branches
 * on the first error key in a Bad Request reply: a mismatch opens a popup offering the address the
 * server returned or the typed one, a not-found opens an acknowledgement popup, and any other key
 * raises an alert. Every confirmed path ends in GenerateVerificationLink, which loads the logout
 * message text, posts the request and, on success, shows a dialog whose OK broadcasts "Logout".
 * RadioBtnChange and the popup handlers keep the radio images, IsOPUSEmailSelected and
 * SelectedEmailAddressType in step.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Utility;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using Newtonsoft.Json;
using Xamarin.Forms;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    /// <summary>
    /// Page model bound by the change-username view; popups are shown and hidden by toggling the
    /// IsShow properties rather than by navigation.
    /// </summary>
    public class ChangeUserNamePageModel : BasePageModel
    {
        private bool _loaded;
        private bool _IsShowAknowledgementPopup;
        private bool _IsShowLogoutNotificationPopup;
        private bool _IsShowEmailUpdatePopup;
        private bool _IsOPUSEmailSelected;
        private string _OPUSEmailAddress;
        private string _EnteredEmailAddress;
        /// <summary>
        /// Choice in the email update popup: 0 means nothing chosen, 1 the server-returned address
        /// (set by "opusemail"), 2 the typed address (set by "enteredemail").
        /// </summary>
        private int _SelectedEmailAddressType;
        private ImageSource _EnteredEmailRadioButton;
        private ImageSource _OPUSEmailRadioButton;
        private string _LogoutNotificationMessage;


        /// <summary>
        /// Request object the view binds the typed Email into. UserId is captured from the session
        /// in the constructor. The update popup may overwrite Email with OPUSEmailAddress before
        /// GenerateVerificationLink reads it.
        /// </summary>
        public CreateUsernameRequest ObjCreateUsernameRequest { get; set; }

        public bool Loaded
        {
            get
            {
                return _loaded;
            }

            set
            {
                _loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }
        public bool IsShowAknowledgementPopup
        {
            get { return _IsShowAknowledgementPopup; }
            set
            {
                _IsShowAknowledgementPopup = value;
                OnPropertyChanged("IsShowAknowledgementPopup");
            }
        }
        public bool IsShowLogoutNotificationPopup
        {
            get { return _IsShowLogoutNotificationPopup; }
            set
            {
                _IsShowLogoutNotificationPopup = value;
                OnPropertyChanged("IsShowLogoutNotificationPopup");
            }
        }
        public bool IsShowEmailUpdatePopup
        {
            get { return _IsShowEmailUpdatePopup; }
            set
            {
                _IsShowEmailUpdatePopup = value;
                OnPropertyChanged("IsShowEmailUpdatePopup");
            }
        }
        public bool IsOPUSEmailSelected
        {
            get { return _IsOPUSEmailSelected; }
            set
            {
                _IsOPUSEmailSelected = value;
                OnPropertyChanged("IsOPUSEmailSelected");
            }
        }
        public string OPUSEmailAddress
        {
            get { return _OPUSEmailAddress; }
            set
            {
                _OPUSEmailAddress = value;
                OnPropertyChanged("OPUSEmailAddress");
            }
        }
        public string EnteredEmailAddress
        {
            get { return _EnteredEmailAddress; }
            set
            {
                _EnteredEmailAddress = value;
                OnPropertyChanged("EnteredEmailAddress");
            }
        }
        public int SelectedEmailAddressType
        {
            get { return _SelectedEmailAddressType; }
            set
            {
                _SelectedEmailAddressType = value;
                OnPropertyChanged("SelectedEmailAddressType");
            }
        }


        public ImageSource EnteredEmailRadioButton
        {
            get
            {
                return _EnteredEmailRadioButton;
            }

            set
            {
                // Assigning the value already held returns early, so no change notification is
                // raised and the bound image is not refreshed again.
                if (_EnteredEmailRadioButton == value)
                    return;
                _EnteredEmailRadioButton = value;
                OnPropertyChanged(nameof(EnteredEmailRadioButton));
            }
        }

        public ImageSource OPUSEmailRadioButton
        {
            get
            {
                return _OPUSEmailRadioButton;
            }

            set
            {
                if (_OPUSEmailRadioButton == value)
                    return;
                _OPUSEmailRadioButton = value;
                OnPropertyChanged(nameof(OPUSEmailRadioButton));
            }
        }

        public string LogoutNotificationMessage
        {
            get
            {
                return _LogoutNotificationMessage;
            }

            set
            {
                _LogoutNotificationMessage = value;
                OnPropertyChanged("LogoutNotificationMessage");
            }
        }



        public ICommand VerifyCommand { get; set; }
        public ICommand RadiobtnCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        public ICommand ChangeUserNameEmailUpdateCommand { get; set; }
        public ICommand ChangeUserNameAknowledgementCommand { get; set; }

        public ICommand ConfirmLogoutCommand { get; set; }

        /// <summary>
        /// The session UserID is read once here, so a request built later carries the user that was
        /// signed in when this page model was created. Loaded is set last, after every command and
        /// popup flag is initialised.
        /// </summary>
        public ChangeUserNamePageModel()
        {
            ObjCreateUsernameRequest = new CreateUsernameRequest();
            ObjCreateUsernameRequest.UserId = ObjSessionModel.UserID;
            MenuCommand = new Command(OnMenuTap);
            IsBusy = false;
            VerifyCommand = new Command(OnVerify);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            ChangeUserNameAknowledgementCommand = new Command(OnChangeUserNameAknowledgementCommand);
            ChangeUserNameEmailUpdateCommand = new Command(OnChangeUserNameEmailUpdateCommand);
            ConfirmLogoutCommand = new Command(OnConfirmLogout);
            RadiobtnCommand = new Command(RadioBtnChange);
            NavigationPageTitle = "Change username";
            IsShowAknowledgementPopup = false;
            IsShowEmailUpdatePopup = false;
            IsOPUSEmailSelected = false;
            SelectedEmailAddressType = 0;
            this.Loaded = true;
        }


        /// <summary>
        /// Fetches the text shown in the post-request dialog. A non-null response body is parsed as
        /// a JSON string literal, so a body of "\"text\"" yields text. A null response falls back
        /// to StringResources.LOGOUT_NOTIFICATION_TEXT.
        /// </summary>
        public async Task<string> getLogoutResourceText()
        {
            string _logoutResourceText = string.Empty;
            CaldazaResponseMessage apiResponse = null;
            apiResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration/Resource/MSG_CHANGE_USERNAME_LOGOUT_CONFIRMATION", StringResources.ALERT_TITLE_FAQ);
            if (apiResponse != null)
            {
                string responseContent = await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                _logoutResourceText = JsonConvert.DeserializeObject<string>(responseContent);

            }
            else
            {
                _logoutResourceText = StringResources.LOGOUT_NOTIFICATION_TEXT;
            }
            return _logoutResourceText;
        }

        /// <summary>
        /// First step of the flow. The address is lower-cased and trimmed, and UpdateEmailInOPUS is
        /// false with an empty OPUSEmailId, because this call only checks the address. IsBusy is
        /// cleared on every branch once a reply or a null arrives.
        /// </summary>
        private async void OnVerify()
        {
            if (isInputValid())
            {

                this.IsBusy = true;
                var verifyEmailRequest = new CreateUsernameRequest()
                {
                    UserId = ObjSessionModel.UserID,
                    Email = ObjCreateUsernameRequest.Email.ToLower().Trim(),
                    UpdateEmailInOPUS = false,
                    OPUSEmailId = ""
                };
                var apiResponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(verifyEmailRequest), "/Account/EmailVerifyFromOPUSForChangeUserName", StringResources.ALERT_TITLE_CHANGE_USERNAME, false);
                if (apiResponse != null)
                {
                    // A rejection is recognised by the reason phrase text, and only the first
                    // entry in Errors decides which popup or alert follows.
                    if (apiResponse.HttpResponseMessage.ReasonPhrase == "Bad Request")
                    {
                        var JsonResponse = JsonConvert.DeserializeObject<BadRequestError>(await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync());
                        var ModelError = JsonResponse.Errors[0];
                        this.IsBusy = false;
                        if (ModelError.err_key == "EmailNotMatchedFromOPUS")
                        {
                            // For this key err_desc carries the address the server holds. It is
                            // shown alongside the typed one, with the server option preselected as
                            // type 1, so confirming without touching the radios uses the returned
                            // address.
                            OPUSEmailAddress = ModelError.err_desc;
                            EnteredEmailAddress = ObjCreateUsernameRequest.Email.ToLower().Trim();
                            IsShowEmailUpdatePopup = true;
                            OPUSEmailRadioButton = ImageConstants.RadioButtonChecked;
                            EnteredEmailRadioButton = ImageConstants.RadioButtonUnChecked;
                            IsOPUSEmailSelected = true;
                            SelectedEmailAddressType = 1;

                        }
                        else if (ModelError.err_key == "EmailNotFoundFromOPUS")
                        {
                            // The acknowledgement popup's confirm path,
                            // OnChangeUserNameAknowledgementCommand, calls
                            // GenerateVerificationLink with the update flag true and an empty id.
                            IsShowAknowledgementPopup = true;
                        }
                        else if (ModelError.err_key == "UserAlreadyExists")
                        {
                            // This key and any unrecognised key produce the same alert, titled
                            // with the raw error key and worded with its description.
                            AlertHandler.Instance.SendMessage(new AlertModel
                            {
                                Title = ModelError.err_key,
                                Message = ModelError.err_desc
                            });
                        }
                        else
                        {

                            AlertHandler.Instance.SendMessage(new AlertModel
                            {
                                Title = ModelError.err_key,
                                Message = ModelError.err_desc
                            });
                        }

                    }
                    else
                    {
                        var responseString = await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                        // Spaces and double quotes are stripped, so a JSON string body such as
                        // "\"verifcation-success\"" matches the bare token. Any other success body
                        // leaves the page idle with no message.
                        var verifyEmailResult = responseString.Replace(" ", "").Replace("\"", "").Trim();
                        this.IsBusy = false;
                        if (verifyEmailResult == "verifcation-success")
                        {
                            GenerateVerificationLink(false, String.Empty);
                        }
                    }
                }
                else
                {
                    this.IsBusy = false;
                }
            }

        }

        /// <summary>
        /// Final step of every path. The logout text is awaited before the post so the dialog can
        /// show it straight away. Only a non-null response with a success status opens the dialog.
        /// Its OK callback clears the two App notification flags and sends "Logout" through
        /// MessagingCenter, the same steps OnConfirmLogout takes.
        /// </summary>
        private async void GenerateVerificationLink(bool isUpdateEmailInOPUS, string OPUSEmailId)
        {

            this.IsBusy = true;
            LogoutNotificationMessage = await getLogoutResourceText();
            // Email comes from ObjCreateUsernameRequest, which OnChangeUserNameEmailUpdateCommand
            // replaces with the server address when type 1 is chosen. The address is lower-cased
            // and trimmed again here.
            var createRequest = new CreateUsernameRequest()
            {
                UserId = ObjCreateUsernameRequest.UserId,
                Email = ObjCreateUsernameRequest.Email.ToLower().Trim(),
                UpdateEmailInOPUS = isUpdateEmailInOPUS,
                OPUSEmailId = OPUSEmailId
            };
            var apiResponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(createRequest), "/Account/AddVerificationEmail", StringResources.ALERT_TITLE_CHANGE_USERNAME, false);
            if (apiResponse != null && apiResponse.HttpResponseMessage.IsSuccessStatusCode)
            {
                IsBusy = false;
                // The dialog is raised on the main thread because the callback continues after
                // awaited network calls.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ConfirmMessage(StringResources.ALERT_TITLE_CHANGE_USERNAME, LogoutNotificationMessage, StringResources.ALERT_BUTTON_OK, () =>
                    {
                        App.notificationTimer = false;
                        App.mailNotificationJobStarted = false;
                        MessagingCenter.Send("Logout", "Logout");
                    });
                });

            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Handles the popup's radio taps. The parameter must be non-null because ToString is
        /// called on it, and values other than the two cases change nothing.
        /// </summary>
        private void RadioBtnChange(object obj)
        {
            string radiobtnvalue = obj.ToString();
            switch (radiobtnvalue)
            {
                case "opusemail":
                    OPUSEmailRadioButton = ImageConstants.RadioButtonChecked;
                    EnteredEmailRadioButton = ImageConstants.RadioButtonUnChecked;
                    IsOPUSEmailSelected = true;
                    this.SelectedEmailAddressType = 1;
                    break;
                case "enteredemail":
                    EnteredEmailRadioButton = ImageConstants.RadioButtonChecked;
                    OPUSEmailRadioButton = ImageConstants.RadioButtonUnChecked;
                    IsOPUSEmailSelected = false;
                    this.SelectedEmailAddressType = 2;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An empty or null email and a badly formed one both give the same invalid-email alert.
        /// The format check runs on the trimmed address.
        /// </summary>
        private bool isInputValid()
        {
            if (string.IsNullOrEmpty(ObjCreateUsernameRequest.Email))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;

            }
            if (!Validator.isValidEmail(ObjCreateUsernameRequest.Email.Trim()))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;

            }
            return true;
        }
        /// <summary>
        /// The parameter "cancel" only closes the popup. Any other value confirms and requests a
        /// link with the update flag true and an empty id, keeping the typed address.
        /// </summary>
        private void OnChangeUserNameAknowledgementCommand(object obj)
        {
            if (obj.ToString() == "cancel")
            {
                IsShowAknowledgementPopup = false;
            }
            else
            {
                GenerateVerificationLink(true, String.Empty);
                IsShowAknowledgementPopup = false;
            }
        }

        /// <summary>
        /// Logs out directly from the logout notification popup, clearing the same App flags as the
        /// dialog callback in GenerateVerificationLink.
        /// </summary>
        private void OnConfirmLogout(object obj)
        {
            IsShowLogoutNotificationPopup = false;
            App.notificationTimer = false;
            App.mailNotificationJobStarted = false;
            MessagingCenter.Send("Logout", "Logout");

        }

        /// <summary>
        /// Handles both buttons of the email update popup. Cancel clears both addresses but leaves
        /// the radios preselected on the server address (type 1). Confirm with type 0 shows an
        /// option alert and keeps the popup open.
        /// </summary>
        private void OnChangeUserNameEmailUpdateCommand(object obj)
        {
            if (obj.ToString() == "cancel")
            {
                OPUSEmailAddress = String.Empty;
                EnteredEmailAddress = String.Empty;
                IsShowEmailUpdatePopup = false;
                OPUSEmailRadioButton = ImageConstants.RadioButtonChecked;
                EnteredEmailRadioButton = ImageConstants.RadioButtonUnChecked;
                IsOPUSEmailSelected = true;
                this.SelectedEmailAddressType = 1;
            }
            else
            {
                if (SelectedEmailAddressType == 0)
                {
                    AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMAIL_OPTION));
                }
                else
                {
                    if (SelectedEmailAddressType == 1)
                    {
                        // Choosing the server address makes it the username itself, so it replaces
                        // the typed Email before the request is built.
                        ObjCreateUsernameRequest.Email = OPUSEmailAddress;

                    }
                    // Example: type 1 calls GenerateVerificationLink(false, "") with Email already
                    // replaced, and type 2 calls GenerateVerificationLink(true, OPUSEmailAddress)
                    // with the typed Email kept.
                    string _OPUSEmailId = SelectedEmailAddressType == 2 ? OPUSEmailAddress : String.Empty;
                    // GenerateVerificationLink is async void and not awaited, so the popup state
                    // below resets while the request is still running.
                    GenerateVerificationLink(SelectedEmailAddressType == 2, _OPUSEmailId);
                    IsShowEmailUpdatePopup = false;
                    OPUSEmailRadioButton = ImageConstants.RadioButtonChecked;
                    EnteredEmailRadioButton = ImageConstants.RadioButtonUnChecked;
                    IsOPUSEmailSelected = false;
                    this.SelectedEmailAddressType = 0;
                    OPUSEmailAddress = String.Empty;
                }
            }
        }


    }
}
