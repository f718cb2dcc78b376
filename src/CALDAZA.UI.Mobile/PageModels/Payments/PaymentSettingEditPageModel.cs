/*
 * Backs the edit screen for one payment account's nickname and default flag. The constructor
 * copies the account's nickname and default state into CurrentNickName and CurrentIsDefault, which
 * the view edits while SelectedAccount is left as it was. On "Update" the nickname must pass a
 * character check, a length check and a server-side duplicate check. Only then does a single JSON
 * post send the new values, and success returns to the payment settings list.
 * SubscribeMessageCenter lets a message turn setting the default into a confirmation when another
 * account is already default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using CALDAZA.UI.Mobile.Pages.Payments;
using Newtonsoft.Json;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    public class PaymentSettingEditPageModel : BasePageModel
    {

        #region Variables and properties
        private const string PAGETITLE = "Edit";
        private const string ALERT_UPDATESUCCES = "Account updated successfully";

        private const string API_PAYMENTSETTINGS = "/Payment/PaymentSettings";

        /// <summary>
        /// Receives the serialized PaymentModel built in UpdateAccountDetail.
        /// </summary>
        private const string API_UPDATEPAYMENTTYPE = "/Payment/UpdatePaymentType";
        private const string CONFIRMDELETETITLE = "Delete Payment Account";
        private const string ALERT_ANOTHERACCOUNTDEFAULT = "Another account is already set as default. Do you want to change it?";

        private bool _loaded;
		public bool Loaded
		{
			get { return _loaded; }
			set
			{
				_loaded = value;
				OnPropertyChanged("Loaded");
			}
		}

		AccountDetail _SelectedAccount;
		public AccountDetail SelectedAccount
		{
			get { return _SelectedAccount; }
			set
			{
				_SelectedAccount = value;
				OnPropertyChanged("SelectedAccount");
			}
		}

        /// <summary>
        /// Another account already marked default, or null; only when it is non-null does the
        /// SetDefaultMessage handler ask the user to confirm.
        /// </summary>
        public AccountDetail DefaultAccount { get; set; }

        private bool _IsDefaultEnable;
        public bool IsDefaultEnable
        {
            get { return _IsDefaultEnable; }
            set
            {
                _IsDefaultEnable = value;
                OnPropertyChanged("IsDefaultEnable");
            }
        }

        /// <summary>
        /// Edit buffer for the nickname; it is trimmed before being compared and sent.
        /// </summary>
        private string _currentNickName;
        public string CurrentNickName
        {
            get { return _currentNickName; }
            set
            {
                _currentNickName = value;
                OnPropertyChanged("CurrentNickName");
            }
        }

        /// <summary>
        /// Edit buffer for the default flag, sent to the server as MakeDefault.
        /// </summary>
        private bool _CurrentIsDefault;
        public bool CurrentIsDefault
        {
            get { return _CurrentIsDefault; }
            set
            {
                _CurrentIsDefault = value;
                OnPropertyChanged("CurrentIsDefault");
            }
        }
        public ICommand PaymentSettingEditCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion Variables and properties

        public PaymentSettingEditPageModel(INavigation navigation, AccountDetail selectedAccount, AccountDetail defaultAccount = null)
		{
            Navigation = navigation;

            NavigationPageTitle = PAGETITLE;
     
			SelectedAccount = selectedAccount;
            DefaultAccount = defaultAccount;

            CurrentNickName = SelectedAccount.NickName;
            CurrentIsDefault = SelectedAccount.IsDefault;

            // False for an account that is already default, true otherwise.
            IsDefaultEnable = !SelectedAccount.IsDefault;


            PaymentSettingEditCommand = new Command(OnPaymentSettingEditCommand);
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);

            Loaded = true;
		}
        /// <summary>
        /// Dispatches on the parameter text; "Update" starts the async validation and save without
        /// waiting, and labels other than the two below are ignored.
        /// </summary>
        private void OnPaymentSettingEditCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Update":
                    {
                        UpdateAccountDetail();
                        break;
                    }
                case "No Changes":
                    {
                        // The pop is not awaited.
                        Navigation.PopAsync();
                        break;
                    }
            }

        }
        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own alert; IsBusy is
        /// raised only once the local character and length checks pass.
        /// </summary>
        private async void UpdateAccountDetail()
        {
            if (Validator.isValidAlphaNumericUnder(CurrentNickName))
            {
                // The untrimmed length is measured, so a 50-character name passes and a
                // 51-character one fails even if trimming would shorten it.
                if (CurrentNickName.Length <= 50)
                {
                    IsBusy = true;

                    // The duplicate check makes its own GET of all accounts; if that call fails it
                    // reports no duplicate and the update goes ahead.
                    if (!(await isDuplicate(SelectedAccount)))
                    {

                        // Only the trimmed nickname and CurrentIsDefault are new values; the token
                        // and id come from the stored account, and billingAddress is sent as null.
                        CaldazaResponseMessage caldazaResponseMessage = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(
                                            Newtonsoft.Json.JsonConvert.SerializeObject(new PaymentModel
                                            {
                                                NickName = CurrentNickName.Trim(), NonceToken = SelectedAccount.PaymentMethodToken,
                                                MakeDefault = CurrentIsDefault,
                                                PaymentMethodID = SelectedAccount.PaymentMethodId,
                                                billingAddress = null
                                            }),
                                            API_UPDATEPAYMENTTYPE, StringResources.ALERT_TITLE_FORGOTPASSWORD);

                        if (caldazaResponseMessage != null)
                        {

                            // The alert and the pop back to PaymentSettingPage run on the UI
                            // thread; the alert is not awaited, so navigation starts while it is
                            // showing.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage.DisplayAlert("", ALERT_UPDATESUCCES,
                            StringResources.ALERT_BUTTON_OK);
                                PopHandler.PopUntilDestination(Navigation, typeof(PaymentSettingPage));
                            });
                            IsBusy = false;
                        }
                        else
                        {
                            IsBusy = false;
                            // A failed update still leaves the edit page.
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        // Puts the trimmed name back in the field so the user sees the exact value
                        // that collided.
                        CurrentNickName = CurrentNickName.Trim();
                        OnPropertyChanged("CurrentNickName");
                        AlertHandler.Instance.SendMessage(new AlertModel() { Title = "", Message = "Nickname already present." });
                        IsBusy = false;
                    }

                }
                else
                {
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = "", Message = "Nickname should be less than 50 characters." });
                }
            }
            else
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = "", Message = "Enter Alphanumeric characters." });
            }
            

        }
        /// <summary>
        /// Returns true when a listed account has the trimmed nickname and that name differs from
        /// the edited account's stored nickname; the comparison is case-sensitive. Example:
        /// accounts Home (being edited) and Work; entering "Work " trims to Work and matches, while
        /// entering Home is allowed. A failed call or a body of "null" returns false.
        /// </summary>
        private async Task<bool> isDuplicate(AccountDetail SelectedAccount)
        {
            CaldazaResponseMessage caldazaResponseMessage = await CaldazaServiceHandler.HttpClientGetAsync(API_PAYMENTSETTINGS, PageTitle);
            if (caldazaResponseMessage != null)
            {
                string ResponseData = await caldazaResponseMessage.HttpResponseMessage.Content.ReadAsStringAsync();
                if (ResponseData != null && ResponseData != "null")
                {
                    List<AccountDetail> accountDetails = 
                        new List<AccountDetail>(JsonConvert.DeserializeObject<List<AccountDetail>>(ResponseData));
                    if (accountDetails.Where(x => x.NickName == CurrentNickName.Trim() && x.NickName != SelectedAccount.NickName).FirstOrDefault() != null)
                        return true;
                    return false;

                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Registers with the string "PaymentEdit" as the subscriber for "SetDefaultMessage", so
        /// unsubscribing needs that same string and not this page model. When DefaultAccount is
        /// null the message changes nothing. Otherwise Yes sets CurrentIsDefault and Cancel clears
        /// it.
        /// </summary>
        public void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<string>(
             "PaymentEdit", "SetDefaultMessage", async (sender) =>
             {
                 if (DefaultAccount != null)
                 {
                        if(await Application.Current.MainPage.DisplayAlert("", ALERT_ANOTHERACCOUNTDEFAULT, StringResources.YES, StringResources.CANCEL))
                        {
                            CurrentIsDefault = true;
                        }
                        else
                        {
                            CurrentIsDefault = false;
                        }
                     OnPropertyChanged("CurrentIsDefault");
                 }
             });
        }
    }
}
