/*
 * Declares hooks returning the version name, closing the app and clearing cookies.
 */
namespace CALDAZA.UI.Mobile.Utility
{
    public interface IAppHelper
    {
        string GetAppVersionName();
        void CloseApp();
        void ClearCookies();
    }
}
