using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// An observable collection filled from a list the server sent.
    /// </summary>
    public class CustomObservableCollection<T> : ObservableCollection<T>
    {
        public CustomObservableCollection()
        {
        }

        public CustomObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
