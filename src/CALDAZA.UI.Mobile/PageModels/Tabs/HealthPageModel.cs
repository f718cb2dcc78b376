/*
 * Builds the Health tab's menu and opens the page of a tapped entry. The constructor shows Claims
 * alone; ShowMP3Menu later reads the server's configuration list, finds the SHOW_MP3_MENU entry,
 * parses its CurrentSetting JSON and rebuilds the menu with Referrals and MP3 Network as its flags
 * say. Taps arrive through the SelectedMenuItem setter, which forwards the entry's name to
 * OnMenuTap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    /// The Health menu: Claims, and Referrals and MP3 Network when the SHOW_MP3_MENU setting offers them.
    /// </summary>
    public class HealthPageModel : BasePageModel
    {
        private bool _loaded;
        private List<MoreMenuModel> _healthPageSource;
        private MoreMenuModel _selectedMenuItem;

        public HealthPageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.NavigationPageTitle = "Health";
            this.SetTabIcons("Health");
            // Records Health as the selected menu in the application's properties dictionary.
            Application.Current.Properties["SelectedMenu"] = "Health";
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            // Claims only, so the tab has a list before ShowMP3Menu gets the configuration.
            this.LoadMenus(false, false);
            this.Loaded = true;
        }

        public bool Loaded { get => this._loaded; set { this._loaded = value; this.OnPropertyChanged("Loaded"); } }

        public List<MoreMenuModel> HealthPageSource { get => this._healthPageSource; set { this._healthPageSource = value; this.OnPropertyChanged("HealthPageSource"); } }

        /// <summary>
        /// The tapped menu entry: opens its page.
        /// </summary>
        public MoreMenuModel SelectedMenuItem
        {
            get => this._selectedMenuItem;
            set
            {
                this._selectedMenuItem = value;
                this.OnPropertyChanged("SelectedMenuItem");
                // Clearing the selection sets null, which opens nothing.
                if (value != null)
                {
                    // The entry's name, e.g. "MP3 Network", is what OnMenuTap receives.
                    this.OnMenuTap(value.MenuName);
                }
            }
        }

        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        /// <summary>
        /// Adds the Referrals and MP3 Network entries when the SHOW_MP3_MENU configuration setting turns them on.
        /// </summary>
        public async Task ShowMP3Menu()
        {
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration", StringResources.MENU_HEALTH_TEXT);
            // With no response the current menu is left as it is.
            if (response != null)
            {
                string result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                ConfigurationModel configuration = JsonConvert.DeserializeObject<List<ConfigurationModel>>(result).FirstOrDefault((setting) => setting.Code == "SHOW_MP3_MENU");
                // CurrentSetting holds JSON and is trimmed before parsing; a missing entry or
                // empty setting gives null.
                MP3MenuSetting setting = configuration != null && !string.IsNullOrEmpty(configuration.CurrentSetting)
                    ? JsonConvert.DeserializeObject<MP3MenuSetting>(configuration.CurrentSetting.Trim())
                    : null;
                // A null setting turns both extra entries off, leaving Claims only.
                this.LoadMenus(setting != null && setting.referral, setting != null && setting.mp3network);
            }
            this.IsBusy = false;
        }

        private void LoadMenus(bool showReferrals, bool showMP3Network)
        {
            // Claims is always first, so the list is never empty and Last() below always has an
            // entry.
            var menus = new List<MoreMenuModel> { new MoreMenuModel { MenuIcon = ImageConstants.IcStatements, MenuName = "Claims", isShowline = true } };
            if (showReferrals)
            {
                menus.Add(new MoreMenuModel { MenuIcon = ImageConstants.User, MenuName = "Referrals", isShowline = true });
            }
            if (showMP3Network)
            {
                menus.Add(new MoreMenuModel { MenuIcon = ImageConstants.Help, MenuName = "MP3 Network", isShowline = true });
            }
            // Only the last entry drops its line and gets the separator: with referrals only,
            // Claims keeps its line and Referrals gets the separator.
            menus.Last().isShowline = false;
            menus.Last().isShowSperator = true;
            // A new list is assigned so the property change reaches the view.
            this.HealthPageSource = menus;
        }
    }
}
