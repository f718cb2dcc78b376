/*
 * Makes a label tappable like a button: a tap gesture added at construction runs the bound command
 * with the bound parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A label that runs <see cref="Command"/> with <see cref="CommandParameter"/> when tapped.
    /// </summary>
    public class BindableButtonLabel : Label
    {
        /// <summary>
        /// These are declared as bindable properties so that XAML or code can bind Command and
        /// CommandParameter to a page model.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(BindableButtonLabel), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(BindableButtonLabel), null);

        public BindableButtonLabel()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // Nothing happens when no command is set or when CanExecute rejects the current
                // parameter. The same CommandParameter value is passed to both calls.
                if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
                    this.Command.Execute(this.CommandParameter);
            };
            this.GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
