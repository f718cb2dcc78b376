/*
 * Keeps a web view on its starting URL by letting only the first page load go through.
 */
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Pages.Common
{
    public class WebViewPage : ContentPage
    {
        private bool _initialPageLoaded;

        public WebViewPage(string url)
        {
            var WebView = new WebView
            {
                Source = url
            };
            WebView.Navigating += WebView_Navigating;
            WebView.Navigated += (sender, args) => _initialPageLoaded = true;
            Content = WebView;
        }

        public void WebView_Navigating(object sender, WebNavigatingEventArgs args)
        {
            // False until the first Navigated event, so only the initial load proceeds.
            args.Cancel = _initialPageLoaded;
        }
    }
}
