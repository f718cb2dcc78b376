/*
 * Groups mailbox messages under a header that can collapse. The header text and arrow icon are
 * read-only values derived from Title, Expanded and MailMessageCount.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A group of mailbox messages under a collapsible header.
    /// </summary>
    public class MailMessageGroup : ObservableCollection<CALDAZAMailMessage>
    {
        public MailMessageGroup(string title, bool expanded)
        {
            this.Title = title;
            this.Expanded = expanded;
        }

        public string Title { get; set; }
        public bool Expanded { get; set; }
        /// <summary>
        /// Stored separately from the collection's Count, so the header shows whatever number is
        /// set here. For example, Title "Inbox" with 3 gives "Inbox (3)".
        /// </summary>
        public int MailMessageCount { get; set; }

        public string Key
        {
            get { return this.Title; }
        }

        public string TitleWithItemCount
        {
            get { return string.Format("{0} ({1})", this.Title, this.MailMessageCount); }
        }

        public ImageSource StateIcon
        {
            get { return this.Expanded ? ImageConstants.UpArrow : ImageConstants.DownArrow; }
        }
    }
}
