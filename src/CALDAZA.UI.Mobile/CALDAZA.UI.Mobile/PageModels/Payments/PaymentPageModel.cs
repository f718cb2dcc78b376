/*
 * Holds the state for a three-step one-time payment screen: payment information, review and
 * receipt. A single command receives a string parameter that either selects one of three payment
 * amounts, moving the checked radio image to match, or advances the step. The step exists only as
 * the heading and the IsStep flags, which the helpers set together so that exactly one button flag
 * is true after each change. Statement figures and amount labels are fixed literal values set in
 * the constructor.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    public class PaymentPageModel : BasePageModel
    {
        /// <summary>
        /// Starts as "PayTotalDue" to match the radio images, where only RadioPayTotalDue begins
        /// checked. OnPaymentAmount keeps this string and the three images in step.
        /// </summary>
        public string SelectedPaymentOption { get; set; } = "PayTotalDue";

        private ObservableCollection<AccountDetail> _PaymentMethods;

        private AccountDetail _SelectedPaymentMethod;

        public ObservableCollection<AccountDetail> PaymentMethods
        {
            get
            {
                return _PaymentMethods;
            }
            set
            {
                _PaymentMethods = value;
                OnPropertyChanged("PaymentMethods");
            }
        }

        /// <summary>
        /// Must be non-null before "Continue" can advance past step one. Nothing in this class
        /// assigns it.
        /// </summary>
        public AccountDetail SelectedPaymentMethod
        {
            get
            {
                return _SelectedPaymentMethod;
            }
            set
            {
                _SelectedPaymentMethod = value;
                OnPropertyChanged("SelectedPaymentMethod");
            }
        }

        private ImageSource _RadioAnnualPayment = ImageConstants.RadioButtonUnChecked;

        public ImageSource RadioAnnualPayment
        {
            get
            {
                return _RadioAnnualPayment;
            }
            set
            {
                _RadioAnnualPayment = value;
                OnPropertyChanged("RadioAnnualPayment");
            }
        }

        private ImageSource _RadioPayTotalDue = ImageConstants.RadioButtonChecked;

        public ImageSource RadioPayTotalDue
        {
            get
            {
                return _RadioPayTotalDue;
            }
            set
            {
                _RadioPayTotalDue = value;
                OnPropertyChanged("RadioPayTotalDue");
            }
        }

        private ImageSource _RadioPayMinimumDue = ImageConstants.RadioButtonUnChecked;

        public ImageSource RadioPayMinimumDue
        {
            get
            {
                return _RadioPayMinimumDue;
            }
            set
            {
                _RadioPayMinimumDue = value;
                OnPropertyChanged("RadioPayMinimumDue");
            }
        }

        private string _PaymentStepHeading;
        public string PaymentStepHeading
        {
            get
            {
                return _PaymentStepHeading;
            }
            set
            {
                _PaymentStepHeading = value;
                OnPropertyChanged("PaymentStepHeading");
            }
        }

        /// <summary>
        /// Stays true through the review step and is cleared only when the receipt step is shown.
        /// </summary>
        private bool _IsStep1CardDetail;
        public bool IsStep1CardDetail
        {
            get
            {
                return _IsStep1CardDetail;
            }
            set
            {
                _IsStep1CardDetail = value;
                OnPropertyChanged("IsStep1CardDetail");
            }
        }

        private bool _IsStep1Button;
        public bool IsStep1Button
        {
            get
            {
                return _IsStep1Button;
            }
            set
            {
                _IsStep1Button = value;
                OnPropertyChanged("IsStep1Button");
            }
        }

        private bool _IsStep2Button;
        public bool IsStep2Button
        {
            get
            {
                return _IsStep2Button;
            }
            set
            {
                _IsStep2Button = value;
                OnPropertyChanged("IsStep2Button");
            }
        }

        private bool _IsStep3Button;
        public bool IsStep3Button
        {
            get
            {
                return _IsStep3Button;
            }
            set
            {
                _IsStep3Button = value;
                OnPropertyChanged("IsStep3Button");
            }
        }

        #region -- Public properties --

        public string strAnnualPayment { get; set; }

        public string strPayTatalDue { get; set; }

        public string strPayMinimumDue { get; set; }

        public string StatementDate { get; set; }

        public string QualifyingPeriod { get; set; }

        public string EligibilityPeriod { get; set; }

        public string AmountDue { get; set; }

        public string PaymentDueDate { get; set; }
        #endregion

        #region -- ICommand interface members --
        public ICommand PaymentCommand { get; set; }

        public ICommand MenuCommand { get; set; }

        public ICommand AnnouncementNextPreviousCommand { get; set; }

        public ICommand ShowAnnouncementCommand { get; set; }

        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        #region -- Constructor --
        /// <summary>
        /// Starts on step one with the payment information heading, the card details shown and only
        /// the first button visible.
        /// </summary>
        public PaymentPageModel()
        {
            NavigationPageTitle = "One Time Payment";
            PaymentStepHeading = "Payment Information";
            IsStep1Button = true;
            IsStep2Button = false;
            IsStep3Button = false;
            IsStep1CardDetail = true;

            // Starts as an empty collection rather than null.
            PaymentMethods = new ObservableCollection<AccountDetail>();
            // All the payment buttons share this command and are told apart by its string
            // parameter.
            PaymentCommand = new Command(OnPaymentAmount);
            MenuCommand = new Command(OnMenuTap);

            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);

            // These are fixed literal values, not values loaded from a service.
            StatementDate = "10/16/2018";
            QualifyingPeriod = "03/26/2018-09/23/2018";
            EligibilityPeriod = "12/01/2018-05/31/2018";
            AmountDue = "$300.00";
            PaymentDueDate = "11/30/2018";

            // The amounts are written into the label text itself: 600 for annual, 300 for the
            // total due and 150 for the minimum due.
            strAnnualPayment = "Annual Payment ($600)";
            strPayTatalDue = "Pay Total Amount Due ($300)";
            strPayMinimumDue = "Pay Minimum Amount Due ($150)";
        }
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Expects a non-null parameter; any value other than the five cases does nothing. For
        /// example, "PayMinimumDue" checks only the minimum radio image and records that option.
        /// </summary>
        private void OnPaymentAmount(object obj)
        {
            switch (obj.ToString())
            {

                case "AnnualPayment":
                    RadioAnnualPayment = ImageConstants.RadioButtonChecked;
                    RadioPayTotalDue = ImageConstants.RadioButtonUnChecked;
                    RadioPayMinimumDue = ImageConstants.RadioButtonUnChecked;

                    SelectedPaymentOption = "AnnualPayment";
                    break;

                case "PayTotalDue":
                    RadioAnnualPayment = ImageConstants.RadioButtonUnChecked;
                    RadioPayTotalDue = ImageConstants.RadioButtonChecked;
                    RadioPayMinimumDue = ImageConstants.RadioButtonUnChecked;

                    SelectedPaymentOption = "PayTotalDue";
                    break;

                case "PayMinimumDue":
                    RadioAnnualPayment = ImageConstants.RadioButtonUnChecked;
                    RadioPayTotalDue = ImageConstants.RadioButtonUnChecked;
                    RadioPayMinimumDue = ImageConstants.RadioButtonChecked;

                    SelectedPaymentOption = "PayMinimumDue";
                    break;

                // Advances to review only when a payment method is selected. See
                // LoadPaymentReviewPage.
                case "Continue":
                    LoadPaymentReviewPage();
                    break;

                // Moves straight to the receipt step. Unlike "Continue", this path checks no
                // selection.
                case "Pay":
                    LoadPaymentReceiptPage();
                    break;
            }
        }

        /// <summary>
        /// On the receipt step the card details are hidden and only the step-three button is shown.
        /// </summary>
        private void LoadPaymentReceiptPage()
        {
            PaymentStepHeading = "Payment Receipt";
            IsStep1CardDetail = false;
            IsStep1Button = false;
            IsStep2Button = false;
            IsStep3Button = true;
        }

        /// <summary>
        /// Review keeps the card details visible and shows only the step-two button.
        /// </summary>
        private void LoadPaymentReviewPage()
        {
            if(SelectedPaymentMethod != null)
            {
                PaymentStepHeading = "Payment Review";
                IsStep1Button = false;
                IsStep2Button = true;
                IsStep3Button = false;
            }
            else
            {
                // Without a selected method, an alert is shown and the step and heading stay
                // unchanged.
                AlertHandler.Instance.SendMessage(CreateAlertForMessage("Select Card number"));
            }
        }
        #endregion
    }
}
