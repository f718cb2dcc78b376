// Part of the Xamarin.Forms stand-in: commands and gesture recognizers.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { this._execute = execute ?? throw new ArgumentNullException(nameof(execute)); }

        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            this._canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// Handlers are held as ordinary strong references in this stub, unlike Xamarin.Forms,
        /// whose Command keeps CanExecuteChanged subscribers through a weak event manager.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => this._canExecute == null || this._canExecute(parameter);

        public void Execute(object parameter) => this._execute(parameter);

        public void ChangeCanExecute() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
        internal GestureRecognizer() { }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { this.Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create("NumberOfTapsRequired", typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command { get => (ICommand)this.GetValue(CommandProperty); set => this.SetValue(CommandProperty, value); }
        public object CommandParameter { get => this.GetValue(CommandParameterProperty); set => this.SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)this.GetValue(NumberOfTapsRequiredProperty); set => this.SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        /// <summary>Platform hook, as on a tap of <paramref name="sender"/>: runs Command (if it can execute) and raises Tapped.</summary>
        public void SendTapped(View sender) => this.SendTappedCore(sender);

        /// <summary>Platform hook, as on a tap of a Span.</summary>
        public void SendTapped(GestureElement sender) => this.SendTappedCore(sender);

        void SendTappedCore(object sender)
        {
            var command = this.Command;
            var parameter = this.CommandParameter;
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
            this.Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }
}
