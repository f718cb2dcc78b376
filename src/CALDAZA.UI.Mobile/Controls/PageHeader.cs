/*
 * Draws the header in code and sends taps to the page model's bound MenuCommand or, when none is
 * bound, to BasePageModel.OnMenuTap. The header finds its page by walking up Parent links. It uses
 * that page to decide when Back shows, to pop the navigation stack and to present the menu as an
 * action sheet. The menu's entries come from the page model's role menus, with duplicates removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The header of the signed-in pages: back, the page's title, home, the mailbox with its unread count and the menu.
    /// Home, Mailbox and the menu's entries go through the page model's MenuCommand with the entry's name.
    /// </summary>
    public class PageHeader : ContentView
    {
        public static readonly BindableProperty MenuCommandProperty = BindableProperty.Create("MenuCommand", typeof(ICommand), typeof(PageHeader), null);

        private readonly Label _backLabel;
        private Page _page;

        public PageHeader()
        {
            // Binds by path to the BindingContext's MenuCommand, so the property follows the page
            // model and changes with it.
            this.SetBinding(MenuCommandProperty, "MenuCommand");
            this._backLabel = CreateLink("< Back", () => this.OnBack());
            // Stays hidden until the owning page appears and its navigation stack is known.
            this._backLabel.IsVisible = false;

            var titleLabel = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
            titleLabel.SetBinding(Label.TextProperty, "NavigationPageTitle");

            var homeLabel = CreateLink("Home", () => this.OnMenu("Home"));
            homeLabel.SetBinding(IsVisibleProperty, "ShowHomeButton");

            var mailboxLabel = CreateLink("Mailbox", () => this.OnMenu("Mailbox"));
            var unreadLabel = new Label { TextColor = Color.White, BackgroundColor = Color.Red, VerticalOptions = LayoutOptions.Center };
            unreadLabel.SetBinding(Label.TextProperty, "UnreadMailCount");
            unreadLabel.SetBinding(IsVisibleProperty, "HasUnreadMail");

            var menuLabel = CreateLink("Menu", () => this.OnShowMenu());

            this.Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#326295"),
                Padding = new Thickness(10, 8),
                Spacing = 12,
                Children = { this._backLabel, titleLabel, homeLabel, mailboxLabel, unreadLabel, menuLabel }
            };
        }

        /// <summary>
        /// The page model's MenuCommand, which opens the page of a menu entry.
        /// </summary>
        public ICommand MenuCommand { get => (ICommand)this.GetValue(MenuCommandProperty); set => this.SetValue(MenuCommandProperty, value); }

        private static Label CreateLink(string text, System.Action tapped)
        {
            var label = new Label { Text = text, TextColor = Color.White, VerticalOptions = LayoutOptions.Center };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => tapped();
            label.GestureRecognizers.Add(tap);
            return label;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Page page = this.FindPage();
            // The page is hooked only once, so later context changes inside the same page don't
            // add another handler. If no page is found yet, nothing is hooked until a later change
            // finds one.
            if (page != null && page != this._page)
            {
                this._page = page;
                // Checked on each appearance because the stack can grow or shrink between visits.
                // Back shows only when there is a page to return to.
                page.Appearing += (sender, e) => this._backLabel.IsVisible = page.Navigation.NavigationStack.Count > 1;
            }
        }

        private Page FindPage()
        {
            Element element = this.Parent;
            // Stops at the first ancestor that is a Page, and returns null if the header isn't
            // inside one.
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }
            return element as Page;
        }

        private async void OnBack()
        {
            Page page = this.FindPage();
            // Pops only when a page lies below this one, so the root page is never popped.
            if (page != null && page.Navigation.NavigationStack.Count > 1)
            {
                await page.Navigation.PopAsync();
            }
        }

        private void OnMenu(string entry)
        {
            // Home and Mailbox taps and menu choices all come here, with the entry's text as the
            // parameter.
            if (this.MenuCommand != null)
            {
                this.MenuCommand.Execute(entry);
            }
            else
            {
                (this.BindingContext as BasePageModel)?.OnMenuTap(entry);
            }
        }

        /// <summary>
        /// Lets the member pick an area of the app: the entries of their roles' menus, the mailbox and sign-out.
        /// </summary>
        private async void OnShowMenu()
        {
            var model = this.BindingContext as BasePageModel;
            var entries = new List<string> { "Home" };
            if (model != null && model.IsParticipant)
            {
                entries.AddRange(PrimaryMenu.Entries);
            }
            if (model != null && model.IsDependent)
            {
                entries.AddRange(DependantMenu.Entries);
            }
            if (model != null && model.IsBeneficiary)
            {
                entries.AddRange(BeneficiaryMenu.Entries);
            }
            entries.Add("Mailbox");
            entries.Add("Logout");
            // Distinct keeps each name in its first place. Example: a member who is both a
            // dependent and a beneficiary, but not a participant, gets Home, Eligibility, Health,
            // Premiums, Notifications, More, Claims, Pension, Mailbox, Logout.
            string[] buttons = entries.Distinct().ToArray();
            Page page = this.FindPage();
            // Without a page, no sheet is shown and the choice stays null.
            string choice = page == null ? null : await page.DisplayActionSheet("Menu", "Cancel", null, buttons);
            // Cancel, a dismissed sheet or a null choice matches no button and is ignored.
            if (buttons.Contains(choice))
            {
                this.OnMenu(choice);
            }
        }
    }
}
