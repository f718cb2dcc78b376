/*
 * Declares reading the last fatal error as a string and deleting its log file.
 */
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.Utility
{
    public interface IFatalErrorLogger
    {
        string getLastFatalError();
        void deleteLastLogFile();
    }
}
