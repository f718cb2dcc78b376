using System;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A web view whose page can call back into the app: the platform shows the page at <see cref="Uri"/> and,
    /// when the page calls <c>invokeCSharpAction(data)</c>, hands <c>data</c> to <see cref="InvokeAction"/>.
    /// </summary>
    public class HybridWebView : View
    {
        private Action<string> _action;

        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(HybridWebView), default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void RegisterAction(Action<string> callback)
        {
            this._action = callback;
        }

        public void InvokeAction(string data)
        {
            if (this._action == null || data == null)
                return;
            this._action.Invoke(data);
        }
    }
}
