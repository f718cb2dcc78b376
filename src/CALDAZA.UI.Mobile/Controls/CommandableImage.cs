/*
 * Makes an image tappable: a tap gesture added in the constructor runs the bound command with the
 * bound parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// An image that runs <see cref="Command"/> with <see cref="CommandParameter"/> when tapped.
    /// </summary>
    public class CommandableImage : Image
    {
        /// <summary>
        /// These are bindable so that Command and CommandParameter can be bound from XAML or set in
        /// code, like other image properties.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(CommandableImage), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(CommandableImage), null);

        public CommandableImage()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // A tap does nothing when there is no command or when CanExecute returns false for
                // the current parameter.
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
