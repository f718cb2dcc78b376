/*
 * Hosts a web page where the user enters a new card, bank account or PayPal account, and turns the
 * messages that page sends back into native actions. The constructor picks a page title and builds
 * the gateway URL from the chosen payment type, the session access token, the API base URL and
 * either the device platform or the payment environment. It then sets Loaded. The hosted page
 * calls CallBackFromBrowser with a JSON string, which is decoded and dispatched by its callback
 * type: "busy" toggles IsBusy, "pagecancel" pops the page, "alert" shows a validation message, and
 * "success" posts the new method to the server. After a successful post the page is popped and a
 * MessagingCenter message carries the callback data to any subscriber.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    /// <summary>
    /// View model for the add-payment page. NavigationPageTitle, IsBusy, ObjSessionModel,
    /// OnPropertyChanged and the menu and announcement handlers are used here but not declared in
    /// this class, so they come from BasePageModel.
    /// </summary>
    public class AddPaymentMethodPageModel : BasePageModel
    {
        #region Variables
        //Alert Messages
        const string strAlertAlpha = "Enter only alphabets";
        /// <summary>
        /// Shared alert texts that ValidationAlert reuses in more than one payment-type branch, so
        /// changing one constant changes that wording for every branch that uses it.
        /// </summary>
        const string strAlertNumeric = "Enter only numbers";
        const string strAlertAlphanumeric = "Enter only alphanumeric characters";
        const string strAlertNickname = "Nickname is required";
        const string strAlertAlreadyNickname = "Nickname already present";
        const string strAlertTempUnavailable = "Payment gateway is temporarily unavailable, please try again";
        const string strAlertPostalCode = "Zip Code is required";
        const string strAlertInvalidPostalCode = "Provide a valid postal code";

        //API for payment method
        const string API_RECURRINGSUBSCRIPTIONS = "/Payment/CreatePaymentType";

        /// <summary>
        /// Navigation stack passed to the constructor. It is used to pop this page on "pagecancel"
        /// and after every save attempt that gets a non-null response.
        /// </summary>
        Xamarin.Forms.INavigation _navigation;

        /// <summary>
        /// Backing field for PaymentGatewayUrl; it stays null unless the constructor recognises the
        /// payment type.
        /// </summary>
        private string _PaymentGatewayUrl;
        /// <summary>
        /// False until the constructor has finished assigning the title and URL.
        /// </summary>
        private bool _loaded = false;

        #endregion

        #region Properties

        /// <summary>
        /// Menu Command 
        /// </summary>
        public ICommand MenuCommand { get; set; }
        /// <summary>
        /// To show next and previous announcements
        /// </summary>
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        /// <summary>
        /// To show announcements
        /// </summary>
        public ICommand ShowAnnouncementCommand { get; set; }
        /// <summary>
        /// To show announcement content
        /// </summary>
        public ICommand AnnouncementMessageContentCommand { get; set; }
        // Payment Gateway
        public string PaymentGatewayUrl
        {
            get { return _PaymentGatewayUrl; }
            // Raising the change notification lets bindings on the page pick up the URL once it is
            // assigned.
            set { _PaymentGatewayUrl = value; OnPropertyChanged(nameof(PaymentGatewayUrl)); }
        }
        public bool Loaded
        {
            get { return _loaded; }
            // The constructor is the only code here that sets this value, and it always sets it to
            // true.
            set { _loaded = value; OnPropertyChanged(nameof(Loaded)); }
        }

        #endregion

        // C'tor
        public AddPaymentMethodPageModel(INavigation navigation, string PaymentType)
        {
            // Stored first so the callbacks and the save routine can pop the page later.
            _navigation = navigation;

            // Sent as the "mname" query parameter to all three gateway pages.
            string type = "ClientToken";

            // Appended as the "device" parameter for the card and bank pages only; the PayPal URL
            // sends "env" instead.
            string platform = Device.RuntimePlatform;

            // Each command wraps a handler inherited from the base class, so menu and announcement
            // behaviour matches the other pages.
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);


            // Matches the exact, case-sensitive labels "Credit/Debit Card", "Bank Account" and
            // "PayPal". Any other value leaves the title and PaymentGatewayUrl unassigned, but
            // Loaded is still set to true below.
            switch (PaymentType)
            {
                case "Credit/Debit Card":
                    NavigationPageTitle = "New Credit/Debit Card Account";
                    // Builds the URL by plain string concatenation, for example WebHomeUrl +
                    // "mobile/AddCreditCard.html?code=" + token + "&mname=ClientToken&baseurl=" +
                    // ApiBaseUrl + "&device=iOS" on an iOS device. No part of the URL is encoded
                    // before it is joined.
                    PaymentGatewayUrl = ApplicationConfig.WebHomeUrl + "mobile/AddCreditCard.html?code=" + ObjSessionModel.access_token + "&mname=" + type+ "&baseurl=" + ApplicationConfig.ApiBaseUrl + "&device=" + platform;
                    break;
                case "Bank Account":
                    NavigationPageTitle = "New Bank Account";
                    // Same pattern as the card URL, pointing at the bank-account page.
                    PaymentGatewayUrl = ApplicationConfig.WebHomeUrl + "mobile/AddBankAccount.html?code=" + ObjSessionModel.access_token + "&mname=" + type + "&baseurl=" + ApplicationConfig.ApiBaseUrl + "&device=" + platform;
                    break;
                case "PayPal":
                    NavigationPageTitle = "New PayPal Account";
                    // The PayPal page gets the payment environment from ApplicationConfig in place
                    // of the device platform.
                    PaymentGatewayUrl = ApplicationConfig.WebHomeUrl + "mobile/AddPayPalAccount.html?code=" + ObjSessionModel.access_token + "&mname=" + type + "&baseurl=" + ApplicationConfig.ApiBaseUrl+ "&env=" + ApplicationConfig.PaymentEnvironment;
                    break;
            }

            // Set after the title and URL are assigned, so anything watching Loaded sees both
            // values already in place.
            Loaded = true;
        }

        /// <summary>
        /// Callback will be called from the html pages
        /// </summary>
        /// <param name="data">callback params from the payment gateway pages</param>
        public void CallBackFromBrowser(string data)
        {
            // Decodes the JSON text from the page into a JavaScripCallback. Its CallBackType
            // selects the branch below, and its other fields carry the message code, the payment
            // type and, on success, the account details.
            JavaScripCallback js = JsonConvert.DeserializeObject<JavaScripCallback>(data);
            string strCallBackType = js.CallBackType;

            // Matching is exact and case-sensitive. Unknown callback types fall through to default
            // and are ignored without any feedback.
            switch (strCallBackType)
            {

                case "busy":
                    ShowHideActivityIndicator(js);
                    break;
                case "pagecancel":
                    // The pop is marshalled to the main thread with BeginInvokeOnMainThread, so it
                    // runs on the UI thread even when the page's callback arrives on another
                    // thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _navigation.PopAsync();
                    });
                    break;
                case "alert":
                    ValidationAlert(js);
                    break;
                case "success":
                    // The returned Task is not awaited, so this method returns at once while the
                    // server post continues asynchronously.
                    AddPaymentMethod(js);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Show/Hide Activity Indicator at Parent Page
        /// </summary>
        /// <param name="javaScriptCallback"></param>
        private void ShowHideActivityIndicator(JavaScripCallback javaScriptCallback)
        {
            // Only "start" and "stop" change IsBusy. Any other message leaves the indicator in its
            // current state.
            string strMessage = javaScriptCallback.Message;
            switch (strMessage)
            {
                case "start":
                    IsBusy = true;
                    break;
                case "stop":
                    IsBusy = false;
                    break;
                default:
                    break;
            }
        }

        #region Validation Messages
        /// <summary>
        /// Show Server Validation Data
        /// </summary>
        /// <param name="Params"></param>
        private void ValidationAlert(JavaScripCallback Params)
        {
            // Two-level lookup: the outer switch uses the page's payment type ("creditcard",
            // "bankaccount" or "paypal"), and the inner switch maps a message code to user-facing
            // text. Each inner default shows the raw Message, so a code not listed here reaches
            // the user as sent. An unrecognised payment type shows nothing. Every alert uses an
            // empty title.
            string PayementType = Params.PaymentMethodType;
            switch (PayementType)
            {
                case "creditcard":
                    // Card codes use the "req" prefix for a missing field and the bare name for an
                    // invalid value, for example "reqcvv" shows "Security code is required" and
                    // "cvv" shows "Provide a valid security code".
                    switch (Params.Message)
                    {
                        case "all":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Invalid details" });
                            break;
                        case "reqnumber":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Card number is required" });
                            break;
                        case "reqcvv":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Security code is required" });
                            break;
                        case "reqexpirationMonth":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Expiration month is required" });
                            break;
                        case "reqexpirationYear":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Expiration year is required" });
                            break;
                        case "number":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Provide a valid card number" });
                            break;
                        case "cvv":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Provide a valid security code" });
                            break;
                        case "expirationMonth":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Provide a valid Month" });
                            break;
                        case "expirationYear":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Provide a valid year" });
                            break;
                        case "postalcode":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertPostalCode });
                            break;
                        case "cardname":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Card holder name is required" });
                            break;
                        case "nickname":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertNickname });
                            break;
                        case "streetaddress":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Street name is required" });
                            break;
                        case "city":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "City name is required" });
                            break;
                        case "state":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Select State" });
                            break;
                        case "alphanumeric":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlphanumeric });
                            break;
                        case "alpha":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlpha });
                            break;
                        case "numeric":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertNumeric });
                            break;
                        case "nicknamealready":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlreadyNickname });
                            break;
                        case "noofcharacter":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Nickname should be less than 50 characters" });
                            break;
                        case "tempunavailable":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertTempUnavailable });
                            break;
                        case "restrictedcard":
                            // Shown when the page reports a card type it rejects; this code only
                            // exists for cards.
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "DinersClubs, JCBs and Maestro card types are restricted" });
                            break;
                        case "validpostalcode":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertInvalidPostalCode });
                            break;
                        default:
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = Params.Message });
                            break;

                    }
                    break;
                case "bankaccount":
                    // Bank codes use "billing" names for the address fields and add account-number
                    // checks that the card branch does not have.
                    switch (Params.Message)
                    {
                        case "invalidcode":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Invalid user" });
                            break;
                        case "firstname":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "First name is required" });
                            break;
                        case "lastname":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Last name is required" });
                            break;
                        case "routingnumber":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Routing number is required" });
                            break;
                        case "accountnumber":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Account number is required" });
                            break;
                        case "confirmaccountnumber":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Confirm account number is required" });
                            break;
                        case "accounttype":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Select account type" });
                            break;
                        case "ownershipType":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Select ownership type" });
                            break;
                        case "IAgreee":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Please confirm authorization" });
                            break;
                        case "nickname":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertNickname });
                            break;
                        case "billingstreetaddress":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Street name is required" });
                            break;
                        case "billingextendedaddress":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "City name is required" });
                            break;
                        case "billinglocality":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Select State" });
                            break;
                        case "billingregion":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "State is required" });
                            break;
                        case "billingcountry":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Country is required" });
                            break;
                        case "billingpostalcode":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertPostalCode });
                            break;
                        case "alphanumeric":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlphanumeric });
                            break;
                        case "alpha":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlpha });
                            break;
                        case "numeric":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertNumeric });
                            break;
                        // "numbermissmatch" and "numberlengthmissmatch" are separate codes from
                        // the page, so the two mismatch cases get different texts.
                        case "numbermissmatch":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Account numbers are not matching" });
                            break;
                        case "numberlengthmissmatch":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Account numbers length are not matching" });
                            break;
                        case "nicknamealready":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlreadyNickname });
                            break;
                        case "invaliddetails":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Invalid data detected. Please check your entries and try again" });
                            break;
                        case "noofcharacter":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Nickname should be less than 50 characters" });
                            break;
                        case "tempunavailable":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertTempUnavailable });
                            break;
                        case "validroutingnumber":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Provide a valid routing number" });
                            break;
                        case "validaccountnumber":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Provide a valid account number" });
                            break;
                        case "validpostalcode":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertInvalidPostalCode });
                            break;
                        default:
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = Params.Message });
                            break;
                    }
                    break;
                case "paypal":
                    // PayPal accepts fewer codes. A missing authorisation token is reported as
                    // "token", and a cancelled PayPal flow is reported as "usercancelled".
                    switch (Params.Message)
                    {
                        case "token":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Please register the paypal account" });
                            break;
                        case "nameonAccount":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Account name is required" });
                            break;
                        case "emailaddress":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Email address is required" });
                            break;
                        case "nickname":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertNickname });
                            break;
                        case "alphanumeric":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlphanumeric });
                            break;
                        case "nicknamealready":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlreadyNickname });
                            break;
                        case "alpha":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertAlpha });
                            break;
                        case "invaliddetails":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Invalid data detected. Please check your entries and try again" });
                            break;
                        case "usercancelled":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "User cancelled" });
                            break;
                        case "noofcharacter":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "Nick name should be less than 50 characters" });
                            break;
                        case "tempunavailable":
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = strAlertTempUnavailable });
                            break;
                        default:
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = Params.Message });
                            break;
                    }
                    break;
            }
        }
        #endregion
        #region Add Payment Method
        /// <summary>
        /// Add New Payment Method
        /// </summary>
        /// <param name="Params">JavaScripCallback</param>
        private async Task AddPaymentMethod(JavaScripCallback Params)
        {
            // Turned on before the request is built. Both outer branches below turn it off again
            // once a response, or no response, comes back.
            IsBusy = true;

            // The billing address is copied field by field from the callback. Values are not
            // checked here, because validation happens in the web page.
            PaymentBillingModel billingAddress = new PaymentBillingModel
            {
                StreetAddress = Params.StreetAddress,
                Locality = Params.Locality,
                Region = Params.Region,
                CountryName = Params.CountryName,
                PostalCode = Params.PostalCode
            };

            // The page's Token becomes NonceToken and isDefault becomes MakeDefault, so the server
            // receives whatever token and default flag the page reported.
            PaymentModel caldazaModel = new PaymentModel
            {
                NickName = Params.NickName,
                NonceToken = Params.Token,
                MakeDefault = Params.isDefault,
                billingAddress = billingAddress
            };

            // Posts the serialized model as a JSON body to the payment-type endpoint. A null
            // result is treated below as a failed call.
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(caldazaModel), API_RECURRINGSUBSCRIPTIONS, StringResources.ALERT_TITLE_FORGOTPASSWORD, false);

            if (response != null)
            {
                // The body is read as a raw string because only its literal content is checked
                // below, not a parsed object.
                var responseContent = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                var json = responseContent;

                // A body of the JSON literal null counts as nothing to report. In that case no
                // alert is shown and the page is not popped; only IsBusy is cleared.
                if (json != null && json != "null")
                {
                    Device.BeginInvokeOnMainThread(() => {
                        // For PayPal, a body that is exactly an empty JSON string ("") means the
                        // account already exists. The other payment types treat any non-null body
                        // as success.
                        if (Params.PaymentMethodType == "paypal" && json == "\"\"")
                        {
                            Application.Current.MainPage.DisplayAlert("", "Account already added", "OK");
                        }
                        else
                        {
                            // Sent with sender type string and argument type object under the
                            // message "AddNew". A subscriber receives it only if it subscribes
                            // with those same types and that message name.
                            MessagingCenter.Send("TransactionPaymentMehtod", "AddNew", (object)Params); //Sending message for add payment method
                            Application.Current.MainPage.DisplayAlert("", "Account successfully added", "OK");
                        }
                        // The page is popped after either alert, so the user returns to the
                        // previous screen whether the account was added or already present.
                        _navigation.PopAsync();
                    });
                }
                // Cleared whether or not the body was the null literal.
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                // When no response comes back, this method pops the page without showing an alert
                // of its own.
                Device.BeginInvokeOnMainThread(async () => await _navigation.PopAsync());
            }
        }
        #endregion
    }
}
