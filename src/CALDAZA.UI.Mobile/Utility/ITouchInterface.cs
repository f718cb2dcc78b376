/*
 * Declares one query returning the time of the last touch.
 */
using System;

namespace CALDAZA.UI.Mobile.Utility
{
    public interface ITouchInterface
    {
        DateTime lastTouchTime();
    }
}
