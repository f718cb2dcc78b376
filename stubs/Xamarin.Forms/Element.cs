// Part of the Xamarin.Forms stand-in: the element tree (Element, VisualElement, View), resources and dynamic resources, focus.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create("AutomationId", typeof(string), typeof(Element), null);

        static readonly IReadOnlyList<Element> NoChildren = new Element[0];
        readonly List<Element> _children = new List<Element>();
        Element _parent;
        string _styleId;

        /// <summary>Set on a ControlTemplate's root: the page or view whose template it is.</summary>
        internal Element TemplateOwner;

        /// <summary>
        /// In Xamarin.Forms, setting AutomationId a second time throws InvalidOperationException;
        /// this stub lets it be set any number of times.
        /// </summary>
        public string AutomationId { get => (string)this.GetValue(AutomationIdProperty); set => this.SetValue(AutomationIdProperty, value); }

        public string StyleId
        {
            get => this._styleId;
            set { if (this._styleId == value) return; this._styleId = value; this.OnPropertyChanged(); }
        }

        public Element Parent
        {
            get => this._parent;
            set
            {
                if (this._parent == value) return;
                this._parent?._children.Remove(this);
                this._parent = value;
                value?._children.Add(this);
                SetInheritedBindingContext(this, value?.BindingContext);
                this.OnResourcesChanged();
                this.OnParentSet();
                this.OnPropertyChanged();
            }
        }

        /// <summary>Platform hook: the children in display order (layout children, content, a page's applied ControlTemplate, a ListView's header/cells/footer, a ViewCell's View).</summary>
        public virtual IReadOnlyList<Element> LogicalChildren => NoChildren;

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in this._children.ToArray()) SetInheritedBindingContext(child, this.BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>Sets a property from the resource <paramref name="key"/> (looked up from here through the parents to the Application) and keeps it up to date.</summary>
        public void SetDynamicResource(BindableProperty property, string key) => this.SetDynamicResource(property, key, false);

        internal void SetDynamicResource(BindableProperty property, string key, bool fromStyle)
        {
            var slot = this.GetSlot(property, true);
            if (fromStyle && slot.IsSet && !slot.FromStyle) return;
            if (slot.Binding != null) this.RemoveBinding(property);
            slot.DynamicKey = key;
            slot.DynamicFromStyle = fromStyle;
            this.ApplyDynamicResource(property, slot);
        }

        void ApplyDynamicResource(BindableProperty property, Slot slot)
        {
            if (!this.TryGetResource(slot.DynamicKey, out var value)) return;
            var key = slot.DynamicKey;
            this.SetValueCore(property, value, slot.DynamicFromStyle ? ValueSource.Style : ValueSource.Binding);
            slot.DynamicKey = key;
        }

        /// <summary>Looks a resource up from this element through its parents to Application.Current.</summary>
        internal bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.LocalResources != null && e.LocalResources.TryGetValue(key, out value)) return true;
            value = null;
            var app = Application.Current;
            return app != null && app.LocalResources != null && app.LocalResources.TryGetValue(key, out value);
        }

        internal virtual ResourceDictionary LocalResources => null;

        /// <summary>Re-resolves the dynamic resources of this subtree (its parent or a resource dictionary above changed).</summary>
        internal void OnResourcesChanged()
        {
            foreach (var pair in this.Slots)
                if (pair.Value.DynamicKey != null) this.ApplyDynamicResource(pair.Key, pair.Value);
            foreach (var child in this._children.ToArray()) child.OnResourcesChanged();
        }

        /// <summary>Stops the bindings of this subtree from following their sources (a discarded list cell).</summary>
        internal void UnapplyBindings()
        {
            foreach (var pair in this.Slots) pair.Value.Binding?.Unapply();
            foreach (var child in this._children.ToArray()) child.UnapplyBindings();
        }

        internal Page ParentPage
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent) if (e is Page p) return p;
                return null;
            }
        }
    }

    public interface IAnimatable
    {
        void BatchBegin();
        void BatchCommit();
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { this.VisualElement = visualElement; this.IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : Element, IAnimatable
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true,
            coerceValue: (b, v) => { var ve = (VisualElement)b; ve._isEnabledExplicit = (bool)v; return ve._isEnabledExplicit && ve.IsEnabledCore; });
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d,
            coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create("Style", typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => { ((Style)o)?.Unapply((VisualElement)b); ((Style)n)?.Apply((VisualElement)b); });
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly("IsFocused", typeof(bool), typeof(VisualElement), false,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnFocusChanged((bool)n));
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;
        static readonly BindablePropertyKey XPropertyKey = BindableProperty.CreateReadOnly("X", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty;
        static readonly BindablePropertyKey YPropertyKey = BindableProperty.CreateReadOnly("Y", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = YPropertyKey.BindableProperty;
        static readonly BindablePropertyKey WidthPropertyKey = BindableProperty.CreateReadOnly("Width", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;
        static readonly BindablePropertyKey HeightPropertyKey = BindableProperty.CreateReadOnly("Height", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;

        static VisualElement _focused;
        bool _isEnabledExplicit = true;
        ResourceDictionary _resources;
        INavigation _navigation;

        public VisualElement()
        {
            this.Behaviors = new ElementCollection<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));
            this.Triggers = new ElementCollection<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this));
        }

        public bool IsVisible { get => (bool)this.GetValue(IsVisibleProperty); set => this.SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)this.GetValue(IsEnabledProperty); set => this.SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)this.GetValue(OpacityProperty); set => this.SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)this.GetValue(BackgroundColorProperty); set => this.SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)this.GetValue(WidthRequestProperty); set => this.SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)this.GetValue(HeightRequestProperty); set => this.SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)this.GetValue(MinimumHeightRequestProperty); set => this.SetValue(MinimumHeightRequestProperty, value); }
        public Style Style { get => (Style)this.GetValue(StyleProperty); set => this.SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)this.GetValue(IsFocusedProperty);
        public double X => (double)this.GetValue(XProperty);
        public double Y => (double)this.GetValue(YProperty);
        public double Width => (double)this.GetValue(WidthProperty);
        public double Height => (double)this.GetValue(HeightProperty);
        public Rectangle Bounds => new Rectangle(this.X, this.Y, this.Width, this.Height);

        public IList<Behavior> Behaviors { get; }
        public IList<TriggerBase> Triggers { get; }

        public ResourceDictionary Resources
        {
            get
            {
                if (this._resources == null) this.Resources = new ResourceDictionary();
                return this._resources;
            }
            set
            {
                if (this._resources == value) return;
                if (this._resources != null) this._resources.ValuesChanged -= this.OnResourceValuesChanged;
                this._resources = value;
                if (value != null) value.ValuesChanged += this.OnResourceValuesChanged;
                this.OnResourcesChanged();
                this.OnPropertyChanged();
            }
        }

        internal override ResourceDictionary LocalResources => this._resources;

        void OnResourceValuesChanged(object sender, EventArgs e) => this.OnResourcesChanged();

        /// <summary>The navigation of the page this element is on (a page's own for a page).</summary>
        public INavigation Navigation
        {
            get
            {
                if (this is Page page) return page._navigation ?? (page._navigation = new NavigationImpl(page));
                return this.ParentPage?.Navigation ?? (this._navigation ?? (this._navigation = new NavigationImpl(null)));
            }
        }

        protected virtual bool IsEnabledCore => true;

        /// <summary>Works IsEnabled out again; isEnabled, when given, replaces the value set before.</summary>
        protected void RefreshIsEnabledProperty(bool? isEnabled = null) => this.SetValueCore(IsEnabledProperty, isEnabled ?? this._isEnabledExplicit, ValueSource.Keep);

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        /// <summary>Gives this element the focus (the platform's keyboard): the element focused before loses it.</summary>
        public bool Focus()
        {
            if (this.IsFocused) return true;
            if (!this.IsEnabled || !this.IsVisible) return false;
            var previous = _focused;
            _focused = this;
            previous?.SetValue(IsFocusedPropertyKey, false);
            this.SetValue(IsFocusedPropertyKey, true);
            return true;
        }

        public void Unfocus()
        {
            if (!this.IsFocused) return;
            if (_focused == this) _focused = null;
            this.SetValue(IsFocusedPropertyKey, false);
        }

        void OnFocusChanged(bool isFocused)
        {
            var args = new FocusEventArgs(this, isFocused);
            if (isFocused) this.Focused?.Invoke(this, args);
            else this.Unfocused?.Invoke(this, args);
        }

        /// <summary>Gives the element its bounds (the platform's layout pass); raises SizeChanged and OnSizeAllocated.</summary>
        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != this.Width || bounds.Height != this.Height;
            this.SetValue(XPropertyKey, bounds.X);
            this.SetValue(YPropertyKey, bounds.Y);
            this.SetValue(WidthPropertyKey, bounds.Width);
            this.SetValue(HeightPropertyKey, bounds.Height);
            if (!sizeChanged) return;
            this.OnSizeAllocated(bounds.Width, bounds.Height);
            this.SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        /// <summary>
        /// This is empty here, whereas Xamarin.Forms counts nested BatchBegin calls and raises
        /// BatchCommitted when the last BatchCommit closes them; this stub batches nothing.
        /// </summary>
        public void BatchBegin() { }

        public void BatchCommit() { }
    }

    public abstract class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

        protected View()
        {
            this.GestureRecognizers = new ElementCollection<IGestureRecognizer>(g => { if (g is Element e) e.Parent = this; }, g => { if (g is Element e && e.Parent == this) e.Parent = null; });
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)this.GetValue(HorizontalOptionsProperty); set => this.SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)this.GetValue(VerticalOptionsProperty); set => this.SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)this.GetValue(MarginProperty); set => this.SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    /// <summary>A list that calls back when items come and go (children parented, behaviors attached ...).</summary>
    internal class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Action<T> _added, _removed;

        public ElementCollection(Action<T> added, Action<T> removed) { this._added = added; this._removed = removed; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            this._added?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            this._removed?.Invoke(old);
            this._added?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            this._removed?.Invoke(old);
        }

        protected override void ClearItems()
        {
            var old = this.ToArray();
            base.ClearItems();
            foreach (var item in old) this._removed?.Invoke(item);
        }
    }
}
