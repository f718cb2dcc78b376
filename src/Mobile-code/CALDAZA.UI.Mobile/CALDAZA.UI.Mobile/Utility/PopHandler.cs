/*
 * Returns to an earlier page by removing the pages between it and the current page, then popping
 * the current one.
 */
using System;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Utility
{
    public static class PopHandler
    {

        public static void PopUntilDestination(INavigation Navigation,Type DestinationPage)
        {
            // The scan runs from just below the current page down to index 1, and index 0 is never
            // checked. For Root, A, Dest, B, C, Current it gives count 2 and index 3. Removing
            // index 3 twice drops B and then C, and PopAsync shows Dest. With no match, everything
            // above Root is removed.
            int count = 0;
            int PopByTwoNavigationStack = 0;
            for (int Stack = Navigation.NavigationStack.Count - 2; Stack > 0; Stack--)
            {
                if (Navigation.NavigationStack[Stack].GetType().Equals(DestinationPage))
                    break;
                PopByTwoNavigationStack = Stack;
                count += 1;
            }

            for (int Pages = 0; Pages < count; Pages++)
                Navigation.RemovePage(Navigation.NavigationStack[PopByTwoNavigationStack]);
            Navigation.PopAsync();
        }
    }
}
