/*
 * Drives the page that deletes a stored payment account, either moving its scheduled and recurring
 * payments to an alternate account or deleting it outright after a confirmation. The two radio
 * choices set IsAlternatePaymentSelected, and DeleteAccountCommand dispatches on its string
 * parameter to reload, confirm or go pick an alternate account. Picking or adding an account
 * happens on other pages that answer through MessagingCenter messages on the
 * "TransactionPaymentMehtod" sender. Each handler sets a flag property whose setter runs the
 * follow-up, which rebuilds this page with both accounts. A successful delete resets the app to
 * the premium page and opens the payment settings page on top of it.
 */
namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    using CALDAZA.UI.Mobile.Models;
    using CALDAZA.UI.Mobile.Pages.Payments;
    using CALDAZA.UI.Mobile.Pages.Tabs;
    using CALDAZA.UI.Mobile.Utility;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class PaymentSettingDeletePageModel : PaymentBaseModel
    {
        private const string PAGETITLE = "Account";
        private const string ALERT_CONFIRMDELETEACCOUNT = "Are you sure you want to delete this payment account?";
        private const string ALERT_ACCOUNTASSOCIATED = "This payment account is associated with one or more recurring payment/and or one time payments.This action will remove your currently scheduled payment.\nAre you sure you want to delete this payment account?";
        private const string API_CHECKSUBSCRIPTIONS = "/Payment/Subscriptions?paymentMethodId={0}";
        /// <summary>
        /// The placeholders take the deleted account's PaymentMethodId and then its PaymentType.
        /// </summary>
        private const string API_DELETEPAYMENTACCOUNT = "/Payment/DeletePaymentAccount/{0}/{1}";
        private const string CONFIRMDELETETITLE = "Delete Payment Account";
        /// <summary>
        /// There are three placeholders: the alternate account's PaymentMethodId, then the deleted
        /// account's PaymentMethodId and PaymentType.
        /// </summary>
        private const string API_DELETEPMTACCTANDUPDATERECURRINGSETTINGS = "/Payment/DeletePmtAcctAndUpdRecurringSetting/{0}/{1}/{2}";

        #region ImageSource Bindings
        private ImageSource _AlternatePaymentRadioButton;
        public ImageSource AlternatePaymentRadioButton
        {
            get { return _AlternatePaymentRadioButton; }
            set
            {
                // Change notification is raised only when a different image is assigned.
                if (_AlternatePaymentRadioButton != value)
                {
                    _AlternatePaymentRadioButton = value;
                    OnPropertyChanged(nameof(AlternatePaymentRadioButton));
                }
            }
        }

        private ImageSource _DeleteRadioButton;
        public ImageSource DeleteRadioButton
        {
            get { return _DeleteRadioButton; }
            set
            {
                if (_DeleteRadioButton != value)
                {
                    _DeleteRadioButton = value;
                    OnPropertyChanged(nameof(DeleteRadioButton));
                }
            }
        }
        /// <summary>
        /// Holds the alternate account that receives the deleted account's payments; a
        /// PaymentMethodId of 0 marks the "Select" placeholder, which the Ok handler rejects.
        /// </summary>
        private AccountDetail _SelectedAccount;
        public AccountDetail PaymentSettingSelectedAccount
        {
            get
            {
                return _SelectedAccount;
            }
            set
            {
                _SelectedAccount = value;
                if (_SelectedAccount != null)
                {
                    // Once an account is set, any "SelectedAccountChanged" handler for the
                    // transaction payment method flow is dropped.
                    MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "SelectedAccountChanged");
                }

                OnPropertyChanged(nameof(SelectedAccount));
            }

        }
        private bool _IsNewPaymentMethodAdded;
        /// <summary>
        /// The add-page callback sets this to true, and SetNewlyAddedAccount runs before the change
        /// notification. Its reset to false re-enters this setter but then does nothing more.
        /// </summary>
        public bool IsNewPaymentMethodAddedInDeleteScreen
        {
            get
            {
                return _IsNewPaymentMethodAdded;
            }
            set
            {
                _IsNewPaymentMethodAdded = value;
                SetNewlyAddedAccount();
                OnPropertyChanged(nameof(IsNewPaymentMethodAddedInDeleteScreen));
            }

        }
        private bool _IsPaymentMethodPageCallBack;
        public bool IsPaymentMethodPageCallBack
        {
            get
            {
                return _IsPaymentMethodPageCallBack;
            }
            set
            {
                _IsPaymentMethodPageCallBack = value;
                OnPropertyChanged(nameof(IsPaymentMethodPageCallBack));
                // The rebuild runs after the notification; it acts only when the value is true and
                // sets it back to false itself.
                PaymentMethodPageCallBackUnsubscribe();
            }

        }
        private bool _IsSelectedAccountChanged;
        public bool IsSelectedAccountChanged
        {
            get
            {
                return _IsSelectedAccountChanged;
            }
            set
            {
                _IsSelectedAccountChanged = value;
                // A true value is at once turned back to false by
                // SetSelectedPaymentAccountChagned, so bindings see the reset.
                SetSelectedPaymentAccountChagned();
                OnPropertyChanged(nameof(IsSelectedAccountChanged));
            }

        }
        /// <summary>
        /// Defaults to true, matching the radio option the constructor checks.
        /// </summary>
        private bool _IsAlternatePaymentSelected = true;
        public bool IsAlternatePaymentSelected
        {
            get => _IsAlternatePaymentSelected; set
            {
                _IsAlternatePaymentSelected = value;
                OnPropertyChanged(nameof(IsAlternatePaymentSelected));
            }
        }
        /// <summary>
        /// The account picked on PaymentMethodPage, stored by the handler in
        /// NavigateToPaymentMethodsPage and passed to the rebuilt page.
        /// </summary>
        public AccountDetail SelectedPaymentMethodFromPayment
        {
            get;
            set;
        }
        #endregion

        #region Command Bindings
        public ICommand RadiobtnCommand { get; set; }
        public Command DeleteAccountCommand { get; set; }
        public Command AddPaymentCommand { get; set; }
        public ICommand TapCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        #region Contructor
        /// <summary>
        /// selectedAccount is the alternate account to preselect and SeletedDeletePaymentAccount is
        /// the account being deleted; both are passed again whenever the page is rebuilt after a
        /// pick or add.
        /// </summary>
        public PaymentSettingDeletePageModel(INavigation navigation, AccountDetail selectedAccount,AccountDetail SeletedDeletePaymentAccount)

        {
            Navigation = navigation;
            NavigationPageTitle = PAGETITLE;
            CheckIfPaypalisEnabled();
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            //Intialize Properties

            if (selectedAccount == null)
            {
                AccountDetail account = new AccountDetail
                {
                    NickName = "Select",
                    PaymentMethodId = 0
                };

                PaymentSettingSelectedAccount = account;
            }
            else
            {
                PaymentSettingSelectedAccount = selectedAccount;
            }
            // A null delete account leaves DeletePaymentAccount unchanged.
            if (SeletedDeletePaymentAccount != null)
            {
                DeletePaymentAccount = SeletedDeletePaymentAccount;
            }

            RadiobtnCommand = new Command(RadioBtnChange);
            DeleteAccountCommand = new Command(OnDeleteAccountCommand);
            // The page starts with the alternate-payment option checked.
            RadioBtnChange("alternatePayment");
            // PaymentCommand and AddPaymentCommand are the same instance, and CanExecuteAddPayment
            // always returns true, so the command is always enabled.
            PaymentCommand = AddPaymentCommand = new Command(OnAddAccountCommand, CanExecuteAddPayment);

            TapCommand = new Command(OnTapped_AddNewPaymentMethod);
            Loaded = true;
        }
        #endregion
        //Non blocking event handler method
        private async void SetSelectedPaymentAccountChagned()
        {
            // Resetting the flag re-enters the setter, which calls this again with false, so the
            // guard ends the recursion.
            if (IsSelectedAccountChanged)
            {
                IsSelectedAccountChanged = false;
            }
        }
        private void OnTapped_AddNewPaymentMethod(object obj)
        {
            // The command parameter names the caller and is handed to AddPaymentMethod.
            string from = obj.ToString();
            IsShowPaymentMethod = false;
            // AddPaymentMethod reports a new account as a JavaScripCallback. The handler stores it
            // and sets the flag whose setter reloads and rebuilds this page.
            MessagingCenter.Subscribe<string, object>("TransactionPaymentMehtod", "AddNew", (sender, arg) =>
            {
                AddedPaymentMethodFromPayment = (JavaScripCallback)arg;
                IsNewPaymentMethodAddedInDeleteScreen = true;
            });

            var payment = new AddPaymentMethod(from);
            NavigationPage.SetHasNavigationBar(payment, false);
            // The subscription above is in place before the page is pushed, so the page can reply
            // right away.
            Navigation.PushAsync(payment);
        }
        private async void SetNewlyAddedAccount()
        {
            // Order matters: details are refetched, the new account is matched by nickname while
            // the flag is still true, and only then is the flag cleared, since
            // SetSelectedPaymentAccount does nothing when it is false.
            if (IsNewPaymentMethodAddedInDeleteScreen)
            {
                await GetAccountDetails(false);
                SetSelectedPaymentAccount();
                IsNewPaymentMethodAddedInDeleteScreen = false;
                // The current page is popped and a fresh delete page is pushed with the matched
                // alternate account and the same delete account; the "AddNew" handler is removed
                // last.
                await Application.Current.MainPage.Navigation.PopAsync();
                await Application.Current.MainPage.Navigation.PushAsync(new PaymentSettingDeletePage(PaymentSettingSelectedAccount,DeletePaymentAccount));
                MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "AddNew");
            }
        }
        private async void PaymentMethodPageCallBackUnsubscribe()
        {
            if (IsPaymentMethodPageCallBack)
            {
                // With more than two pages on this model's stack, the page just below the top is
                // removed before the top is popped, so the rebuilt delete page replaces both.
                if (Navigation.NavigationStack.Count > 2)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "PaymentMethodPage");
                // Clearing the flag re-enters the setter, whose guard then skips this block.
                IsPaymentMethodPageCallBack = false;
                await Application.Current.MainPage.Navigation.PopAsync();
                await Application.Current.MainPage.Navigation.PushAsync(new PaymentSettingDeletePage(SelectedPaymentMethodFromPayment, DeletePaymentAccount));
            }
        }
        //New account is added from Add payment option.
        public void SetSelectedPaymentAccount()
        {
            if (IsNewPaymentMethodAddedInDeleteScreen)
            {
                // Matches by NickName against the refreshed AccountDetails and takes the first
                // match. No match sets the property to null, which the Ok handler treats as no
                // payment method.
                PaymentSettingSelectedAccount = AccountDetails.Where(x => x.NickName == AddedPaymentMethodFromPayment.NickName).FirstOrDefault();
            }
            OnPropertyChanged(nameof(SelectedAccount));
        }

        #region Command
        private bool CanExecuteAddPayment(object obj)
        {
            return true;
        }
        private void RadioBtnChange(object obj)
        {
            string SelectedOption = obj.ToString();
            // Any parameter other than "alternatePayment" or "delete" leaves the radio state
            // unchanged.
            switch (SelectedOption)
            {
                case "alternatePayment":
                    AlternatePaymentRadioButton = ImageConstants.RadioButtonChecked;
                    DeleteRadioButton = ImageConstants.RadioButtonUnChecked;
                    IsAlternatePaymentSelected = true;
                    break;

                case "delete":
                    AlternatePaymentRadioButton = ImageConstants.RadioButtonUnChecked;
                    DeleteRadioButton = ImageConstants.RadioButtonChecked;
                    IsAlternatePaymentSelected = false;
                    break;
            }
        }
        private void OnAddAccountCommand(object obj)
        {
            ShowPaymentOpions();
        }
        private void OnDeleteAccountCommand(object obj)
        {
            // Unrecognised parameters fall to default and do nothing.
            string SelectedOption = obj.ToString();
            switch (SelectedOption)
            {
                case "Cancel":
                    LoadPaymentDetails();
                    break;
                case "Ok":
                    DeletePaymentAccountOkBtn();
                    break;
                case "PaymentMethod":
                    NavigateToPaymentMethodsPage();
                    break;

                default:
                    break;

            }
        }
        #region Event Handler
        private void LoadPaymentDetails()
        {
            // The call is not awaited, so the command returns before the account details arrive.
            GetAccountDetails(true);
        }

        private async void DeletePaymentAccountOkBtn()
        {
            // Alternate mode needs a real account, one that is not null and whose PaymentMethodId
            // is not 0, before the combined delete-and-reassign call. Delete mode only asks for
            // confirmation; the delete runs from the Yes callback, and No does nothing.
            if (IsAlternatePaymentSelected)
            {
                if (PaymentSettingSelectedAccount == null|| (PaymentSettingSelectedAccount != null && PaymentSettingSelectedAccount.PaymentMethodId == 0))
                {
                    AlertHandler.Instance.SendMessage(new AlertModel
                    {
                        Title = "",
                        Message = "Payment Method is required"
                    });
                }
                else
                {
                    await DeletePmtAcctAndUpdateRecurringSettings();
                }
            }
            else
            {
                await ConfirmMessage(CONFIRMDELETETITLE, "Deleting the payment account will cancel any scheduled one-time or recurring payments, and will cancel you recurring payment enrollment.",
                    StringResources.YES, StringResources.NO, () => { callDeleteAccount(); }, null);
            }
        }
        private async void callDeleteAccount()
        {
            await DeleteAccount();
        }
        #endregion

        protected async void NavigateToPaymentMethodsPage()
        {
            // A fresh PaymentBaseModel carries the caller tag "DeletePaymentAccount" with adding
            // disabled, and the page also receives the account being deleted.
            PaymentBaseModel paymentmodel = new PaymentBaseModel();
            paymentmodel.IsEnableAddMethod = false;
            paymentmodel.CallFromPage = "DeletePaymentAccount";
            // Unsubscribing first keeps repeated taps from stacking several handlers for the same
            // message.
            MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "PaymentMethodPage");
            MessagingCenter.Subscribe<string, object>("TransactionPaymentMehtod", "PaymentMethodPage", (sender, arg) =>
            {
                // The picked account arrives as an AccountDetail, and setting the flag triggers
                // the rebuild in PaymentMethodPageCallBackUnsubscribe.
                SelectedPaymentMethodFromPayment = (AccountDetail)arg;
                IsPaymentMethodPageCallBack = true;
            });
            var paymentpage = new PaymentMethodPage(paymentmodel, DeletePaymentAccount,true);
            await Navigation.PushAsync(paymentpage);

        }

        #region API Calls
        private async Task DeleteAccount()
        {
            IsBusy = true;
            // Example: deleting the account with PaymentMethodId 7 posts to
            // "/Payment/DeletePaymentAccount/7/" followed by its PaymentType, with an empty body.
            CaldazaResponseMessage mpiresponse = await CaldazaServiceHandler.HttpClientPostAsync(string.Format(API_DELETEPAYMENTACCOUNT,
                DeletePaymentAccount.PaymentMethodId,DeletePaymentAccount.PaymentType), string.Empty);

            // A null response skips the alert and the navigation, so the user stays on this page
            // once IsBusy clears.
            if (mpiresponse != null)
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = "",
                    Message = DeletePaymentAccount.NickName + " Payment Account deleted successfully"
                });
                successNavigationPage();
            }
            IsBusy = false;
        }
        /// <summary>
        /// Method to Delete Premium payment account as alternet payment and update the recurring configration
        /// updates the one time payments with the selected alernet payment account
        /// </summary>
        private async Task DeletePmtAcctAndUpdateRecurringSettings()
        {
            IsBusy = true;
            // Example: moving payments to account 12 while deleting account 7 posts to
            // "/Payment/DeletePmtAcctAndUpdRecurringSetting/12/7/" followed by the deleted
            // account's PaymentType.
            CaldazaResponseMessage mpiresponse = await CaldazaServiceHandler.HttpClientPostAsync(string.Format(API_DELETEPMTACCTANDUPDATERECURRINGSETTINGS,
                PaymentSettingSelectedAccount.PaymentMethodId, DeletePaymentAccount.PaymentMethodId,DeletePaymentAccount.PaymentType), string.Empty);

            // The success alert appears only for a non-null response, but both branches navigate
            // away and clear IsBusy.
            if (mpiresponse != null)
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = "",
                    Message = DeletePaymentAccount.NickName + " account has been deleted successfully. Your recurring setting and the scheduled payment has been updated successfully."
                });
                successNavigationPage();
                IsBusy = false;
                
            }
            else
            {
                successNavigationPage();
                IsBusy = false;
            }
        }
        /// <summary>
        /// PopToRootAsync is not awaited. MainPage is then replaced by a new NavigationPage rooted
        /// at the cached premium page, which is created on first use, so the old stack is discarded
        /// either way.
        /// </summary>
        private void successNavigationPage()
        {
            if (Application.Current.MainPage.Navigation != null)
            {
                Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            if (_premiumPage == null)
            {
                _premiumPage = new PremiumPage();
            }

            NavigationPage.SetHasNavigationBar(_premiumPage, false);
            Application.Current.MainPage = new NavigationPage(_premiumPage);
            // Records "Premiums" as the selected menu in the application properties, then pushes
            // PaymentSettingPage without animation so the user lands on payment settings above the
            // premium page.
            Application.Current.Properties["SelectedMenu"] = "Premiums";
            PaymentSettingPage paymentsettings = new PaymentSettingPage();
            NavigationPage.SetHasNavigationBar(paymentsettings, false);
            Application.Current.MainPage.Navigation.PushAsync(paymentsettings, false);

        }

        #endregion
        #endregion
    }
}
