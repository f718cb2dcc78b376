using System.Collections.ObjectModel;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The forms of one area (Health, Pension) under its heading.
    /// </summary>
    public class GroupedFormModel : ObservableCollection<FormsModel>
    {
        public GroupedFormModel(string title)
        {
            this.Title = title;
        }

        public string Title { get; set; }
    }
}
