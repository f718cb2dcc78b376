/*
 * Hosts a master-detail shell whose detail pane is replaced according to a string tag passed to
 * its single tap command. The constructor opens EligibilityPage and leaves the menu closed.
 * "Logout" swaps the whole application main page for Login instead of changing the detail pane.
 * Tags that nothing matches leave the current page in place.
 */
using Xamarin.Forms;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Pages;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Pages.Authentication;
using Newtonsoft.Json;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.PageModels
{
    class MenuPageModel : MasterDetailPage
    {
        INavigation _navigation;
        private ICommand tapCommand;

        public MenuPageModel(INavigation navigation)
        {
            _navigation = navigation;
            // OnTapped gets the command parameter, so views bind to TapCommand and pass the menu
            // item's tag string as CommandParameter.
            tapCommand = new Command(OnTapped);
            //Setting the default page to EligibilityPage
            Detail = new NavigationPage(new Pages.Tabs.EligibilityPage());
            IsPresented = false;
        }
        public ICommand TapCommand
        {
            get { return tapCommand; }
        }

        /// <summary>
        /// The parameter must not be null because ToString is called on it, and tags are compared
        /// case-sensitively. Every navigation branch wraps a new page in a NavigationPage and sets
        /// IsPresented to false so the menu closes after the choice.
        /// </summary>
        void OnTapped(object s)
        {
            // "Settings" and "Avatar" both open EligibilityPage here, and because neither matches
            // a switch case, the switch that follows leaves that page as it is.
            if (s.ToString() == "Settings")
            {
                Detail = new NavigationPage(new Pages.Tabs.EligibilityPage());
                IsPresented = false;
            }

            if (s.ToString() == "Avatar")
            {
                Detail = new NavigationPage(new Pages.Tabs.EligibilityPage());
                IsPresented = false;
            }
            switch (s.ToString())
            {
                case "Claims":
                    Detail = new NavigationPage(new Pages.Tabs.ClaimsPage());
                    IsPresented = false;
                    break;

                case "Pension":
                    Detail = new NavigationPage(new Pages.Tabs.PensionPage());
                    IsPresented = false;
                    break;

                case "Eligibility":
                    Detail = new NavigationPage(new Pages.Tabs.EligibilityPage());
                    IsPresented = false;
                    break;

                case "Notification":
                    Detail = new NavigationPage(new Pages.Tabs.NotificationPage());
                    IsPresented = false;
                    break;
                case "More":
				    Detail = new NavigationPage(new Pages.Tabs.MorePage());
				    IsPresented = false;
                    break;
                // Logout does not touch Detail or IsPresented, because replacing
                // Application.Current.MainPage takes this shell off screen.
                case "Logout":
                    Application.Current.MainPage = new CALDAZA.UI.Mobile.Pages.Authentication.Login(null);
                    break;
            }

        }       
      
    }
}
