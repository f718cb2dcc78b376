using System.Windows.Input;
using CALDAZA.UI.Mobile.PageModels.Common;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    /// The page of one mailbox message (inbox or trash): its header, announcements and mailbox badge.
    /// </summary>
    public class MailboxDetailPageModel : BasePageModel
    {
        private bool _loaded;

        public MailboxDetailPageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.NavigationPageTitle = "Mailbox";
            this.SetTabIcons("Mailbox");
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            this.Loaded = true;
        }

        public bool Loaded { get => this._loaded; set { this._loaded = value; this.OnPropertyChanged("Loaded"); } }

        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        /// <summary>
        /// Keeps the mailbox badge up to date while the page is shown.
        /// </summary>
        public void SubscribeMailNotification()
        {
            this.SubscribeMailboxNotification();
        }
    }
}
