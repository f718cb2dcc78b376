using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    /// <summary>
    /// Need Help: the help questions and answers, searchable, before sign-in (from Login) or after it (from More).
    /// </summary>
    public class NeedHelpPageModel : BasePageModel
    {
        private bool _helpVisibility;
        private bool _loaded;
        private string _searchText;
        private bool _noResultFound;
        private List<FaqModel> _allHelp = new List<FaqModel>();
        private ObservableCollection<FaqModel> _helpList;

        /// <summary>
        /// True before sign-in: the page shows its own back bar instead of the page header, and Back returns to Login.
        /// </summary>
        public bool HelpVisibility { get => this._helpVisibility; set { this._helpVisibility = value; this.OnPropertyChanged("HelpVisibility"); } }

        public bool Loaded { get => this._loaded; set { this._loaded = value; this.OnPropertyChanged("Loaded"); } }

        public string SearchText { get => this._searchText; set { this._searchText = value; this.OnPropertyChanged("SearchText"); } }

        public bool NoResultFound { get => this._noResultFound; set { this._noResultFound = value; this.OnPropertyChanged("NoResultFound"); } }

        public ObservableCollection<FaqModel> HelpList { get => this._helpList; set { this._helpList = value; this.OnPropertyChanged("HelpList"); } }

        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        /// <param name="visibility">true when opened by a signed-in member (the page header is shown).</param>
        public NeedHelpPageModel(bool visibility)
        {
            this.HelpVisibility = !visibility;
            this.NavigationPageTitle = "Help";
            this.PageTitle = StringResources.ALERT_TITLE_NEEDHELP;
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            this.HelpList = new ObservableCollection<FaqModel>();
            this.IsBusy = false;
            this.Loaded = true;
        }

        /// <summary>
        /// Loads the help questions and answers.
        /// </summary>
        public async Task GetHelp()
        {
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Cached/NeedHelp", StringResources.ALERT_TITLE_NEEDHELP);
            if (response != null)
            {
                this._allHelp = JsonConvert.DeserializeObject<List<FaqModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new List<FaqModel>();
                this.OnNeedHelpSearch();
            }
            this.IsBusy = false;
        }

        /// <summary>
        /// Shows the questions whose question or answer holds the search text.
        /// </summary>
        public void OnNeedHelpSearch()
        {
            string search = this.SearchText?.Trim().ToLowerInvariant();
            this.HelpList = new ObservableCollection<FaqModel>(string.IsNullOrEmpty(search)
                ? this._allHelp
                : this._allHelp.Where(x => (x.Question ?? string.Empty).ToLowerInvariant().Contains(search) || (x.Answer ?? string.Empty).ToLowerInvariant().Contains(search)));
            this.NoResultFound = this.HelpList.Count == 0;
        }
    }
}
