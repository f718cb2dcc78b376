/*
 * Holds the image file names used across the app, plus a platform check. Each name is a static
 * readonly string. Wherever an ImageSource is expected, Xamarin.Forms' implicit
 * string-to-ImageSource conversion turns the name into an image source, as the converters and
 * model properties in this code do. Paired names are swapped by callers to show a state, for
 * example checked and unchecked or read and unread.
 */
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile
{
    /// <summary>
    /// File names of the app's images, shown through Image.Source and the page models' ImageSource properties.
    /// </summary>
    public static class ImageConstants
    {
        /// <summary>
        /// True when running on the UWP platform. The value is read fresh on each access.
        /// </summary>
        public static bool IsWinPhone => Device.RuntimePlatform == Device.UWP;

        /// <summary>
        /// Gives bindings the opposite flag without needing a converter.
        /// </summary>
        public static bool IsNotWinPhone => !IsWinPhone;

        /// <summary>
        /// Each value is a lower-case file name. It must exist as a bundled image under exactly
        /// this name, otherwise the image shows empty.
        /// </summary>
        public static readonly string arrangebyIcon = "arrangebyicon.png";
        public static readonly string bulletCircle = "bulletcircle.png";
        /// <summary>
        /// BooltoExpiredImageConverter shows this image when its bound flag is true.
        /// </summary>
        public static readonly string CardExpiredIcon = "cardexpiredicon.png";
        public static readonly string CardExpireSoonIcon = "cardexpiresoonicon.png";
        public static readonly string ChangePasswordIcon = "changepasswordicon.png";
        public static readonly string ChangeUserIDIcon = "changeuseridicon.png";
        /// <summary>
        /// This is a check box pair. BenefitIdCardExtended starts with the unchecked image.
        /// </summary>
        public static readonly string CheckBoxChecked = "checkboxchecked.png";
        public static readonly string CheckBoxUnChecked = "checkboxunchecked.png";
        public static readonly string ClapBoardTopBarClosed = "clapboardtopbarclosed.png";
        public static readonly string ClapBoardTopBarOpened = "clapboardtopbaropened.png";
        public static readonly string ConfirmationTick = "confirmationtick.png";
        public static readonly string Disclaimer = "disclaimer.png";
        public static readonly string DownArrow = "downarrow.png";
        public static readonly string DownArrowWhite = "downarrowwhite.png";
        public static readonly string ErrorValidatorIcon = "errorvalidatoricon.png";
        public static readonly string FAQ = "faq.png";
        public static readonly string FAQMinusIcon = "faqminusicon.png";
        public static readonly string FAQPlusIcon = "faqplusicon.png";
        public static readonly string Feedback = "feedback.png";
        public static readonly string Help = "help.png";
        public static readonly string highImportanceMailIcon = "highimportancemailicon.png";
        public static readonly string HomeDisbabled = "homedisbabled.png";
        public static readonly string IcAutoPay = "icautopay.png";
        public static readonly string IcEmailNotification = "icemailnotification.png";
        public static readonly string IcFilterArrowDown = "icfilterarrowdown.png";
        public static readonly string IcFilterArrowUp = "icfilterarrowup.png";
        public static readonly string IcMakeOneTimePayment = "icmakeonetimepayment.png";
        public static readonly string IcMFA = "icmfa.png";
        public static readonly string IcPaymentActivity = "icpaymentactivity.png";
        public static readonly string IcPaymentSetting = "icpaymentsetting.png";
        public static readonly string IcStatements = "icstatements.png";
        public static readonly string IdCard = "idcard.png";
        public static readonly string InfoIcon = "infoicon.png";
        /// <summary>
        /// CALDAZAMailMessage.IsReadImageSource chooses between these two read and unread images.
        /// </summary>
        public static readonly string IsReadMailboxIcon = "isreadmailboxicon.png";
        public static readonly string IsUnReadMailboxIcon = "isunreadmailboxicon.png";
        public static readonly string LeftArrowIcon = "leftarrowicon.png";
        public static readonly string Logout = "logout.png";
        public static readonly string MyAccount = "myaccount.png";
        public static readonly string MyAccountPagePDFIcon = "myaccountpagepdficon.png";
        public static readonly string NatificationWarningIcon = "natificationwarningicon.png";
        public static readonly string OrangeInfoCircle = "orangeinfocircle.png";
        public static readonly string PayCancelTick = "paycanceltick.png";
        public static readonly string PaymentStep01 = "paymentstep01.png";
        public static readonly string PaymentStep02 = "paymentstep02.png";
        public static readonly string PaymentStep03 = "paymentstep03.png";
        /// <summary>
        /// These are two separate radio button pairs, Checked/UnChecked and Selected/UnSelected,
        /// each pointing at its own file.
        /// </summary>
        public static readonly string RadioButtonChecked = "radiobuttonchecked.png";
        public static readonly string RadioButtonSelected = "radiobuttonselected.png";
        public static readonly string RadioButtonUnChecked = "radiobuttonunchecked.png";
        public static readonly string RadioButtonUnSelected = "radiobuttonunselected.png";
        public static readonly string restoreMailIcon = "restoremailicon.png";
        public static readonly string RightArrow = "rightarrow.png";
        /// <summary>
        /// BooltoDefaultImageConverter also shows this image as the default payment method mark.
        /// </summary>
        public static readonly string SuccessValidatorIcon = "successvalidatoricon.png";
        public static readonly string trashMailIcon = "trashmailicon.png";
        public static readonly string UpArrow = "uparrow.png";
        public static readonly string UpArrowWhite = "uparrowwhite.png";
        public static readonly string User = "user.png";
        public static readonly string ViewFullSite = "viewfullsite.png";
    }
}
