/*
 * Runs the payment settings list: it loads the user's saved accounts from the server, offers a
 * menu for adding a bank account, PayPal or card, and opens the detail page when an account is
 * selected. Constructing it starts an unawaited check of whether PayPal should be offered. The
 * account list itself is fetched only by GetAccountDetails, called from the refresh command or
 * from outside. Selection is handled in the SelectedAccount setter, which looks up any other
 * default account so the detail and edit pages can warn before replacing it. Loading state shows
 * through IsBusy, IsRefreshing and IsEnableAddMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using Xamarin.Essentials;
using CALDAZA.UI.Mobile.PageModels.Common;
using System.Diagnostics;
using CALDAZA.UI.Mobile.Models;
using Newtonsoft.Json;
using CALDAZA.UI.Mobile.Utility;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Pages.Payments;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    public class PaymentSettingPageModel : BasePageModel
    {
        private const string PAGETITLE = "Settings";
        private const string API_PAYMENTSETTINGS = "/Payment/PaymentSettings";
        private const string PAYMENTMETHODTITLE = "Payment Methods";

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
        /// Bound list of accounts; it is replaced as a whole on each load and set to null when the
        /// server returns no list.
        /// </summary>
        private CustomObservableCollection<AccountDetail> _AccountDetails;
        public CustomObservableCollection<AccountDetail> AccountDetails
        {
            get { return _AccountDetails; }
            set
            {
                _AccountDetails = value;
                OnPropertyChanged("AccountDetails");
            }
        }

        private AccountDetail _SelectedAccount;
        public AccountDetail SelectedAccount
        {
            get { return _SelectedAccount; }
            // Assigning any non-null account navigates to its detail page at once; setting null
            // does not navigate.
            set
            {
                _SelectedAccount = value;
                if (_SelectedAccount != null)
                {
                    LoadPaymentDetails(_SelectedAccount);
                }
                OnPropertyChanged("SelectedAccount");
            }
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set
            {
                _IsRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Stays false until an account load gets a response, and goes false again when a load
        /// fails.
        /// </summary>
        private bool _IsEnableAddMethod;
        public bool IsEnableAddMethod
        {
            get { return _IsEnableAddMethod; }
            set
            {
                _IsEnableAddMethod = value;
                OnPropertyChanged("IsEnableAddMethod");
            }
        }
        
		/// <summary>
		/// Shows the add-method menu; "Add" sets it, and "cancel" or choosing a method clears it.
		/// </summary>
		private bool _IsShowPaymentMethod;
        public bool IsShowPaymentMethod
        {
            get { return _IsShowPaymentMethod; }
            set
            {
                _IsShowPaymentMethod = value;
                OnPropertyChanged("IsShowPaymentMethod");
            }
        }
        private bool _isExpired;
        public bool IsExpired
        {
            get { return _isExpired; }
            set
            {
                _isExpired = value;
                OnPropertyChanged("IsExpired");
            }
        }
        private bool _isExpiredSoon;
        public bool IsExpiredsoon
        {
            get { return _isExpiredSoon; }
            set
            {
                _isExpiredSoon = value;
                OnPropertyChanged("IsExpiredsoon");
            }
        }
    /// <summary>
    /// Filled in LoadPaymentDetails just before navigating; null when no other account is default.
    /// </summary>
    public AccountDetail DefaultAccountDetail { get; set; }

        public ICommand PaymentSettingCommand { get; set; }
        public ICommand PaymentSettingDetailCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand CreditCardTapCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        public PaymentSettingPageModel(INavigation navigation)
        {
            Navigation = navigation;

            NavigationPageTitle = PAGETITLE;         
            // Adding is disabled until GetAccountDetails has had a non-null response.
            IsEnableAddMethod = false;
            // Not awaited: the PayPal check finishes after the constructor returns and may still
            // be running when the page appears.
            CheckIfPaypalisEnabled();

            AccountDetails = new CustomObservableCollection<AccountDetail>();

            PaymentSettingCommand = new Command(OnPaymentSetting);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            RefreshCommand = new Command(OnRefreshCommand);
            CreditCardTapCommand = new Command(OnTapped_Info);

            MenuCommand = new Command(OnMenuTap);

            Loaded = true;
        }

        /// <summary>
        /// GetAccountDetails is async void, so IsRefreshing returns to false right away rather than
        /// when the data arrives; IsBusy tracks the load itself.
        /// </summary>
        private void OnRefreshCommand(object obj)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshing = true;
                GetAccountDetails();
                IsRefreshing = false;

            });
        }

        /// <summary>
        /// Dispatches on the parameter text; "cancel" is lower case, while the method labels are
        /// passed on verbatim to the add page.
        /// </summary>
        private void OnPaymentSetting(object obj)
        {
            switch (obj.ToString())
            {
                case "Add":
                    {
                        ShowPaymentOpions();
                        break;
                    }
                // These three labels also serve as the method type given to AddPaymentMethod.
                case "Bank Account":
                case "PayPal":
                case "Credit/Debit Card":
                    {
                        NavigatetoAddPaymentMethod(obj.ToString());
                        break;
                    }
                case "cancel":
                    {
                        IsShowPaymentMethod = false;
                        break;
                    }
                default:
                    break;
            }

        }
        private void NavigatetoAddPaymentMethod(string MethodType)
        {
            IsShowPaymentMethod = false;
            var addpayment = new AddPaymentMethod(MethodType);
            // The add page is shown without a navigation bar.
            NavigationPage.SetHasNavigationBar(addpayment, false);
            Navigation.PushAsync(addpayment);

        }



        /// <summary>
        /// The menu opens only when the device reports a connection; otherwise the no-internet
        /// handler runs.
        /// </summary>
        private async void ShowPaymentOpions()
        {

            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                IsShowPaymentMethod = true;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine($"NO internet access");
                IsBusy = false;
                HandleNoInternet();
            }

        }

        /// <summary>
        /// Any non-null response enables adding a method, even when its body is "null" and the list
        /// ends up empty.
        /// </summary>
        public async void GetAccountDetails()
        {
            
            IsBusy = true;
            CaldazaResponseMessage caldazaResponseMessage = await CaldazaServiceHandler.HttpClientGetAsync(API_PAYMENTSETTINGS, PageTitle);
            if (caldazaResponseMessage != null)
            {
                string ResponseData = await caldazaResponseMessage.HttpResponseMessage.Content.ReadAsStringAsync();
                if (ResponseData != null && ResponseData != "null")
                {
                    AccountDetails = null;
                    // The body must be a JSON array of accounts.
                    AccountDetails = new CustomObservableCollection<AccountDetail>(JsonConvert.DeserializeObject<List<AccountDetail>>(ResponseData));
                    OnPropertyChanged("AccountDetails");
                }
                else
                {
                    AccountDetails = null;
                }
                IsEnableAddMethod = true;
                IsBusy = false;
            }
            else
            {
                IsEnableAddMethod = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Picks the first account that is default and is not the selected one. Example: with A
        /// (default, id 1) and B (id 2), selecting B gives A, while selecting A gives null because
        /// A is excluded. The push is not awaited.
        /// </summary>
        private void LoadPaymentDetails(AccountDetail SelectedAccount)
        {
            DefaultAccountDetail = AccountDetails.Where(x => x.IsDefault == true && x.PaymentMethodId != SelectedAccount.PaymentMethodId).FirstOrDefault();
            Navigation.PushAsync(new PaymentSettingDetailPage(SelectedAccount, DefaultAccountDetail));
        }
        private async void CheckIfPaypalisEnabled()
        {
            IsBusy = true;
            CaldazaResponseMessage caldazaResponseMessage = await CaldazaServiceHandler.HttpClientGetAsync(
                                         API_PAYPALPAYMENTSETTINGS, PageTitle);
            if (caldazaResponseMessage != null)
            {
                string ResponseData = await caldazaResponseMessage.HttpResponseMessage.Content.ReadAsStringAsync();
                if (ResponseData != null && ResponseData != "null")
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                        case Device.iOS:
                            // Quotes are stripped so a JSON string body such as "true" parses;
                            // Convert.ToBoolean accepts true or false in any letter case and
                            // throws on any other text.
                            IsEnablePaypalOption = Convert.ToBoolean(ResponseData.Replace("\"", "").Trim()) ? true : false;
                            break;
                        // On UWP the option is off whatever the server says; platforms other than
                        // the three listed leave IsEnablePaypalOption unchanged.
                        case Device.UWP:
                            IsEnablePaypalOption = false;
                            break;
                    }
                }
                else
                {
                    // A missing value and a failed call both hide the PayPal option.
                    IsEnablePaypalOption = false;
                }
                IsBusy = false;
            }
            else
            {
                IsEnablePaypalOption = false;
                IsBusy = false;

            }
        }
        /// <summary>
        /// Shows the expiry explanation that matches the tapped tag; other tags are ignored.
        /// </summary>
        private void OnTapped_Info(object sender)
        {
            string allRequiredFields = sender.ToString();
            switch (allRequiredFields)
            {
                case "CCExpired":
                    {
                        AlertHandler.Instance.SendMessage(new AlertModel() { Title = "", Message = StringResources.ALERT_CREDIT_CARD_EXPIRED_REASON });
                        break;
                    }
                case "CCExpiresSoon":
                    {
                        AlertHandler.Instance.SendMessage(new AlertModel() { Title = "", Message = StringResources.ALERT_CREDIT_CARD_EXPIRES_SOON_REASON });
                        break;
                    }
            }
        }
    }
}
