/*
 * Handles the hardware back button by swapping the app's main page for the tab page named in the
 * "SelectedMenu" application property. That page is wrapped in a new NavigationPage with its bar
 * hidden. Each tab page is created on first use and cached in this instance's fields.
 */
using System;
using CALDAZA.UI.Mobile.Pages.Tabs;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Pages.Common
{
    public class BaseContentPage : ContentPage
    {
        /// <summary>
        /// These caches belong to each page instance, so separate derived pages each build their
        /// own tab pages.
        /// </summary>
        private MorePage _morePage;
        private NotificationPage _notificationPage;
        private ClaimsPage _claimsPage;
        private HealthPage _healthPage;
        public BaseContentPage()
        {
        }
        protected override bool OnBackButtonPressed()
        {
            // With no stored selection, the press is consumed and the screen stays as it is.
            if (!Application.Current.Properties.ContainsKey("SelectedMenu"))
            {
                return true;
            }
            // A value matching no case changes nothing, but the press is still consumed.
            switch (System.Convert.ToString(Application.Current.Properties["SelectedMenu"]))
            {
                case "Notification":
                    if (_notificationPage == null)
                    {
                        _notificationPage = new NotificationPage();
                    }
                    NavigationPage.SetHasNavigationBar(_notificationPage, false);
                    // Assigning MainPage replaces the whole navigation stack instead of popping
                    // back one page.
                    Application.Current.MainPage = new NavigationPage(_notificationPage);
                    break;
                case "More":
                    if (_morePage == null)
                    {
                        _morePage = new MorePage();
                    }
                    NavigationPage.SetHasNavigationBar(_morePage, false);
                    Application.Current.MainPage = new NavigationPage(_morePage);
                    break;
                case "Health":
                    if (_healthPage == null)
                    {
                        _healthPage = new HealthPage();
                    }
                    NavigationPage.SetHasNavigationBar(_healthPage, false);
                    Application.Current.MainPage = new NavigationPage(_healthPage);
                    break;
                case "Claims":
                    if (_claimsPage == null)
                    {
                        _claimsPage = new ClaimsPage();
                    }
                    NavigationPage.SetHasNavigationBar(_claimsPage, false);
                    Application.Current.MainPage = new NavigationPage(_claimsPage);
                    break;
            }
            // Returning true in every path stops the default back behaviour from ever running.
            return true;
        }
    }
}
