/*
 * Declares the same show and dismiss pair as the other dialog contracts.
 */
namespace CALDAZA.UI.Mobile.Utility
{
    public interface INonCancelableDialog
    {
        void ShowDialog(string title, string message, string yesBtnTitle, string noBtnTitle);
        void DismissDialog();

    }
}
