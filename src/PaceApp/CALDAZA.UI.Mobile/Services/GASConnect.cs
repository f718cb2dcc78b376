/*
 * Exposes static tracking calls for pages, events and exceptions. Each method body is empty, so
 * every call returns at once and does nothing.
 */
using System;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Services
{
    public class GASConnect
    {
        public static void TrackAppPage(String PageNameToTrack)
        {
        }

        public static void TrackAppEvent(String GAEventCategory, String EventToTrack)
        {
        }

        public static void TrackAppException(String ExceptionMessageToTrack, Boolean isFatalException)
        {
        }
    }
}
