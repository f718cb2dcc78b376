/*
 * Declares a contract for tracking pages, categorized events, and exception messages flagged fatal
 * or not.
 */
using CALDAZA.UI.Mobile.Models;

namespace CALDAZA.UI.Mobile.Services
{
    public interface IGAService
    {
        void TrackAppPage(string PageNameToTrack);
        void TrackAppEvent(string GAEventCategory, string EventToTrack);
        void TrackAppException(string ExceptionMessageToTrack, bool isFatalException);
    }

}
