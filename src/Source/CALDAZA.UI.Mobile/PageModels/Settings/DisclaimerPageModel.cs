/*
 * Backs the disclaimer screen. GetDisclaimer fetches the disclaimer body from the service and
 * wraps it in html and body tags into HtmlString for the view to render. LinkCommand maps "Terms"
 * and "Privacy" to URLs from ApplicationConfig and opens them with the device.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using CALDAZA.UI.Mobile.Models;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    public class DisclaimerPageModel : BasePageModel
    {
        private bool _loaded;

        public string HtmlString
        {
            get
            {
                return _HtmlString;
            }
            set
            {
                // Notifies only on an actual change, so storing identical markup does not make the
                // view reload it.
                if (_HtmlString != value)
                {
                    _HtmlString = value;
                    OnPropertyChanged(nameof(HtmlString));
                }
            }
        }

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


        public ICommand LinkCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        /// <summary>
        /// Starts as an empty html document so the view has valid markup before GetDisclaimer
        /// completes.
        /// </summary>
        private string _HtmlString { get; set; } = "<html><body></body></html>";

        public DisclaimerPageModel(INavigation navigation)
        {
            NavigationPageTitle = "Disclaimer";
            Navigation = navigation;
            LinkCommand = new Command(OpenLink);
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            this.Loaded = true;

        }

        /// <summary>
        /// The response body is placed between the wrapper tags as returned. A null response leaves
        /// HtmlString at its previous value and only clears IsBusy.
        /// </summary>
        public async Task GetDisclaimer()
        {
            this.IsBusy = true;
            var apiResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Cached/Disclaimer", StringResources.ALERT_TITLE_FAQ);
            if (apiResponse != null)
            {
                var responseContent = await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                this.IsBusy = false;
                HtmlString = "<html><body>" + responseContent + "</body></html>";
            }
            else
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Static because it reads no instance state. Parameters other than "Terms" and "Privacy"
        /// are ignored, and a null parameter throws on ToString.
        /// </summary>
        private static void OpenLink(object obj)
        {
            string action = obj.ToString();
            switch (action)
            {
                case "Terms":
                    TermsClicked();
                    break;
                case "Privacy":
                    PrivacyClicked();
                    break;
                default:
                    break;
            }
        }

        private static void TermsClicked()
        {
            Device.OpenUri(new Uri(ApplicationConfig.TermsConditionsUrl));
        }
        private static void PrivacyClicked()
        {
            Device.OpenUri(new Uri(ApplicationConfig.PrivacyUrl));
        }


    }
}
