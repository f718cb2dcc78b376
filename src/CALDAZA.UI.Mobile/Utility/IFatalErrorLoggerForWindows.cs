/*
 * Offers the same two operations as IFatalErrorLogger, but reading the error returns a Task.
 */
using CALDAZA.UI.Mobile.Utility;
using System.Threading.Tasks;

namespace CALDAZA.UI.Mobile.Utility
{
    public interface IFatalErrorLoggerForWindows
    {
        Task<string> getLastFatalError();
        void deleteLastLogFile();
    }
}
