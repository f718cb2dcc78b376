// Part of the Xamarin.Forms stand-in: layouts (StackLayout, Grid, AbsoluteLayout, ScrollView, ContentView, Frame) and control templates.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness));

        internal Layout() { }

        public bool IsClippedToBounds { get => (bool)this.GetValue(IsClippedToBoundsProperty); set => this.SetValue(IsClippedToBoundsProperty, value); }
        public Thickness Padding { get => (Thickness)this.GetValue(PaddingProperty); set => this.SetValue(PaddingProperty, value); }

        /// <summary>Nothing to do: there is no measured layout.</summary>
        public void ForceLayout() { }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout() : this(null) { }

        internal Layout(ElementCollection<T> children)
        {
            this._children = children ?? new ElementCollection<T>(this.OnChildAdded, this.OnChildRemoved);
        }

        public IList<T> Children => this._children;

        public override IReadOnlyList<Element> LogicalChildren => this._children.ToArray();

        internal void OnChildAdded(T child)
        {
            if (child.Parent != null && child.Parent != this && child.Parent is Layout<T> other) other.Children.Remove(child);
            child.Parent = this;
        }

        internal void OnChildRemoved(T child) { if (child.Parent == this) child.Parent = null; }
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)this.GetValue(OrientationProperty); set => this.SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)this.GetValue(SpacingProperty); set => this.SetValue(SpacingProperty, value); }
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
        void Add(View view, int left, int right, int top, int bottom);
    }

    public abstract class DefinitionBase : BindableObject { }

    public sealed class RowDefinition : DefinitionBase
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)this.GetValue(HeightProperty); set => this.SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : DefinitionBase
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)this.GetValue(WidthProperty); set => this.SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : DefinitionBase { }
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).OnDefinitionsChanged((RowDefinitionCollection)o, (RowDefinitionCollection)n),
            defaultValueCreator: b => ((Grid)b).NewDefinitions(new RowDefinitionCollection()));
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).OnDefinitionsChanged((ColumnDefinitionCollection)o, (ColumnDefinitionCollection)n),
            defaultValueCreator: b => ((Grid)b).NewDefinitions(new ColumnDefinitionCollection()));

        public Grid() : base(new GridChildren()) { ((GridChildren)base.Children).Owner = this; }

        public new IGridList<View> Children => (IGridList<View>)base.Children;

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)this.GetValue(RowDefinitionsProperty); set => this.SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)this.GetValue(ColumnDefinitionsProperty); set => this.SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)this.GetValue(RowSpacingProperty); set => this.SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)this.GetValue(ColumnSpacingProperty); set => this.SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        T NewDefinitions<T>(T definitions) where T : System.Collections.Specialized.INotifyCollectionChanged
        {
            definitions.CollectionChanged += this.OnDefinitionAdded;
            return definitions;
        }

        void OnDefinitionsChanged<T>(DefinitionCollection<T> old, DefinitionCollection<T> definitions) where T : DefinitionBase
        {
            if (old != null) old.CollectionChanged -= this.OnDefinitionAdded;
            if (definitions == null) return;
            definitions.CollectionChanged += this.OnDefinitionAdded;
            foreach (var d in definitions) SetInheritedBindingContext(d, this.BindingContext);
        }

        void OnDefinitionAdded(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (BindableObject d in e.NewItems ?? new BindableObject[0]) SetInheritedBindingContext(d, this.BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var d in this.RowDefinitions.Cast<BindableObject>().Concat(this.ColumnDefinitions)) SetInheritedBindingContext(d, this.BindingContext);
        }

        sealed class GridChildren : ElementCollection<View>, IGridList<View>
        {
            internal Grid Owner;

            public GridChildren() : base(null, null) { }

            public void Add(View view, int left, int top)
            {
                SetRow(view, top);
                SetColumn(view, left);
                this.Add(view);
            }

            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (right <= left || bottom <= top) throw new ArgumentOutOfRangeException(right <= left ? nameof(right) : nameof(bottom));
                SetRow(view, top);
                SetColumn(view, left);
                SetRowSpan(view, bottom - top);
                SetColumnSpan(view, right - left);
                this.Add(view);
            }

            protected override void InsertItem(int index, View item) { base.InsertItem(index, item); this.Owner.OnChildAdded(item); }
            protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); this.Owner.OnChildRemoved(item); }

            protected override void SetItem(int index, View item)
            {
                var old = this[index];
                base.SetItem(index, item);
                this.Owner.OnChildRemoved(old);
                this.Owner.OnChildAdded(item);
            }

            protected override void ClearItems()
            {
                var old = this.ToArray();
                base.ClearItems();
                foreach (var item in old) this.Owner.OnChildRemoved(item);
            }
        }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = ~0
    }

    /// <summary>
    /// Children is inherited as a plain IList here, without the Add overloads taking bounds, a
    /// point or flags that Xamarin.Forms' AbsoluteLayout.Children offers.
    /// </summary>
    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    /// <summary>
    /// This stub's ScrollView has only Content and Orientation, with no ScrollX, ScrollY or
    /// ScrollToAsync, which Xamarin.Forms' ScrollView has.
    /// </summary>
    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => ContentView.Reparent(b, o, n));
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public View Content { get => (View)this.GetValue(ContentProperty); set => this.SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)this.GetValue(OrientationProperty); set => this.SetValue(OrientationProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren => this.Content == null ? new Element[0] : new Element[] { this.Content };
    }

    /// <summary>A view with a ControlTemplate: its template's root is shown instead of its content, which a ContentPresenter in the template shows.</summary>
    public class TemplatedView : Layout
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create("ControlTemplate", typeof(ControlTemplate), typeof(TemplatedView), null,
            propertyChanged: (b, o, n) => ((TemplatedView)b)._templateRoot = ControlTemplate.ApplyTo((Element)b, ((TemplatedView)b)._templateRoot, (ControlTemplate)n));

        Element _templateRoot;

        public ControlTemplate ControlTemplate { get => (ControlTemplate)this.GetValue(ControlTemplateProperty); set => this.SetValue(ControlTemplateProperty, value); }

        internal Element TemplateRoot => this._templateRoot;
    }

    [ContentProperty("Content")]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => Reparent(b, o, n));

        public View Content { get => (View)this.GetValue(ContentProperty); set => this.SetValue(ContentProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren
            => this.TemplateRoot != null ? new[] { this.TemplateRoot } : this.Content == null ? new Element[0] : new Element[] { this.Content };

        internal static void Reparent(BindableObject owner, object oldValue, object newValue)
        {
            if (oldValue is Element old && old.Parent == owner) old.Parent = null;
            if (newValue is Element view) view.Parent = (Element)owner;
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Frame), Color.Default);
        [Obsolete("OutlineColorProperty is obsolete as of version 3.0.0. Please use BorderColorProperty instead.")]
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(float), typeof(Frame), -1.0f);

        public Frame() { this.Padding = new Thickness(20); }

        public Color BorderColor { get => (Color)this.GetValue(BorderColorProperty); set => this.SetValue(BorderColorProperty, value); }
        [Obsolete("OutlineColor is obsolete as of version 3.0.0. Please use BorderColor instead.")]
        public Color OutlineColor { get => this.BorderColor; set => this.BorderColor = value; }
        public bool HasShadow { get => (bool)this.GetValue(HasShadowProperty); set => this.SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)this.GetValue(CornerRadiusProperty); set => this.SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>The slot in a ControlTemplate where the templated page's or view's Content is shown.</summary>
    [ContentProperty("Content")]
    public class ContentPresenter : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPresenter), null,
            propertyChanged: (b, o, n) => ContentView.Reparent(b, o, n));

        public View Content { get => (View)this.GetValue(ContentProperty); set => this.SetValue(ContentProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                // Content is not bound to the templated owner's Content here, unlike
                // Xamarin.Forms, where ContentPresenter binds it by default. Instead the loop
                // walks up the parents to the first one with a TemplateOwner and reads that
                // ContentPage's or ContentView's Content, so the presenter's own Content property
                // stays null and only LogicalChildren sees the owner's content.
                var content = this.Content;
                for (Element e = this; content == null && e != null; e = e.Parent)
                    if (e.TemplateOwner != null)
                        content = (e.TemplateOwner as ContentPage)?.Content ?? (e.TemplateOwner as ContentView)?.Content;
                return content == null ? new Element[0] : new Element[] { content };
            }
        }
    }
}
