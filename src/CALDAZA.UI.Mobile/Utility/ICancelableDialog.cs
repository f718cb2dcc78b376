/*
 * Declares showing a titled dialog with two button labels, and dismissing it.
 */
namespace CALDAZA.UI.Mobile.Utility
{
    public interface ICancelableDialog
    {
        void ShowDialog(string title, string message, string yesBtnTitle, string noBtnTitle);
        void DismissDialog();

    }
}
