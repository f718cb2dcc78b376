/*
 * Backs the payment-method selection flow that payment screens share. It loads active accounts
 * from the payment settings endpoint, tracks which account is selected, and drives navigation when
 * a selection is made. CallFromPage works as a mode switch that the SelectedAccount setter,
 * GetAccountDetails and SetNewlyAddesAccount all read, so it has to be set before a selection or a
 * reload. Assigning the SelectedAccount property pops or redirects the navigation stack. The
 * SetSelectedAccount helpers instead write the backing field directly, which changes the selection
 * without navigating. Adding a new method goes through a MessagingCenter subscription whose
 * callback reloads the list and selects the new account by nickname.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    public class PaymentBaseModel : BasePageModel
    {
        /// <summary>
        /// Mode string read across the class. The values compared here are "PaymentActivity",
        /// "PaymentActivityConfirmation" and "DeletePaymentAccount"; any other value, including the
        /// empty default, takes the default branches.
        /// </summary>
        public string CallFromPage { get; set; } = string.Empty;

        /// <summary>
        /// NavigatePaymentMethodsPage saves the current selection here before clearing it, so the
        /// parameterless SetSelectedAccount can restore it when the user comes back without picking
        /// an account.
        /// </summary>
        public AccountDetail previousSelectedAccount = null;

        private bool _loaded = true;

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

        private ObservableCollection<AccountDetail> accountDetails;

        public ObservableCollection<AccountDetail> AccountDetails
        {
            get
            {
                return accountDetails;
            }

            set
            {
                accountDetails = value;
                OnPropertyChanged("AccountDetails");
            }
        }

        private AccountDetail selectedAccount;

        public AccountDetail SelectedAccount
        {
            get
            {
                return selectedAccount;
            }

            // Any non-null assignment navigates through NavigateOneTimePaymentPage and then,
            // outside delete mode, enables the pay action. Assigning null only raises the
            // notification. Code that must change the selection without navigating writes
            // selectedAccount and raises the notification itself.
            set
            {
                selectedAccount = value;
                OnPropertyChanged("SelectedAccount");
                if (selectedAccount != null)
                {
                    NavigateOneTimePaymentPage();
                    // This is checked after NavigateOneTimePaymentPage, which may already have
                    // changed CallFromPage. For example, "PaymentActivity" has become
                    // "PaymentActivityConfirmation" by this point, so the pay action is still
                    // enabled.
                    if (CallFromPage != "DeletePaymentAccount")
                    {
                        OnEnableMakePayment();
                    }
                }
            }
        }

        private AccountDetail _PaymentMethodSelectedAccount;

        public AccountDetail PaymentMethodSelectedAccount
        {
            get
            {
                return _PaymentMethodSelectedAccount;
            }
            set
            {
                // Null assignments are ignored, so the last non-null account remains. A binding
                // that clears the picker cannot reset this value.
                if (value != null)
                {
                    _PaymentMethodSelectedAccount = value;
                    OnPropertyChanged("PaymentMethodSelectedAccount");
                }
            }
        }

        private AccountDetail _DeletePaymentAccount;

        public AccountDetail DeletePaymentAccount
        {
            get
            {
                return _DeletePaymentAccount;
            }
            set
            {
                // As with PaymentMethodSelectedAccount, null is ignored, so the account marked for
                // deletion can only be replaced, never cleared, through this setter.
                if (value != null)
                {
                    _DeletePaymentAccount = value;
                    OnPropertyChanged("DeletePaymentAccount");
                }
            }
        }

        private bool _IsMakePaymentEnable;

        public bool IsMakePaymentEnable
        {
            get
            {
                return _IsMakePaymentEnable;
            }
            set
            {
                _IsMakePaymentEnable = value;
                OnPropertyChanged("IsMakePaymentEnable");
            }
        }

        private bool _IsFromDeletePaymentAccount;

        public bool IsFromDeletePaymentAccount
        {
            get
            {
                return _IsFromDeletePaymentAccount;
            }
            set
            {
                _IsFromDeletePaymentAccount = value;
                OnPropertyChanged("IsFromDeletePaymentAccount");
            }
        }

        private string _DisclaimerText;
        public string DisclaimerText
        {
            get
            {
                return _DisclaimerText;
            }
            set
            {
                _DisclaimerText = value;
                OnPropertyChanged("DisclaimerText");
            }
        }

        private bool _IsEnableAddMethod;

        public bool IsEnableAddMethod
        {
            get
            {
                return _IsEnableAddMethod;
            }
            set
            {
                _IsEnableAddMethod = value;
                OnPropertyChanged("IsEnableAddMethod");
            }
        }

        private bool _IsVisibleAnnualPayment = true;

        public bool IsVisibleAnnualPayment
        {
            get
            {
                return _IsVisibleAnnualPayment;
            }
            set
            {
                _IsVisibleAnnualPayment = value;
                OnPropertyChanged("IsVisibleAnnualPayment");
            }
        }

        private bool _IsNewPaymentMethodAdded;
        public bool IsNewPaymentMethodAdded
        {
            get
            {
                return _IsNewPaymentMethodAdded;
            }
            set
            {
                _IsNewPaymentMethodAdded = value;
                // SetNewlyAddesAccount runs before the change notification and acts only when the
                // new value is true. Its own reset to false re-enters this setter, where the call
                // returns at once.
                SetNewlyAddesAccount();
                OnPropertyChanged("IsNewPaymentMethodAdded");
            }
        }

        public string DetailPaymentInterval { get; set; }

        public string SelectedAccountNickName { get; set; }

        public string DetailEffectivePeriod { get; set; }

        public string DetailPaymentAmount { get; set; }

        private bool _IsShowPaymentMethod;

        public bool IsShowPaymentMethod
        {
            get
            {
                return _IsShowPaymentMethod;
            }
            set
            {
                _IsShowPaymentMethod = value;
                OnPropertyChanged("IsShowPaymentMethod");
            }
        }

        public JavaScripCallback AddedPaymentMethodFromPayment { get; set; }

        public Command PaymentCommand { get; set; }

        private void NavigateOneTimePaymentPage()
        {
            // "PaymentActivity" only switches the mode and stays on the page. Delete mode hands
            // the choice back by message. Every other mode pops the current page off the stack.
            switch (CallFromPage)
            {
                case "PaymentActivity":
                    CallFromPage = "PaymentActivityConfirmation";
                    break;
                case "DeletePaymentAccount":
                    NavigateToDeletePaymentAccount();
                    break;
                default:
                    Navigation.PopAsync();
                    break;
            }

            // Unsubscribing here stops a pending add-method callback from firing after an existing
            // account has been chosen.
            MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "AddNew");
        }

        private void NavigateToDeletePaymentAccount()
        {

            // Re-resolves the chosen account from AccountDetails by id and keeps the account
            // marked for deletion. It then broadcasts the choice on the "PaymentMethodPage"
            // message using this sender string.
            SetSelectedAccount(selectedAccount.PaymentMethodId, DeletePaymentAccount);

            CallFromPage = "DeletePaymentAccount";

            MessagingCenter.Send<string, object>("TransactionPaymentMehtod", "PaymentMethodPage", selectedAccount);

        }

        public void SetSelectedAccount()
        {

            // Restore case: an account was saved by NavigatePaymentMethodsPage, none has been
            // chosen since, and no new method is pending.
            if (previousSelectedAccount != null && SelectedAccount == null && !IsNewPaymentMethodAdded)
            {
                selectedAccount = previousSelectedAccount;
            }
            else if (IsNewPaymentMethodAdded)
            {
                // Matches on nickname. If several active accounts share the new account's
                // nickname, the first in list order wins; no match leaves the selection null.
                selectedAccount = AccountDetails.Where(x => x.NickName == AddedPaymentMethodFromPayment.NickName).FirstOrDefault();
            }
            else
            {
                // In delete mode an existing selection is kept as is.
                if (CallFromPage == "DeletePaymentAccount" && SelectedAccount != null)
                {
                    selectedAccount = SelectedAccount;
                    if (DeletePaymentAccount != null)
                    {
                        // Assigns the same value again so that its change notification is raised
                        // once more.
                        _DeletePaymentAccount = DeletePaymentAccount;
                        OnPropertyChanged("DeletePaymentAccount");
                    }
                }
                else
                {
                    if (AccountDetails != null)
                    {
                        // Auto-selects only when exactly one account exists, and only if that
                        // account is flagged as default. For example, a single non-default account
                        // gives a null selection.
                        if (AccountDetails.Count == 1)
                        {
                            selectedAccount = AccountDetails.Where(x => x.IsDefault).FirstOrDefault();
                        }
                    }
                }
            }

            // Raised once at the end because every branch above wrote the backing field and
            // skipped the setter's navigation.
            OnPropertyChanged("SelectedAccount");
        }

        public void SetSelectedAccount(int paymentMethodID, AccountDetail DeletepaymentMethod = null)
        {
            // With no id match this is null. The PaymentMethodSelectedAccount setter then ignores
            // it, so the previous payment-method selection stays in place.
            selectedAccount = AccountDetails.Where(x => x.PaymentMethodId == paymentMethodID).FirstOrDefault();
            OnPropertyChanged("SelectedAccount");
            PaymentMethodSelectedAccount = selectedAccount;
            OnPropertyChanged("PaymentMethodSelectedAccount");

            // An id of zero or less is treated as meaning there is no account to delete.
            if (DeletepaymentMethod != null && DeletepaymentMethod.PaymentMethodId > 0)
            {
                _DeletePaymentAccount = DeletepaymentMethod;
                OnPropertyChanged("DeletePaymentAccount");
            }

        }

        /// <summary>
        /// Declared async void, so callers get no completion signal. The reload, the selection and
        /// the page removal all run after the IsNewPaymentMethodAdded setter has returned.
        /// </summary>
        private async void SetNewlyAddesAccount()
        {
            if (IsNewPaymentMethodAdded)
            {
                await GetAccountDetails();
                SetSelectedAccount();
                IsNewPaymentMethodAdded = false;
                MessagingCenter.Unsubscribe<string, object>("TransactionPaymentMehtod", "AddNew");

                if (CallFromPage != "DeletePaymentAccount")
                {
                    // Removes whichever page is currently on top of this navigation stack. This is
                    // skipped in delete mode.
                    this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1]);
                }
            }
        }

        private void RemovePaymentMethodPage()
        {

        }

        protected async void NavigatePaymentMethodsPage()
        {
            // The previous selection is saved before the field is cleared. The field is cleared
            // directly so the setter's navigation does not run, and the list is reloaded before
            // the picker page is pushed with this model.
            IsEnableAddMethod = false;

            previousSelectedAccount = SelectedAccount;
            selectedAccount = null;

            await GetAccountDetails();

            await this.Navigation.PushAsync(new PaymentMethodPage(this, DeletePaymentAccount, false));
        }

        /// <summary>
        /// Reloads the accounts, then selects by id, with 0 meaning the default account. For
        /// example, methodID 7 selects the account whose PaymentMethodId is 7, or null if there is
        /// none.
        /// </summary>
        public async Task GetSelectedAccount(int methodID = 0)
        {
            await GetAccountDetails();

            // GetAccountDetails clears IsBusy when it finishes, so it is set again for the
            // selection step.
            this.IsBusy = true;

            if (AccountDetails != null)
            {
                if (methodID == 0)
                {
                    this.selectedAccount = AccountDetails.FirstOrDefault(a => a.IsDefault);
                }
                else
                {
                    this.selectedAccount = AccountDetails.FirstOrDefault(a => a.PaymentMethodId == methodID);
                }

                if (this.SelectedAccount != null)
                {
                    SelectedAccountNickName = SelectedAccount.NickName;
                    OnPropertyChanged("SelectedAccountNickName");
                }
            }
            
            OnPropertyChanged("SelectedAccount");
            // OnEnableMakePayment only ever turns the flag on, so a null selection leaves
            // IsMakePaymentEnable at its previous value.
            OnEnableMakePayment();

            this.IsBusy = false;
        }

        /// <summary>
        /// Fetches the payment settings, keeps only accounts whose Status is "Active", and sets
        /// IsEnableAddMethod. Any exception is swallowed after IsBusy is cleared, which leaves
        /// AccountDetails unchanged.
        /// </summary>
        public async Task GetAccountDetails(bool IsFromDeletePaymentCancel = false)
        {

            this.IsBusy = true;

            try
            {

                CaldazaResponseMessage result = await CaldazaServiceHandler.HttpClientGetAsync("/Payment/PaymentSettings", PageTitle);
                
                if (result != null)
                {
                    var jsonDocument = await result.HttpResponseMessage.Content.ReadAsStringAsync();

                    // A literal "null" body leaves AccountDetails as it was, but the add-method
                    // flag below is still set.
                    if (jsonDocument != null && jsonDocument != "null")
                    {
                        // In delete mode, with the flag set by SetSeletedAsDeletePaymentAccount,
                        // the account being deleted is dropped as well, so it is not offered in
                        // the list. DeletePaymentAccount must be non-null here.
                        if (CallFromPage == "DeletePaymentAccount" && IsFromDeletePaymentAccount)
                        {
                            AccountDetails = new ObservableCollection<AccountDetail>(JsonConvert.DeserializeObject<List<AccountDetail>>(jsonDocument).Where(x => (x.Status == "Active") && x.PaymentMethodId != DeletePaymentAccount.PaymentMethodId));
                        }
                        else
                        {
                            AccountDetails = new ObservableCollection<AccountDetail>(JsonConvert.DeserializeObject<List<AccountDetail>>(jsonDocument).Where(x => x.Status == "Active"));
                        }
                    }

                    // Adding a method is allowed in every mode except delete mode.
                    if (CallFromPage != "DeletePaymentAccount")
                    {
                        IsEnableAddMethod = true;
                    }
                    else
                    {
                        IsEnableAddMethod = false;
                    }

                    // After a cancelled delete, picks the default account other than the one being
                    // deleted. It then rebuilds the app's stack: PremiumPage as root,
                    // PaymentSettingPage on top, and the detail page for both accounts.
                    if (IsFromDeletePaymentCancel)
                    {
                        AccountDetail DefaultAccountDetail = AccountDetails.Where(x => x.IsDefault && x.PaymentMethodId != DeletePaymentAccount.PaymentMethodId).FirstOrDefault();

                        // These page changes are marshalled to the UI thread, and the navigation
                        // calls inside are not awaited.
                        Device.BeginInvokeOnMainThread(()
                            =>
                        {

                            if (App.Current.MainPage.Navigation != null)
                            {
                                App.Current.MainPage.Navigation.PopToRootAsync();
                                // The premium page is created once and reused on later resets.
                                if (_premiumPage == null)
                                {
                                    _premiumPage = new PremiumPage();
                                }

                                NavigationPage.SetHasNavigationBar(_premiumPage, false);
                                App.Current.MainPage = new NavigationPage(_premiumPage);

                                App.Current.Properties["SelectedMenu"] = "Premiums";

                                PaymentSettingPage page = new PaymentSettingPage();
                                NavigationPage.SetHasNavigationBar(page, false);
                                App.Current.MainPage.Navigation.PushAsync(page, false);

                                // This push uses this model's Navigation, not the navigation of
                                // the new MainPage.
                                Navigation.PushAsync(new PaymentSettingDetailPage(DeletePaymentAccount, DefaultAccountDetail));

                            }
                        });

                    }


                }
                else
                {
                    // A null response disables adding methods and leaves the account list
                    // untouched.
                    IsEnableAddMethod = false;
                }

                this.IsBusy = false;
            }
            catch
            {
                this.IsBusy = false;
            }
        }


        /// <summary>
        /// Sets the account to delete and the flag that makes GetAccountDetails exclude that
        /// account on its next load.
        /// </summary>
        public void SetSeletedAsDeletePaymentAccount(AccountDetail seletedAsDeletePaymentAccount, bool isFromDeletePaymentAccount)
        {
            this.DeletePaymentAccount = seletedAsDeletePaymentAccount;
            OnPropertyChanged("DeletePaymentAccount");
            IsFromDeletePaymentAccount = isFromDeletePaymentAccount;
            OnPropertyChanged("IsFromDeletePaymentAccount");
        }

        /// <summary>
        /// Only ever enables the pay action and never sets it back to false. It is virtual, so
        /// derived models can replace this rule.
        /// </summary>
        protected virtual void OnEnableMakePayment()
        {
            if (SelectedAccount != null)
            {
                IsMakePaymentEnable = true;
            }
        }

        /// <summary>
        /// Opens the method-type chooser only when the device is connected; otherwise it clears
        /// IsBusy and reports that there is no internet. There is no await inside, so the method
        /// runs synchronously.
        /// </summary>
        public async void ShowPaymentOpions()
        {

            if (CrossConnectivity.Current.IsConnected)
            {

                IsShowPaymentMethod = true;
            }
            else
            {
                IsBusy = false;
                HandleNoInternet();
            }
        }

        protected void NavigatetoAddPaymentMethod(string MethodType)
        {
            IsShowPaymentMethod = false;
            // The subscription is made before the add page is pushed, so a callback sent from that
            // page is caught. The callback stores the result, and setting IsNewPaymentMethodAdded
            // to true starts the reload-and-select sequence in SetNewlyAddesAccount.
            MessagingCenter.Subscribe<string, object>("TransactionPaymentMehtod", "AddNew",
                (sender, arg) =>
                {
                    AddedPaymentMethodFromPayment = (JavaScripCallback)arg;
                    IsNewPaymentMethodAdded = true;
                });

            AddPaymentMethod page = new AddPaymentMethod(MethodType);
            NavigationPage.SetHasNavigationBar(page, false);

            this.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Asks the service whether PayPal is enabled and sets IsEnablePaypalOption. A null
        /// response or a "null" body turns the option off.
        /// </summary>
        public async void CheckIfPaypalisEnabled()
        {
            this.IsBusy = true;

            CaldazaResponseMessage result = await CaldazaServiceHandler.HttpClientGetAsync(API_PAYPALPAYMENTSETTINGS, PageTitle);

            if (result != null)
            {
                var jsonDocument = await result.HttpResponseMessage.Content.ReadAsStringAsync();

                if (jsonDocument != null && jsonDocument != "null")
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                        case Device.iOS:
                            // Quotes are stripped before parsing. For example, a body of
                            // "\"true\"" becomes "true" and enables the option, while any body
                            // that does not parse turns it off.
                            IsEnablePaypalOption = bool.TryParse(jsonDocument.Replace("\"", "").Trim(), out bool paypalEnabled) && paypalEnabled;
                            break;
                        case Device.UWP:
                            IsEnablePaypalOption = false;
                            break;
                        // On other platforms the previous value is kept.
                        default:
                            break;
                    }
                }
                else
                {
                    IsEnablePaypalOption = false;
                }

                this.IsBusy = false;
            }
            else
            {
                IsEnablePaypalOption = false;
                this.IsBusy = false;
            }
        }
    }
}
