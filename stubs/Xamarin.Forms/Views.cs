// Part of the Xamarin.Forms stand-in: views (Label, Button, Entry, Editor, Image, BoxView, ActivityIndicator, Switch, Picker, DatePicker, WebView).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    static class FontDefaults
    {
        /// <summary>
        /// With no platform services the default size is -1 here; Xamarin.Forms always takes the
        /// Default named size from the platform and throws if Forms.Init has not run.
        /// </summary>
        public static object Size(BindableObject bindable)
            => Device.PlatformServices?.GetNamedSize(NamedSize.Default, bindable.GetType(), false) ?? -1d;

        /// <summary>The obsolete Font property sets family, size and attributes.</summary>
        public static void Apply(BindableObject bindable, Font font, BindableProperty family, BindableProperty size, BindableProperty attributes)
        {
            bindable.SetValue(family, font.FontFamily);
            // With no platform services a font that uses a named size stores its FontSize value
            // instead of the named size; Xamarin.Forms always resolves the named size through the
            // platform.
            bindable.SetValue(size, font.UseNamedSize && Device.PlatformServices != null
                ? Device.GetNamedSize(font.NamedSize, bindable.GetType()) : font.FontSize);
            bindable.SetValue(attributes, font.FontAttributes);
        }
    }

    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), null);
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create("FormattedText", typeof(FormattedString), typeof(Label), null,
            propertyChanged: (b, o, n) => ContentView.Reparent(b, o, n));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), -1d, defaultValueCreator: FontDefaults.Size);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Label), null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label), FontAttributes.None);
        [Obsolete("FontProperty is obsolete as of version 1.3.0. Please use the Font attributes which are on the class itself.")]
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Label), default(Font),
            propertyChanged: (b, o, n) => FontDefaults.Apply(b, (Font)n, FontFamilyProperty, FontSizeProperty, FontAttributesProperty));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        [Obsolete("XAlignProperty is obsolete as of version 2.0.0. Please use HorizontalTextAlignmentProperty instead.")]
        public static readonly BindableProperty XAlignProperty = HorizontalTextAlignmentProperty;
        [Obsolete("YAlignProperty is obsolete as of version 2.0.0. Please use VerticalTextAlignmentProperty instead.")]
        public static readonly BindableProperty YAlignProperty = VerticalTextAlignmentProperty;
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create("LineBreakMode", typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create("MaxLines", typeof(int), typeof(Label), -1);

        public string Text { get => (string)this.GetValue(TextProperty); set => this.SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)this.GetValue(FormattedTextProperty); set => this.SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)this.GetValue(TextColorProperty); set => this.SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)this.GetValue(FontSizeProperty); set => this.SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)this.GetValue(FontFamilyProperty); set => this.SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)this.GetValue(FontAttributesProperty); set => this.SetValue(FontAttributesProperty, value); }
        [Obsolete("Font is obsolete as of version 1.3.0. Please use the Font attributes which are on the class itself.")]
        public Font Font { get => (Font)this.GetValue(FontProperty); set => this.SetValue(FontProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)this.GetValue(HorizontalTextAlignmentProperty); set => this.SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)this.GetValue(VerticalTextAlignmentProperty); set => this.SetValue(VerticalTextAlignmentProperty, value); }
        [Obsolete("XAlign is obsolete as of version 2.0.0. Please use HorizontalTextAlignment instead.")]
        public TextAlignment XAlign { get => this.HorizontalTextAlignment; set => this.HorizontalTextAlignment = value; }
        [Obsolete("YAlign is obsolete as of version 2.0.0. Please use VerticalTextAlignment instead.")]
        public TextAlignment YAlign { get => this.VerticalTextAlignment; set => this.VerticalTextAlignment = value; }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)this.GetValue(LineBreakModeProperty); set => this.SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)this.GetValue(MaxLinesProperty); set => this.SetValue(MaxLinesProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren => this.FormattedText == null ? new Element[0] : new Element[] { this.FormattedText };
    }

    public class GestureElement : Element
    {
        public GestureElement()
        {
            this.GestureRecognizers = new ElementCollection<IGestureRecognizer>(g => { if (g is Element e) e.Parent = this; }, g => { if (g is Element e && e.Parent == this) e.Parent = null; });
        }

        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    [ContentProperty("Text")]
    public class Span : GestureElement
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Span), "");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Span), Color.Default);
        [Obsolete("Foreground is obsolete as of version 3.1.0. Please use the TextColor property instead.")]
        public static readonly BindableProperty ForegroundColorProperty = TextColorProperty;
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(Span), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Span), -1d, defaultValueCreator: FontDefaults.Size);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Span), null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Span), FontAttributes.None);
        [Obsolete("Font is obsolete as of version 1.3.0. Please use the Font properties directly.")]
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Span), default(Font),
            propertyChanged: (b, o, n) => FontDefaults.Apply(b, (Font)n, FontFamilyProperty, FontSizeProperty, FontAttributesProperty));

        public string Text { get => (string)this.GetValue(TextProperty); set => this.SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)this.GetValue(TextColorProperty); set => this.SetValue(TextColorProperty, value); }
        [Obsolete("Foreground is obsolete as of version 3.1.0. Please use the TextColor property instead.")]
        public Color ForegroundColor { get => this.TextColor; set => this.TextColor = value; }
        public double FontSize { get => (double)this.GetValue(FontSizeProperty); set => this.SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)this.GetValue(FontFamilyProperty); set => this.SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)this.GetValue(FontAttributesProperty); set => this.SetValue(FontAttributesProperty, value); }
        [Obsolete("Font is obsolete as of version 1.3.0. Please use the Font properties directly.")]
        public Font Font { get => (Font)this.GetValue(FontProperty); set => this.SetValue(FontProperty, value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public FormattedString()
        {
            this.Spans = new ElementCollection<Span>(s => s.Parent = this, s => { if (s.Parent == this) s.Parent = null; });
        }

        public IList<Span> Spans { get; }

        public override IReadOnlyList<Element> LogicalChildren => this.Spans.ToArray();

        public override string ToString() => string.Concat(this.Spans.Select(s => s.Text));

        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };

        public static explicit operator string(FormattedString formatted) => formatted?.ToString();
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Button), -1d, defaultValueCreator: FontDefaults.Size);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Button), null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Button), FontAttributes.None);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Button), default(Thickness));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Button), null,
            propertyChanging: (b, o, n) => { if (o is ICommand c) c.CanExecuteChanged -= ((Button)b).OnCanExecuteChanged; },
            propertyChanged: (b, o, n) => { if (n is ICommand c) c.CanExecuteChanged += ((Button)b).OnCanExecuteChanged; ((Button)b).OnCanExecuteChanged(b, EventArgs.Empty); });
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(Button), null,
            propertyChanged: (b, o, n) => ((Button)b).OnCanExecuteChanged(b, EventArgs.Empty));

        public string Text { get => (string)this.GetValue(TextProperty); set => this.SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)this.GetValue(TextColorProperty); set => this.SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)this.GetValue(FontSizeProperty); set => this.SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)this.GetValue(FontFamilyProperty); set => this.SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)this.GetValue(FontAttributesProperty); set => this.SetValue(FontAttributesProperty, value); }
        public Thickness Padding { get => (Thickness)this.GetValue(PaddingProperty); set => this.SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)this.GetValue(CommandProperty); set => this.SetValue(CommandProperty, value); }
        public object CommandParameter { get => this.GetValue(CommandParameterProperty); set => this.SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        protected override bool IsEnabledCore => base.IsEnabledCore && (this.Command?.CanExecute(this.CommandParameter) ?? true);

        // As in the Xamarin.Forms the app was written for, the command decides IsEnabled when it is set and whenever
        // it raises CanExecuteChanged: an IsEnabled = false set before does not hold.
        void OnCanExecuteChanged(object sender, EventArgs e) => this.RefreshIsEnabledProperty(true);

        /// <summary>Platform hook, as on a click: runs Command (if it can execute) and raises Clicked.</summary>
        public void SendClicked()
        {
            if (!this.IsEnabled) return;
            var command = this.Command;
            if (command != null && command.CanExecute(this.CommandParameter)) command.Execute(this.CommandParameter);
            this.Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { this.OldTextValue = oldTextValue; this.NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(InputView), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(InputView), Keyboard.Default,
            coerceValue: (b, v) => v ?? Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(InputView), -1d, defaultValueCreator: FontDefaults.Size);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(InputView), null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(InputView), FontAttributes.None);

        internal InputView() { }

        public string Text { get => (string)this.GetValue(TextProperty); set => this.SetValue(TextProperty, value); }
        public string Placeholder { get => (string)this.GetValue(PlaceholderProperty); set => this.SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)this.GetValue(TextColorProperty); set => this.SetValue(TextColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)this.GetValue(KeyboardProperty); set => this.SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)this.GetValue(MaxLengthProperty); set => this.SetValue(MaxLengthProperty, value); }
        public double FontSize { get => (double)this.GetValue(FontSizeProperty); set => this.SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)this.GetValue(FontFamilyProperty); set => this.SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)this.GetValue(FontAttributesProperty); set => this.SetValue(FontAttributesProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(Entry), false);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Entry), TextAlignment.Start);

        public bool IsPassword { get => (bool)this.GetValue(IsPasswordProperty); set => this.SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)this.GetValue(HorizontalTextAlignmentProperty); set => this.SetValue(HorizontalTextAlignmentProperty, value); }

        public event EventHandler Completed;

        /// <summary>Platform hook, as on the keyboard's return key.</summary>
        public void SendCompleted()
        {
            if (this.IsEnabled) this.Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Editor : InputView
    {
        public event EventHandler Completed;

        /// <summary>Platform hook: the editor lost the focus after editing.</summary>
        public void SendCompleted()
        {
            if (this.IsEnabled) this.Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum Aspect { AspectFit, AspectFill, Fill }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null,
            propertyChanged: (b, o, n) => { if (n is ImageSource s) SetInheritedBindingContext(s, b.BindingContext); });
        public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect), typeof(Image), Aspect.AspectFit);

        public ImageSource Source { get => (ImageSource)this.GetValue(SourceProperty); set => this.SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)this.GetValue(AspectProperty); set => this.SetValue(AspectProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(BoxView), Color.Default);

        public Color Color { get => (Color)this.GetValue(ColorProperty); set => this.SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(ActivityIndicator), Color.Default);

        public bool IsRunning { get => (bool)this.GetValue(IsRunningProperty); set => this.SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)this.GetValue(ColorProperty); set => this.SetValue(ColorProperty, value); }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { this.Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

        public bool IsToggled { get => (bool)this.GetValue(IsToggledProperty); set => this.SetValue(IsToggledProperty, value); }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    /// <summary>Items shown from ItemsSource (through ItemDisplayBinding) or Items; SelectedIndex and SelectedItem follow each other.</summary>
    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Picker), default(string));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Picker), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Picker), -1d, defaultValueCreator: FontDefaults.Size);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Min(Math.Max((int)v, -1), ((Picker)b).Items.Count - 1),
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).UpdateSelectedIndex(n));

        BindingBase _itemDisplayBinding;
        bool _resetting;

        public Picker()
        {
            // This list is never locked: Items can be changed while ItemsSource is set, and the
            // next ResetItems overwrites those changes; Xamarin.Forms throws
            // InvalidOperationException on any change to Items while ItemsSource is set.
            var items = new ObservableCollection<string>();
            items.CollectionChanged += (s, e) => { if (!this._resetting) this.SelectedIndex = this.SelectedIndex; };
            this.Items = items;
        }

        public IList<string> Items { get; }
        public string Title { get => (string)this.GetValue(TitleProperty); set => this.SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)this.GetValue(TextColorProperty); set => this.SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)this.GetValue(FontSizeProperty); set => this.SetValue(FontSizeProperty, value); }
        public int SelectedIndex { get => (int)this.GetValue(SelectedIndexProperty); set => this.SetValue(SelectedIndexProperty, value); }
        public IList ItemsSource { get => (IList)this.GetValue(ItemsSourceProperty); set => this.SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => this.GetValue(SelectedItemProperty); set => this.SetValue(SelectedItemProperty, value); }

        public BindingBase ItemDisplayBinding
        {
            get => this._itemDisplayBinding;
            set
            {
                if (this._itemDisplayBinding == value) return;
                this._itemDisplayBinding = value;
                this.ResetItems();
                this.OnPropertyChanged();
            }
        }

        public event EventHandler SelectedIndexChanged;

        string GetDisplayMember(object item)
            => (this._itemDisplayBinding is Binding binding ? binding.Evaluate(item) : item)?.ToString() ?? "";

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= this.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += this.OnCollectionChanged;
            this.ResetItems();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => this.ResetItems();

        void ResetItems()
        {
            if (this.ItemsSource == null) return;
            this._resetting = true;
            try
            {
                this.Items.Clear();
                foreach (var item in this.ItemsSource) this.Items.Add(this.GetDisplayMember(item));
            }
            finally { this._resetting = false; }
            this.UpdateSelectedIndex(this.SelectedItem);
        }

        void OnSelectedIndexChanged()
        {
            int index = this.SelectedIndex;
            this.SelectedItem = index == -1 ? null : this.ItemsSource != null ? this.ItemsSource[index] : this.Items[index];
            this.SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void UpdateSelectedIndex(object selectedItem)
            => this.SelectedIndex = this.ItemsSource != null ? this.ItemsSource.IndexOf(selectedItem) : this.Items.IndexOf(selectedItem as string);
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { this.OldDate = oldDate; this.NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(DatePicker), "d");
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
            coerceValue: (b, v) =>
            {
                var picker = (DatePicker)b;
                var date = ((DateTime)v).Date;
                return date > picker.MaximumDate ? picker.MaximumDate : date < picker.MinimumDate ? picker.MinimumDate : date;
            },
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1),
            validateValue: (b, v) => ((DateTime)v).Date <= ((DatePicker)b).MaximumDate.Date,
            coerceValue: (b, v) =>
            {
                var date = ((DateTime)v).Date;
                var picker = (DatePicker)b;
                if (picker.Date < date) picker.Date = date;
                return date;
            });
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31),
            validateValue: (b, v) => ((DateTime)v).Date >= ((DatePicker)b).MinimumDate.Date,
            coerceValue: (b, v) =>
            {
                var date = ((DateTime)v).Date;
                var picker = (DatePicker)b;
                if (picker.Date > date) picker.Date = date;
                return date;
            });
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(DatePicker), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(DatePicker), -1d, defaultValueCreator: FontDefaults.Size);

        public string Format { get => (string)this.GetValue(FormatProperty); set => this.SetValue(FormatProperty, value); }
        public DateTime Date { get => (DateTime)this.GetValue(DateProperty); set => this.SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)this.GetValue(MinimumDateProperty); set => this.SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)this.GetValue(MaximumDateProperty); set => this.SetValue(MaximumDateProperty, value); }
        public Color TextColor { get => (Color)this.GetValue(TextColorProperty); set => this.SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)this.GetValue(FontSizeProperty); set => this.SetValue(FontSizeProperty, value); }

        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public enum WebNavigationEvent { Back = 1, Forward = 2, NewPage = 3, Refresh = 4 }
    public enum WebNavigationResult { Success = 1, Cancel = 2, Timeout = 3, Failure = 4 }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            this.NavigationEvent = navigationEvent;
            this.Source = source;
            this.Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
        {
            this.Result = result;
        }

        public WebNavigationResult Result { get; }
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(string), typeof(UrlWebViewSource), default(string));

        public string Url { get => (string)this.GetValue(UrlProperty); set => this.SetValue(UrlProperty, value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create("Html", typeof(string), typeof(HtmlWebViewSource), default(string));
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create("BaseUrl", typeof(string), typeof(HtmlWebViewSource), default(string));

        public string Html { get => (string)this.GetValue(HtmlProperty); set => this.SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)this.GetValue(BaseUrlProperty); set => this.SetValue(BaseUrlProperty, value); }
    }

    /// <summary>Shows Source; the platform loads it and reports with SendNavigating/SendNavigated (Source and the source's Html/Url raise PropertyChanged).</summary>
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(WebViewSource), typeof(WebView), default(WebViewSource),
            propertyChanged: (b, o, n) => { if (n is WebViewSource s) SetInheritedBindingContext(s, b.BindingContext); });

        public WebViewSource Source { get => (WebViewSource)this.GetValue(SourceProperty); set => this.SetValue(SourceProperty, value); }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (this.Source != null) SetInheritedBindingContext(this.Source, this.BindingContext);
        }

        /// <summary>Platform hook: a page is about to load; the handlers may set Cancel.</summary>
        public void SendNavigating(WebNavigatingEventArgs args) => this.Navigating?.Invoke(this, args);

        /// <summary>Platform hook: a page has loaded.</summary>
        public void SendNavigated(WebNavigatedEventArgs args) => this.Navigated?.Invoke(this, args);
    }
}
