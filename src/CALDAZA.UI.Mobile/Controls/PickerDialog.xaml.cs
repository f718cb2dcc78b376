/*
 * Shows a list panel and, when an item is tapped, hides itself and passes that item to the picker
 * given to its constructor; dismissing only hides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Controls
{
    public partial class PickerDialog : StackLayout
    {
        
       CustomPicker CustomPicker { get; }

       IList _itemSource;

        public new IList ItemSource
        {
            get => _itemSource;
            
            set
            {
                // Compares references, so assigning the same list instance again does not rebind
                // the list view.
                if (_itemSource != value)
                {
                    _itemSource = value;
                    listview.ItemsSource = _itemSource;
                }
            }
        }

        public PickerDialog(CustomPicker customPicker, IList source)
        {
            InitializeComponent();
            CustomPicker = customPicker;
            listview.ItemsSource = source;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the list's selection below raises this handler again with null, which this
            // check ignores; clearing also lets the same item be picked again.
            if (e.SelectedItem != null)
            {
                IsVisible = false;
                CustomPicker.SelectedItem = e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Hides the panel and leaves the picker's selection unchanged.
        /// </summary>
        void OnDismissDialog(object sender, System.EventArgs e)
        {
            IsVisible = false;
        }
    }

}
