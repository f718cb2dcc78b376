/*
 * View model for the MP3 Network tab. It exposes text, expand and collapse flags, and arrow icons
 * for four sections (About, ProviderList, Pediatric, MP3FAQ) for the page to bind to. Each setter
 * raises OnPropertyChanged so bound views refresh. The constructor wires the commands and the
 * starting icons, and then sets Loaded. LoadHyperLinkSection fills the three text properties from
 * StringResources. OnGetContentLibraryDocument picks between opening a configured URI and
 * GetContentLibraryDocument. PageVisit posts an audit record and, when the post returns a result,
 * stores a "claimsVisit" flag through storageService.
 */
using System;
using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Utility;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Models;
using System.Net.Http;
using Newtonsoft.Json;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    public class MP3NetworkPageModel : BasePageModel
    {
        /// <summary>
        /// Commands the page binds to; the constructor assigns each one to a handler that takes the
        /// command parameter as an object.
        /// </summary>
        public ICommand GetContentLibraryDocumentCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        #region "Properties to hold variable text to be displayed"

        /// <summary>
        /// Starts as an empty string rather than null, so bound labels show nothing until
        /// LoadHyperLinkSection runs.
        /// </summary>
        private string _MP3ServiceDetails = "";

        public string MP3ServiceDetails
        {
            get { return _MP3ServiceDetails; }
            // The string passed to OnPropertyChanged must match the property name exactly, or
            // bound views won't refresh; renaming the property means updating this literal too.
            set { _MP3ServiceDetails = value; OnPropertyChanged("MP3ServiceDetails"); }
        }

        private string _AnthemEmail = "";

        public string AnthemEmail
        {
            get { return _AnthemEmail; }
            set { _AnthemEmail = value; OnPropertyChanged("AnthemEmail"); }
        }

        private string _MP3Email = "";

        public string MP3Email
        {
            get { return _MP3Email; }
            set { _MP3Email = value; OnPropertyChanged("MP3Email"); }
        }

        /// <summary>
        /// Each section has an IsExpanded and an IsExpanding flag. These are plain stored values,
        /// and nothing in this class keeps a pair consistent.
        /// </summary>
        private bool _AboutIsExpanded;

        public bool AboutIsExpanded
        {
            get
            {
                return _AboutIsExpanded;
            }
            set
            {
                _AboutIsExpanded = value;
                OnPropertyChanged("AboutIsExpanded");
            }
        }

        private bool _AboutIsExpanding;

        public bool AboutIsExpanding
        {
            get
            {
                return _AboutIsExpanding;
            }
            set
            {
                _AboutIsExpanding = value;
                OnPropertyChanged("AboutIsExpanding");
            }
        }

        private bool _ProviderListIsExpanded;

        public bool ProviderListIsExpanded
        {
            get
            {
                return _ProviderListIsExpanded;
            }
            set
            {
                _ProviderListIsExpanded = value;
                OnPropertyChanged("ProviderListIsExpanded");
            }
        }

        private bool _ProviderListIsExpanding;

        public bool ProviderListIsExpanding
        {
            get
            {
                return _ProviderListIsExpanding;
            }
            set
            {
                _ProviderListIsExpanding = value;
                OnPropertyChanged("ProviderListIsExpanding");
            }
        }

        private bool _PediatricIsExpanded;

        public bool PediatricIsExpanded
        {
            get
            {
                return _PediatricIsExpanded;
            }
            set
            {
                _PediatricIsExpanded = value;
                OnPropertyChanged("PediatricIsExpanded");
            }
        }

        private bool _PediatricIsExpanding;

        public bool PediatricIsExpanding
        {
            get
            {
                return _PediatricIsExpanding;
            }
            set
            {
                _PediatricIsExpanding = value;
                OnPropertyChanged("PediatricIsExpanding");
            }
        }

        private bool _MP3FAQIsExpanded;

        public bool MP3FAQIsExpanded
        {
            get
            {
                return _MP3FAQIsExpanded;
            }
            set
            {
                _MP3FAQIsExpanded = value;
                OnPropertyChanged("MP3FAQIsExpanded");
            }
        }

        private bool _MP3FAQIsExpanding;

        public bool MP3FAQIsExpanding
        {
            get
            {
                return _MP3FAQIsExpanding;
            }
            set
            {
                _MP3FAQIsExpanding = value;
                OnPropertyChanged("MP3FAQIsExpanding");
            }
        }

        /// <summary>
        /// Set to true as the constructor's last step, once commands and icons are in place.
        /// </summary>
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
        /// Arrow icon shown for each section's state; the constructor gives ProviderList, Pediatric
        /// and MP3FAQ the down arrow.
        /// </summary>
        private ImageSource _AboutStateIcon;

        public ImageSource AboutStateIcon
        {
            get { return _AboutStateIcon; }
            set { _AboutStateIcon = value; OnPropertyChanged("AboutStateIcon"); }
        }

        private ImageSource _ProviderListStateIcon;

        public ImageSource ProviderListStateIcon
        {
            get { return _ProviderListStateIcon; }
            set { _ProviderListStateIcon = value; OnPropertyChanged("ProviderListStateIcon"); }
        }

        private ImageSource _PediatricStateIcon;

        public ImageSource PediatricStateIcon
        {
            get { return _PediatricStateIcon; }
            set { _PediatricStateIcon = value; OnPropertyChanged("PediatricStateIcon"); }
        }

        private ImageSource _MP3FAQStateIcon;

        public ImageSource MP3FAQStateIcon
        {
            get { return _MP3FAQStateIcon; }
            set { _MP3FAQStateIcon = value; OnPropertyChanged("MP3FAQStateIcon"); }
        }

        #endregion

        /// <summary>
        /// Created once per instance in the constructor; PageVisit uses it to write the
        /// "claimsVisit" key.
        /// </summary>
        public DataStorageService storageService;

        public MP3NetworkPageModel(INavigation navigation)
        {
            NavigationPageTitle = "MP3 Network";
            Navigation = navigation;
            storageService = new DataStorageService();
            // Each Command wraps a handler with an object parameter, so the page's
            // CommandParameter reaches the handler unchanged.
            GetContentLibraryDocumentCommand = new Command(OnGetContentLibraryDocument);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            //Set Icons for each state - expanded, collapsed, expanding
            ProviderListStateIcon = ImageConstants.IcFilterArrowDown;
            PediatricStateIcon = ImageConstants.IcFilterArrowDown;
            MP3FAQStateIcon = ImageConstants.IcFilterArrowDown;
            // Set last, so anything bound to Loaded sees true only after the commands and icons
            // are assigned.
            Loaded = true;
        }

        /// <summary>
        /// Gets the content library document.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public void OnGetContentLibraryDocument(object sender)
        {
            // The explicit cast throws InvalidCastException for a non-string parameter; a null
            // parameter passes through as null and goes to the else branch.
            var documentCode = (string)sender;
            // The == comparison is exact and case-sensitive. Only "Exer_Urgent_Care" opens the URI
            // from ApplicationConfig, and every other code, including null, goes to
            // GetContentLibraryDocument.
            if (documentCode == "Exer_Urgent_Care")
            {
                Device.OpenUri(new Uri(ApplicationConfig.Exer_Urgent_Care));
            }
            else
            {
                GetContentLibraryDocument(documentCode);
            }
        }

        /// <summary>
        /// Function to load the variable text to be displayed in the page
        /// </summary>
        public void LoadHyperLinkSection()
        {
            // Each assignment raises its own change notification, so bound views update three
            // times, once per property.
            MP3ServiceDetails = StringResources.MP3_NETWORK_MP3_SERVICE_DETAILS;
            AnthemEmail = StringResources.MP3_NETWORK_CUSTOMER_ANTHEM_EMAIL;
            MP3Email = StringResources.MP3_NETWORK_CUSTOMER_MP3_EMAIL;
        }


        public async Task PageVisit()
        {
            // The busy flag is raised before the network call and cleared in both branches below,
            // so the indicator clears whether or not the post returns a result.
            IsBusy = true;
            var pageVisit = new PageVisit()
            {
                VisitType = "MP3 Network",
            };
            // Serializes a PageVisit whose only set field is VisitType and posts it as a JSON body
            // to "/Account/AuditPageVisit", with "Audit Page Visit" passed as the third argument.
            var pageVisitResult = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(pageVisit), "/Account/AuditPageVisit", "Audit Page Visit");
            if (pageVisitResult != null)
            {
                // Delete is awaited before Save, so the key ends up holding the string "true"
                // rather than a boolean.
                await storageService.Delete_Value("claimsVisit");
                //Saving PageVisitValue In Local Storage
                await storageService.Save_Value("claimsVisit", "true");
                IsBusy = false;
            }
            else
            {
                // A null result leaves the stored "claimsVisit" value as it was; only the busy
                // flag is reset.
                IsBusy = false;
            }
        }
    }
}
