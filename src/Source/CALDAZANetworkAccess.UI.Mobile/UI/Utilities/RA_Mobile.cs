namespace CALDAZA.UI.Mobile {
    using System.Reflection;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CALDAZA.UI.Mobile.StringResources", typeof(StringResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ALERT_ADMIN_LOGIN {
            get {
                return ResourceManager.GetString("ALERT_ADMIN_LOGIN", resourceCulture);
            }
        }
        
        internal static string ALERT_ANSWER_SHOULDBE_UNIQUE {
            get {
                return ResourceManager.GetString("ALERT_ANSWER_SHOULDBE_UNIQUE", resourceCulture);
            }
        }
        
        internal static string ALERT_APP_MAINTENANCE {
            get {
                return ResourceManager.GetString("ALERT_APP_MAINTENANCE", resourceCulture);
            }
        }
        
        internal static string ALERT_BUTTON_OK {
            get {
                return ResourceManager.GetString("ALERT_BUTTON_OK", resourceCulture);
            }
        }
        
        internal static string ALERT_CHANGE_DATE {
            get {
                return ResourceManager.GetString("ALERT_CHANGE_DATE", resourceCulture);
            }
        }

        internal static string ALERT_CHANGE_PASSWORD_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_CHANGE_PASSWORD_SUCCESSFUL", resourceCulture);
            }
        }
        
        internal static string ALERT_CHANGE_USERNAME_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_CHANGE_USERNAME_SUCCESSFUL", resourceCulture);
            }
        }
        
        internal static string ALERT_CLAIMS_EMAIL_SENT {
            get {
                return ResourceManager.GetString("ALERT_CLAIMS_EMAIL_SENT", resourceCulture);
            }
        }

        internal static string ALERT_CREDIT_CARD_EXPIRED_REASON {
            get {
                return ResourceManager.GetString("ALERT_CREDIT_CARD_EXPIRED_REASON", resourceCulture);
            }
        }
        
        internal static string ALERT_CREDIT_CARD_EXPIRES_SOON_REASON {
            get {
                return ResourceManager.GetString("ALERT_CREDIT_CARD_EXPIRES_SOON_REASON", resourceCulture);
            }
        }

        internal static string ALERT_EMPTY_ANSWER {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_ANSWER", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_ANSWER1 {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_ANSWER1", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_ANSWER2 {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_ANSWER2", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_ANSWER3 {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_ANSWER3", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_CONFIRMPASSWORD {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_CONFIRMPASSWORD", resourceCulture);
            }
        }

        internal static string ALERT_EMPTY_EMAIL {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_EMAIL", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_FIELDS_REGISTER_FORGOT {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_FIELDS_REGISTER_FORGOT", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_LASTNAME {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_LASTNAME", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_NEW_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_NEW_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_OLD_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_OLD_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_PASSCODE {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_PASSCODE", resourceCulture);
            }
        }

        internal static string ALERT_EMPTY_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_PASSWORD_REGISTER_FORGOT {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_PASSWORD_REGISTER_FORGOT", resourceCulture);
            }
        }

        internal static string ALERT_EMPTY_REQUIRED_FIELDS_REGISTER {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_REQUIRED_FIELDS_REGISTER", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_SECURITYQUESTION {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_SECURITYQUESTION", resourceCulture);
            }
        }

        internal static string ALERT_EMPTY_SECURITYQUESTION1 {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_SECURITYQUESTION1", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_SECURITYQUESTION2 {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_SECURITYQUESTION2", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_SECURITYQUESTION3 {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_SECURITYQUESTION3", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_SSN {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_SSN", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_TEMP_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_TEMP_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_USERNAME {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_USERNAME", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_USERNAME_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_USERNAME_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_EMPTY_VERIFICATIONCODE {
            get {
                return ResourceManager.GetString("ALERT_EMPTY_VERIFICATIONCODE", resourceCulture);
            }
        }
        
        internal static string ALERT_FEEDBACK_COMMENT {
            get {
                return ResourceManager.GetString("ALERT_FEEDBACK_COMMENT", resourceCulture);
            }
        }
        
        internal static string ALERT_FEEDBACK_RATING {
            get {
                return ResourceManager.GetString("ALERT_FEEDBACK_RATING", resourceCulture);
            }
        }
        
        internal static string ALERT_FEEDBACK_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_FEEDBACK_SUCCESSFUL", resourceCulture);
            }
        }
        
        internal static string ALERT_FEEDBACK_TOPIC {
            get {
                return ResourceManager.GetString("ALERT_FEEDBACK_TOPIC", resourceCulture);
            }
        }
        
        internal static string ALERT_FORGOT_USERNAME {
            get {
                return ResourceManager.GetString("ALERT_FORGOT_USERNAME", resourceCulture);
            }
        }
        
        internal static string ALERT_FORM_NO_APP_DOCUMENT {
            get {
                return ResourceManager.GetString("ALERT_FORM_NO_APP_DOCUMENT", resourceCulture);
            }
        }
        
        internal static string ALERT_FORM_UNABLE_OPEN_DOCUMENT {
            get {
                return ResourceManager.GetString("ALERT_FORM_UNABLE_OPEN_DOCUMENT", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_CREDENTIAL {
            get {
                return ResourceManager.GetString("ALERT_INVALID_CREDENTIAL", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_EMAIL {
            get {
                return ResourceManager.GetString("ALERT_INVALID_EMAIL", resourceCulture);
            }
        }
        
        internal static string ALERT_EMAIL_OPTION {
            get {
                return ResourceManager.GetString("ALERT_EMAIL_OPTION", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_NEW_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_INVALID_NEW_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_PASSCODE {
            get {
                return ResourceManager.GetString("ALERT_INVALID_PASSCODE", resourceCulture);
            }
        }

        internal static string ALERT_INVALID_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_INVALID_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_SSN {
            get {
                return ResourceManager.GetString("ALERT_INVALID_SSN", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_USERNAME {
            get {
                return ResourceManager.GetString("ALERT_INVALID_USERNAME", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_USERNAME_PASSWORD {
            get {
                return ResourceManager.GetString("ALERT_INVALID_USERNAME_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_INVALID_VERIFICATIONCODE {
            get {
                return ResourceManager.GetString("ALERT_INVALID_VERIFICATIONCODE", resourceCulture);
            }
        }
        
        internal static string ALERT_LAST_THREE_PASSWORDS_SECURITY_ANSWER_VERIFICATION_CODE {
            get {
                return ResourceManager.GetString("ALERT_LAST_THREE_PASSWORDS_SECURITY_ANSWER_VERIFICATION_CODE", resourceCulture);
            }
        }
        
        internal static string ALERT_LOGOUT_MESSAGE {
            get {
                return ResourceManager.GetString("ALERT_LOGOUT_MESSAGE", resourceCulture);
            }
        }

        internal static string ALERT_LOGOUT_TITLE {
            get {
                return ResourceManager.GetString("ALERT_LOGOUT_TITLE", resourceCulture);
            }
        }

        internal static string ALERT_MESSAGE_SESSION {
            get {
                return ResourceManager.GetString("ALERT_MESSAGE_SESSION", resourceCulture);
            }
        }
        
        internal static string ALERT_MFA_METHOD_VERIFIED {
            get {
                return ResourceManager.GetString("ALERT_MFA_METHOD_VERIFIED", resourceCulture);
            }
        }

        internal static string ALERT_NO_INTERNET {
            get {
                return ResourceManager.GetString("ALERT_NO_INTERNET", resourceCulture);
            }
        }

        internal static string ALERT_PASSWORD_CHANGE_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_PASSWORD_CHANGE_SUCCESSFUL", resourceCulture);
            }
        }
        
        internal static string ALERT_PASSWORD_RESET_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_PASSWORD_RESET_SUCCESSFUL", resourceCulture);
            }
        }
        
        internal static string ALERT_PASSWORDS_NOTMATCHING {
            get {
                return ResourceManager.GetString("ALERT_PASSWORDS_NOTMATCHING", resourceCulture);
            }
        }
        
        internal static string ALERT_SECURITYQUESTION_CHANGE_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_SECURITYQUESTION_CHANGE_SUCCESSFUL", resourceCulture);
            }
        }

        internal static string ALERT_SELECT_CATEGORY {
            get {
                return ResourceManager.GetString("ALERT_SELECT_CATEGORY", resourceCulture);
            }
        }
        
        internal static string ALERT_SELECT_VERIFICATION_METHOD {
            get {
                return ResourceManager.GetString("ALERT_SELECT_VERIFICATION_METHOD", resourceCulture);
            }
        }

        internal static string ALERT_SERVICE_UNAVAILABLE {
            get {
                return ResourceManager.GetString("ALERT_SERVICE_UNAVAILABLE", resourceCulture);
            }
        }
        
        internal static string ALERT_SIGN_UP_SUCCESSFUL {
            get {
                return ResourceManager.GetString("ALERT_SIGN_UP_SUCCESSFUL", resourceCulture);
            }
        }
        
        internal static string ALERT_SIGNEDOUT_MESSAGE {
            get {
                return ResourceManager.GetString("ALERT_SIGNEDOUT_MESSAGE", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_ADDRESS {
            get {
                return ResourceManager.GetString("ALERT_TITLE_ADDRESS", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_CHANGE_USERNAME {
            get {
                return ResourceManager.GetString("ALERT_TITLE_CHANGE_USERNAME", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_CHANGEPASSWORD {
            get {
                return ResourceManager.GetString("ALERT_TITLE_CHANGEPASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_CHANGESECURITYQUESTION {
            get {
                return ResourceManager.GetString("ALERT_TITLE_CHANGESECURITYQUESTION", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_DISABLE_APPLICATION {
            get {
                return ResourceManager.GetString("ALERT_TITLE_DISABLE_APPLICATION", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_FAQ {
            get {
                return ResourceManager.GetString("ALERT_TITLE_FAQ", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_FEEDBACK {
            get {
                return ResourceManager.GetString("ALERT_TITLE_FEEDBACK", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_FORGOTPASSWORD {
            get {
                return ResourceManager.GetString("ALERT_TITLE_FORGOTPASSWORD", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_FORGOTUSERNAME {
            get {
                return ResourceManager.GetString("ALERT_TITLE_FORGOTUSERNAME", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_FORMDOCUMENT {
            get {
                return ResourceManager.GetString("ALERT_TITLE_FORMDOCUMENT", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_FULLNAME {
            get {
                return ResourceManager.GetString("ALERT_TITLE_FULLNAME", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_LOGIN {
            get {
                return ResourceManager.GetString("ALERT_TITLE_LOGIN", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_MAINTENANCE_APPLICATION_CONFIG {
            get {
                return ResourceManager.GetString("ALERT_TITLE_MAINTENANCE_APPLICATION_CONFIG", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_MAINTENANCE_ON_LOGIN {
            get {
                return ResourceManager.GetString("ALERT_TITLE_MAINTENANCE_ON_LOGIN", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_NEEDHELP {
            get {
                return ResourceManager.GetString("ALERT_TITLE_NEEDHELP", resourceCulture);
            }
        }

        internal static string ALERT_TITLE_PAYPREMIUM {
            get {
                return ResourceManager.GetString("ALERT_TITLE_PAYPREMIUM", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_REASON {
            get {
                return ResourceManager.GetString("ALERT_TITLE_REASON", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_SESSION {
            get {
                return ResourceManager.GetString("ALERT_TITLE_SESSION", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_SESSION_ABORTED {
            get {
                return ResourceManager.GetString("ALERT_TITLE_SESSION_ABORTED", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_SIGNUP {
            get {
                return ResourceManager.GetString("ALERT_TITLE_SIGNUP", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_VERIFY {
            get {
                return ResourceManager.GetString("ALERT_TITLE_VERIFY", resourceCulture);
            }
        }

        internal static string ALERT_UNAUTHORIZED {
            get {
                return ResourceManager.GetString("ALERT_UNAUTHORIZED", resourceCulture);
            }
        }
        
        internal static string ALERT_USER_EXISTS {
            get {
                return ResourceManager.GetString("ALERT_USER_EXISTS", resourceCulture);
            }
        }
        
        internal static string ALERT_VALID_ANSWER {
            get {
                return ResourceManager.GetString("ALERT_VALID_ANSWER", resourceCulture);
            }
        }

        internal static string ALERT_VALID_DETAILS {
            get {
                return ResourceManager.GetString("ALERT_VALID_DETAILS", resourceCulture);
            }
        }
        
        internal static string ALERT_VALID_QUESTION {
            get {
                return ResourceManager.GetString("ALERT_VALID_QUESTION", resourceCulture);
            }
        }
        
        internal static string ALERT_VERIFICATION_CODE_RESENT {
            get {
                return ResourceManager.GetString("ALERT_VERIFICATION_CODE_RESENT", resourceCulture);
            }
        }

        internal static string ALERT_VERIFICATION_SENT {
            get {
                return ResourceManager.GetString("ALERT_VERIFICATION_SENT", resourceCulture);
            }
        }

        internal static string ALERT_WENT_WRONG {
            get {
                return ResourceManager.GetString("ALERT_WENT_WRONG", resourceCulture);
            }
        }
        
		internal static string EOB_REQUEST_TITLE_MESSAGE {
            get {
                return ResourceManager.GetString("EOB_REQUEST_TITLE_MESSAGE", resourceCulture);
            }
        }
		
        internal static string EOB_REQUEST_DESC_MESSAGE {
            get {
                return ResourceManager.GetString("EOB_REQUEST_DESC_MESSAGE", resourceCulture);
            }
        }
         
        internal static string BTN_CANCEL_TEXT {
            get {
                return ResourceManager.GetString("BTN_CANCEL_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_CANCELPAYMENT_TEXT {
            get {
                return ResourceManager.GetString("BTN_CANCELPAYMENT_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_DELETEACCOUNT_TEXT {
            get {
                return ResourceManager.GetString("BTN_DELETEACCOUNT_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_EDIT_TEXT {
            get {
                return ResourceManager.GetString("BTN_EDIT_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_GOBACK_TEXT {
            get {
                return ResourceManager.GetString("BTN_GOBACK_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_LOGOUT_TEXT {
            get {
                return ResourceManager.GetString("BTN_LOGOUT_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_NOCHANGES_TEXT {
            get {
                return ResourceManager.GetString("BTN_NOCHANGES_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_PRINT_TEXT {
            get {
                return ResourceManager.GetString("BTN_PRINT_TEXT", resourceCulture);
            }
        }
        
        internal static string BTN_UPDATE_TEXT {
            get {
                return ResourceManager.GetString("BTN_UPDATE_TEXT", resourceCulture);
            }
        }

        internal static string CANCEL {
            get {
                return ResourceManager.GetString("CANCEL", resourceCulture);
            }
        }
        
        internal static string DESC_FORGOTPASSWORD_EMAILADDRESS {
            get {
                return ResourceManager.GetString("DESC_FORGOTPASSWORD_EMAILADDRESS", resourceCulture);
            }
        }

        internal static string DESC_FORGOTPASSWORD_SEND_VERIFICATION_EMAIL {
            get {
                return ResourceManager.GetString("DESC_FORGOTPASSWORD_SEND_VERIFICATION_EMAIL", resourceCulture);
            }
        }
        
        internal static string DIAL_CONTACTUS_PSC {
            get {
                return ResourceManager.GetString("DIAL_CONTACTUS_PSC", resourceCulture);
            }
        }
        
        internal static string DIAL_VISITUS_NY {
            get {
                return ResourceManager.GetString("DIAL_VISITUS_NY", resourceCulture);
            }
        }
        
        internal static string DISCLAIMER_MESSAGE {
            get {
                return ResourceManager.GetString("DISCLAIMER_MESSAGE", resourceCulture);
            }
        }
        
        internal static string DOWNLOAD_TEXT {
            get {
                return ResourceManager.GetString("DOWNLOAD_TEXT", resourceCulture);
            }
        }

        internal static string ELIGIBILITY_CURRENT_PERIOD {
            get {
                return ResourceManager.GetString("ELIGIBILITY_CURRENT_PERIOD", resourceCulture);
            }
        }

        internal static string FOR_MORE_INFORMATION {
            get {
                return ResourceManager.GetString("FOR_MORE_INFORMATION", resourceCulture);
            }
        }

        internal static string MENU_CONTACT_US_TEXT {
            get {
                return ResourceManager.GetString("MENU_CONTACT_US_TEXT", resourceCulture);
            }
        }
        
        internal static string MAIL_CONTACTUS_PSC {
            get {
                return ResourceManager.GetString("MAIL_CONTACTUS_PSC", resourceCulture);
            }
        }
        
        internal static string MENU_CLAIMS_TEXT {
            get {
                return ResourceManager.GetString("MENU_CLAIMS_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_ELIGIBILITY_TEXT {
            get {
                return ResourceManager.GetString("MENU_ELIGIBILITY_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_MORE_TEXT {
            get {
                return ResourceManager.GetString("MENU_MORE_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_NOTIFICATION_TEXT {
            get {
                return ResourceManager.GetString("MENU_NOTIFICATION_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_PENSION_TEXT {
            get {
                return ResourceManager.GetString("MENU_PENSION_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_PREMIUM_TEXT {
            get {
                return ResourceManager.GetString("MENU_PREMIUM_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_WORK_HISTORY_TEXT {
            get {
                return ResourceManager.GetString("MENU_WORK_HISTORY_TEXT", resourceCulture);
            }
        }
        
         internal static string MENU_FORMS_TEXT {
            get {
                return ResourceManager.GetString("MENU_FORMS_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_HEALTH_TEXT {
            get {
                return ResourceManager.GetString("MENU_HEALTH_TEXT", resourceCulture);
            }
        }
        
        internal static string MENU_RETIREMENT_TEXT {
            get {
                return ResourceManager.GetString("MENU_RETIREMENT_TEXT", resourceCulture);
            }
        }

        internal static string MENU_MP3_NETWORK_TEXT {
            get {
                return ResourceManager.GetString("MENU_MP3_NETWORK_TEXT", resourceCulture);
            }
        }

        internal static string MP3_NETWORK_MP3_HANDBOOK_DETAILS {
            get {
                return ResourceManager.GetString("MP3_NETWORK_MP3_HANDBOOK_DETAILS", resourceCulture);
            }
        }

        internal static string MP3_NETWORK_MP3_SERVICE_DETAILS {
            get {
                return ResourceManager.GetString("MP3_NETWORK_MP3_SERVICE_DETAILS", resourceCulture);
            }
        }

        internal static string MP3_NETWORK_CUSTOMER_ANTHEM_EMAIL {
            get {
                return ResourceManager.GetString("MP3_NETWORK_CUSTOMER_ANTHEM_EMAIL", resourceCulture);
            }
        }

        internal static string MP3_NETWORK_CUSTOMER_MP3_EMAIL {
            get {
                return ResourceManager.GetString("MP3_NETWORK_CUSTOMER_MP3_EMAIL", resourceCulture);
            }
        }

        internal static string NO {
            get {
                return ResourceManager.GetString("NO", resourceCulture);
            }
        }
        
        internal static string PAY_OPT_BANKACCOUNT {
            get {
                return ResourceManager.GetString("PAY_OPT_BANKACCOUNT", resourceCulture);
            }
        }
        
        internal static string PAY_OPT_CREDITCARD {
            get {
                return ResourceManager.GetString("PAY_OPT_CREDITCARD", resourceCulture);
            }
        }
        
        internal static string PAY_OPT_PAYPAL {
            get {
                return ResourceManager.GetString("PAY_OPT_PAYPAL", resourceCulture);
            }
        }

        internal static string PAYMENT_PAGE_FOOTER_TEXT {
            get {
                return ResourceManager.GetString("PAYMENT_PAGE_FOOTER_TEXT", resourceCulture);
            }
        }

        internal static string PAYMENTACTIVITY_FAILED_TEXT {
            get {
                return ResourceManager.GetString("PAYMENTACTIVITY_FAILED_TEXT", resourceCulture);
            }
        }

        internal static string PAYMENTACTIVITY_FOOTERTEXT {
            get {
                return ResourceManager.GetString("PAYMENTACTIVITY_FOOTERTEXT", resourceCulture);
            }
        }
        
        internal static string PAYMENTAMOUNTDISCLAIMER {
            get {
                return ResourceManager.GetString("PAYMENTAMOUNTDISCLAIMER", resourceCulture);
            }
        }

        internal static string PENSION_FOR_MORE_INFORMATION {
            get {
                return ResourceManager.GetString("PENSION_FOR_MORE_INFORMATION", resourceCulture);
            }
        }
        
        internal static string PENSION_INDIVIDUALACCOUNTPLAN_CONTENT {
            get {
                return ResourceManager.GetString("PENSION_INDIVIDUALACCOUNTPLAN_CONTENT", resourceCulture);
            }
        }
        
        internal static string PENSION_PENSIONPLAN_CONTENT {
            get {
                return ResourceManager.GetString("PENSION_PENSIONPLAN_CONTENT", resourceCulture);
            }
        }
        
        internal static string PICKER_QUESTION_DISPLAYPROPERTY {
            get {
                return ResourceManager.GetString("PICKER_QUESTION_DISPLAYPROPERTY", resourceCulture);
            }
        }
        
        internal static string RECUR_INFO_ANNUALPAYMENT {
            get {
                return ResourceManager.GetString("RECUR_INFO_ANNUALPAYMENT", resourceCulture);
            }
        }
        
        internal static string RECUR_INFO_MINIMUMAMOUNTDUE {
            get {
                return ResourceManager.GetString("RECUR_INFO_MINIMUMAMOUNTDUE", resourceCulture);
            }
        }
        
        internal static string RECUR_INFO_TOTALAMOUNTDUE {
            get {
                return ResourceManager.GetString("RECUR_INFO_TOTALAMOUNTDUE", resourceCulture);
            }
        }

        internal static string WORK_HISTORY_FOOTERTEXT {
            get {
                return ResourceManager.GetString("WORK_HISTORY_FOOTERTEXT", resourceCulture);
            }
        }

        internal static string YES {
            get {
                return ResourceManager.GetString("YES", resourceCulture);
            }
        }
        
        internal static string ALERT_TITLE_MAILMESSAGE {
            get {
                return ResourceManager.GetString("ALERT_TITLE_MAILMESSAGE", resourceCulture);
            }
        }

        internal static string ALERT_DESC_MAILMESSAGE {
            get {
                return ResourceManager.GetString("ALERT_DESC_MAILMESSAGE", resourceCulture);
            }
        }

        internal static string LOGOUT_NOTIFICATION_TEXT {
            get {
                return ResourceManager.GetString("LOGOUT_NOTIFICATION_TEXT", resourceCulture);
            }
        }

        internal static string ALERT_MAIL_DELETE_FOREVER {
            get {
                return ResourceManager.GetString("ALERT_MAIL_DELETE_FOREVER", resourceCulture);
            }
        }

        internal static string ALERT_MFA_PREFERENCES_SAVED {
            get {
                return ResourceManager.GetString("ALERT_MFA_PREFERENCES_SAVED", resourceCulture);
            }
        }

        internal static string ALERT_SELECT_MAIL {
            get {
                return ResourceManager.GetString("ALERT_SELECT_MAIL", resourceCulture);
            }
        }

        internal static string WORK_HISTORY_NO_DATA {
            get {
                return ResourceManager.GetString("WORK_HISTORY_NO_DATA", resourceCulture);
            }
        }

        internal static string WORK_HISTORY_NO_FILTER_DATA {
            get {
                return ResourceManager.GetString("WORK_HISTORY_NO_FILTER_DATA", resourceCulture);
            }
        }
    }
}
