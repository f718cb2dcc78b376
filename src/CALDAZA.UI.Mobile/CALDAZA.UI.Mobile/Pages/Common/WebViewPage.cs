using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Pages.Common
{
    public class WebViewPage : ContentPage
    {
        public WebViewPage(string url)
        {
            var WebView = new WebView
            {
                Source = url
            };
            WebView.Navigating += WebView_Navigating;
            Content = WebView;
        }

        public void WebView_Navigating(object sender, WebNavigatingEventArgs args)
        {
            args.Cancel = true;
        }
    }
}
