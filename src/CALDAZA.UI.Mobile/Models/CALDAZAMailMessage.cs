/*
 * Represents a mailbox message whose read state drives three display properties. Setting IsRead
 * raises change notifications for itself and for the colours and icon derived from it, so bound
 * rows restyle at once. The derived properties and the per-message CheckBox are marked JsonIgnore,
 * which keeps them out of JSON serialization.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A message in the member's mailbox.
    /// </summary>
    public class CALDAZAMailMessage : INotifyPropertyChanged
    {
        private bool _isRead;

        public event PropertyChangedEventHandler PropertyChanged;

        public CALDAZAMailMessage()
        {
            // Each message gets its own CheckBox when it is constructed, so a list of messages
            // holds one control per message.
            this.Checkbox = new CheckBox();
        }

        public int MailId { get; set; }
        public DateTime MailDate { get; set; }
        public string MailSubject { get; set; }
        public string MailShortSubject { get; set; }
        public string ShortBodyDescription { get; set; }
        public string MailBody { get; set; }
        public bool IsHighImportance { get; set; }

        public bool IsRead
        {
            get { return this._isRead; }
            set
            {
                this._isRead = value;
                this.OnPropertyChanged("IsRead");
                // These strings must match the derived property names below exactly. If a property
                // is renamed without updating its string, its bindings go stale.
                this.OnPropertyChanged("IsReadColor");
                this.OnPropertyChanged("IsReadBodyMessageColor");
                this.OnPropertyChanged("IsReadImageSource");
            }
        }

        [JsonIgnore]
        public CheckBox Checkbox { get; set; }

        [JsonIgnore]
        public Color IsReadColor
        {
            // Read messages show grey and unread ones black.
            get { return this.IsRead ? Color.Gray : Color.Black; }
        }

        [JsonIgnore]
        public Color IsReadBodyMessageColor
        {
            // The body text of unread messages uses its own hex colour instead of black.
            get { return this.IsRead ? Color.Gray : Color.FromHex("#525C6D"); }
        }

        [JsonIgnore]
        public ImageSource IsReadImageSource
        {
            // Relies on the implicit string-to-ImageSource conversion of ImageConstants' file
            // names.
            get { return this.IsRead ? ImageConstants.IsReadMailboxIcon : ImageConstants.IsUnReadMailboxIcon; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
