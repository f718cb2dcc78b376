/*
 * Builds the announcement bar in code from a count given at construction. Every binding path
 * refers to the page model that arrives as the inherited BindingContext, so the view keeps no
 * state of its own. A different count needs a new view.
 */
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The announcement bar at the bottom of a page: a heading that expands or collapses it, and the shown
    /// announcement's title (tap to read it) with previous and next. Bound to the page model's announcement members.
    /// </summary>
    public class AnnouncementCarouselView : ContentView
    {
        public AnnouncementCarouselView(int announcementCount)
        {
            // Example: a count of 1 gives "Announcement", and 3 gives "Announcements (3)".
            var headingLabel = new Label { Text = announcementCount == 1 ? "Announcement" : string.Format("Announcements ({0})", announcementCount), TextColor = Color.White, HorizontalOptions = LayoutOptions.StartAndExpand };
            var stateIcon = new Image { HeightRequest = 15, WidthRequest = 15 };
            stateIcon.SetBinding(Image.SourceProperty, "AnnouncementStateIcon");
            var heading = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 2), Children = { headingLabel, stateIcon } };
            var headingTap = new TapGestureRecognizer();
            // Tapping the heading runs ShowAnnouncementCommand with no parameter. The image beside
            // it follows AnnouncementStateIcon.
            headingTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowAnnouncementCommand");
            heading.GestureRecognizers.Add(headingTap);

            var titleLabel = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            titleLabel.SetBinding(Label.TextProperty, "CurrentAnnouncement.Title");
            var titleTap = new TapGestureRecognizer { CommandParameter = "Show" };
            titleTap.SetBinding(TapGestureRecognizer.CommandProperty, "AnnouncementMessageContentCommand");
            titleLabel.GestureRecognizers.Add(titleTap);

            var body = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0) };
            // Paging arrows and the position text appear only when there is more than one
            // announcement. With one or zero, the body holds just the title.
            if (announcementCount > 1)
            {
                var positionLabel = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.Center };
                positionLabel.SetBinding(Label.TextProperty, "AnnouncementPositionText");
                body.Children.Add(CreateArrow("<", "Previous"));
                body.Children.Add(titleLabel);
                body.Children.Add(positionLabel);
                body.Children.Add(CreateArrow(">", "Next"));
            }
            else
            {
                body.Children.Add(titleLabel);
            }
            // The body row is hidden while AnnouncementIsExpanded is false, which leaves only the
            // heading visible.
            body.SetBinding(IsVisibleProperty, "AnnouncementIsExpanded");

            // Spacing 0 keeps the heading and body together as one band of the same background
            // colour.
            this.Content = new StackLayout { Spacing = 0, BackgroundColor = Color.FromHex("#326295"), Children = { heading, body } };
        }

        /// <summary>
        /// Both arrows use AnnouncementNextPreviousCommand and differ only in their parameter,
        /// "Previous" or "Next".
        /// </summary>
        private static Button CreateArrow(string text, string direction)
        {
            var arrow = new Button { Text = text, CommandParameter = direction, TextColor = Color.White, BackgroundColor = Color.Transparent, WidthRequest = 40 };
            arrow.SetBinding(Button.CommandProperty, "AnnouncementNextPreviousCommand");
            return arrow;
        }
    }
}
