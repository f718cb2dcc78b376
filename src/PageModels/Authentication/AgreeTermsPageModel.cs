/*
 * Backs the terms-agreement screen with four bindable commands. Two of them open the configured
 * terms and privacy URLs outside the app. Agreeing replaces the app's root page with a navigation
 * stack that starts at the next signup page. Disagreeing replaces the root page with the login
 * page.
 */
using System;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Pages.Authentication;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    class AgreeTermsPageModel
    {
        public ICommand TermsCommand { set; get; }
        public ICommand PrivacyPolicyCommand { set; get; }
        public ICommand AgreeCommand { set; get; }
        public ICommand DisagreeCommand { set; get; }
        public AgreeTermsPageModel()
        {
            TermsCommand = new Command(OnTermsClicked);
            PrivacyPolicyCommand = new Command(OnPrivacyClicked);
            AgreeCommand = new Command(OnAgreeClicked);
            DisagreeCommand = new Command(OnDisagreeClicked);
        }

        void OnTermsClicked()
        {
            Device.OpenUri(new Uri(ApplicationConfig.TermsConditionsUrl));
        }
        void OnPrivacyClicked()
        {
            Device.OpenUri(new Uri(ApplicationConfig.PrivacyUrl));
        }
        void OnAgreeClicked()
        {
            // Wrapped in a NavigationPage so the following signup pages can push and pop.
            // Replacing MainPage discards this screen, so going back does not return here.
            Application.Current.MainPage = new NavigationPage(new Pages.Authentication.SignupNext());
        }
        void OnDisagreeClicked()
        {
            Application.Current.MainPage = new Pages.Authentication.Login(null);
        }
    }
}
