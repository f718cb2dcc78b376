/*
 * Drives the detail screen for one saved payment account. The constructor stores the chosen
 * account and the other default account, turns on at most one of the card, bank or PayPal display
 * flags, and wires the commands. The detail command maps a button label to the edit page, back
 * navigation, or the delete flow. Deleting first asks the server whether the account backs
 * scheduled payments. That answer picks between two confirmations: one opens a separate delete
 * page, the other posts the deletion directly and then returns to the previous page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Essentials;
using IdentityModel.OidcClient;
using CALDAZA.UI.Mobile.Pages.Payments;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    public class PaymentSettingDetailPageModel : BasePageModel
    {
        #region Variables and properties
        private const string PAGETITLE = "Account";
        /// <summary>
        /// PaymentType values are matched case-sensitively in the constructor; any other value
        /// leaves all three display flags false.
        /// </summary>
        private const string FLAG_CREDITCARD = "CreditCard";
        private const string FLAG_USBANKACCOUNT = "UsBankAccount";
        private const string FLAG_PAYPAL = "Paypal";


        private const string ALERT_CONFIRMDELETEACCOUNT = "Are you sure you want to delete this payment account?";
        private const string ALERT_ACCOUNTASSOCIATED = "This payment account is associated with one or more recurring payment/and or one time payments.This action will remove your currently scheduled payment.\nAre you sure you want to delete this payment account?";
        /// <summary>
        /// Filled with the account's PaymentMethodId; DeleteAccount treats a response body of
        /// exactly "true" as meaning the account is in use.
        /// </summary>
        private const string API_CHECKSUBSCRIPTIONS = "/Payment/Subscriptions?paymentMethodId={0}";
        /// <summary>
        /// Takes PaymentMethodId then PaymentType as path segments, e.g. id 42 and CreditCard give
        /// /Payment/DeletePaymentAccount/42/CreditCard.
        /// </summary>
        private const string API_DELETEPAYMENTACCOUNT = "/Payment/DeletePaymentAccount/{0}/{1}";
        private const string CONFIRMDELETETITLE = "Delete Payment Account";
 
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


        /// <summary>
        /// The default account other than this one, or null; it is forwarded to the edit page so
        /// that page can ask before replacing it.
        /// </summary>
        public AccountDetail DefaultAccountDetail { get; set; }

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

		private bool _IsACHDetail;
		public bool IsACHDetail
		{
			get { return _IsACHDetail; }
			set
			{
				_IsACHDetail = value;
				OnPropertyChanged("IsACHDetail");
			}
		}

		private bool _IsCreditCardDetail;
		public bool IsCreditCardDetail
		{
			get { return _IsCreditCardDetail; }
			set
			{
				_IsCreditCardDetail = value;
				OnPropertyChanged("IsCreditCardDetail");
			}
		}

		private bool _IsPayPalDetail;
		public bool IsPayPalDetail
		{
			get { return _IsPayPalDetail; }
			set
			{
				_IsPayPalDetail = value;
				OnPropertyChanged("IsPayPalDetail");
			}
		}

        public ICommand PaymentSettingDetailCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        #endregion Variables and properties
        /// <summary>
        /// Expects a non-null selectedAccount, since its PaymentType is read straight away.
        /// </summary>
        public PaymentSettingDetailPageModel(INavigation navigation, AccountDetail selectedAccount, AccountDetail defaultAccountDetail)
		{
            Navigation = navigation;

            NavigationPageTitle = PAGETITLE;
     
			SelectedAccount = selectedAccount;
            DefaultAccountDetail = defaultAccountDetail;

			MenuCommand = new Command(OnMenuTap);
			AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
			ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
			AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);

			// All three flags are cleared first so the switch below leaves at most one of them
			// set.
			IsPayPalDetail = IsACHDetail = IsCreditCardDetail = false;
			switch (SelectedAccount.PaymentType)
            {
                case FLAG_CREDITCARD:
                    {
						IsCreditCardDetail = true;
                        break;
                    }
                case FLAG_USBANKACCOUNT:
                    {
						IsACHDetail = true;
                        break;
                    }
                case FLAG_PAYPAL:
                    {
						IsPayPalDetail = true;
						break;
                    }
            }
			PaymentSettingDetailCommand = new Command(OnPaymentSettingDetailCommand);
			Loaded = true;
		}

        /// <summary>
        /// Dispatches on the command parameter's text, so the parameter must be non-null; labels
        /// other than the three below do nothing.
        /// </summary>
        private async void OnPaymentSettingDetailCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Edit":
                    {
                        var account = SelectedAccount;
						await Navigation.PushAsync(new PaymentSettingEditPage(account, DefaultAccountDetail));
                        break;
                    }
                case "No Changes":
                    {
                        await Navigation.PopAsync();
                        break;
                    }
                case "Delete Account":
                    {
                        // The delete flow is queued on the UI thread because it shows dialogs;
                        // this handler returns without waiting for it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DeleteAccount();
                        });
                        break;
                    }
            }
        }
        /// <summary>
        /// Opens the delete page with a null first argument and the account; the push is not
        /// awaited.
        /// </summary>
        public void LoadPaymentDeleteDetails(AccountDetail SelectedAccount)
        {
            Navigation.PushAsync(new PaymentSettingDeletePage(null, SelectedAccount));
        }

        private async Task DeleteAccount()
        {
            string message = ALERT_CONFIRMDELETEACCOUNT;
            IsBusy = true;
            // A null response from a failed call leaves the plain confirmation message in place.
            CaldazaResponseMessage caldazaResponseMessage = await CaldazaServiceHandler.HttpClientGetAsync(
                string.Format(API_CHECKSUBSCRIPTIONS, SelectedAccount.PaymentMethodId)
                , PageTitle);
            if (caldazaResponseMessage != null)
            {
                var responsedata = caldazaResponseMessage.HttpResponseMessage.Content;
                var CheckSubscriptionresult = await responsedata.ReadAsStringAsync();
                // The comparison is exact, so a body such as "True" or a quoted "\"true\"" keeps
                // the plain message.
                if (CheckSubscriptionresult == "true")
                {
                    message = ALERT_ACCOUNTASSOCIATED;
                }
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                // An account in use is not deleted here: answering Yes opens the delete page
                // instead.
                if (message == ALERT_ACCOUNTASSOCIATED)
                {
                    await ConfirmMessage(CONFIRMDELETETITLE, ALERT_ACCOUNTASSOCIATED, StringResources.YES, StringResources.NO,
                            () =>
                            {
                                LoadPaymentDeleteDetails(SelectedAccount);
                            });
                }

                else
                {
                    await ConfirmMessage(CONFIRMDELETETITLE, message, StringResources.YES, StringResources.NO,
                            async () =>
                            {
                                IsBusy = true;
                                // Posts with an empty body; the account is identified only by the
                                // URL.
                                CaldazaResponseMessage deleteResponseMessage = await CaldazaServiceHandler.HttpClientPostAsync(
                                    string.Format(API_DELETEPAYMENTACCOUNT, SelectedAccount.PaymentMethodId, SelectedAccount.PaymentType), string.Empty);

                                
                                if (deleteResponseMessage != null)
                                {
                                    AlertHandler.Instance.SendMessage(new AlertModel()
                                    { Title = "", Message = SelectedAccount.NickName + " account is deleted successfully" });
                                    // Returns to the page below only after the server call
                                    // succeeds; on failure the user stays on this page.
                                    await Navigation.PopAsync();
                                    IsBusy = false;
                                }
                                else
                                {
                                    IsBusy = false;
                                }
                            });
                }
            });
            // Runs as soon as the dialog work has been queued, before the user answers; the delete
            // callback raises IsBusy again for its own call.
            IsBusy = false;
        }
    }
}
