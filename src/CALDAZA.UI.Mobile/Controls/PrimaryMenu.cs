using System.Collections.Generic;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The Home page's menu for a participant: one button per area, through the page model's MenuCommand.
    /// </summary>
    public class PrimaryMenu : ContentView
    {
        public static readonly string[] Entries = { "Eligibility", "Health", "Pension", "Work History", "Premiums", "Notifications", "More" };

        public PrimaryMenu()
        {
            this.Content = CreateMenu(Entries);
        }

        /// <summary>
        /// A column of buttons, each executing MenuCommand with its entry's name.
        /// </summary>
        internal static View CreateMenu(IEnumerable<string> entries)
        {
            var menu = new StackLayout { Spacing = 10 };
            foreach (string entry in entries)
            {
                var button = new Button { Text = entry, CommandParameter = entry, BackgroundColor = Color.White, TextColor = Color.FromHex("#326295"), HeightRequest = 50 };
                button.SetBinding(Button.CommandProperty, "MenuCommand");
                menu.Children.Add(button);
            }
            return menu;
        }
    }
}
