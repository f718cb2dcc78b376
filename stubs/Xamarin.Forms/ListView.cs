// Part of the Xamarin.Forms stand-in: templates, cells, ListView (one cell per item, groups, selection, taps) and ItemsView/CarouselView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}

namespace Xamarin.Forms
{
    public class ElementTemplate : IDataTemplate
    {
        Func<object> _loadTemplate;

        internal ElementTemplate() { }

        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type ?? throw new ArgumentNullException(nameof(type)))) { }

        internal ElementTemplate(Func<object> loadTemplate) { this._loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        Func<object> IDataTemplate.LoadTemplate { get => this._loadTemplate; set => this._loadTemplate = value; }

        public object CreateContent()
        {
            if (this._loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            return this._loadTemplate();
        }
    }

    /// <summary>
    /// Unlike Xamarin.Forms' DataTemplate, this one has no SetBinding or SetValue to preset values
    /// on each created element, and CreateContent only runs the load function.
    /// </summary>
    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Type type) : base(type) { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }

        /// <summary>Replaces a templated page's or view's template root with a new one built from <paramref name="template"/>.</summary>
        internal static Element ApplyTo(Element owner, Element oldRoot, ControlTemplate template)
        {
            if (oldRoot != null)
            {
                oldRoot.TemplateOwner = null;
                if (oldRoot.Parent == owner) oldRoot.Parent = null;
            }
            if (template == null) return null;
            var root = template.CreateContent() as Element ?? throw new InvalidOperationException("A ControlTemplate must create an Element");
            root.TemplateOwner = owner;
            root.Parent = owner;
            return root;
        }
    }

    public abstract class Cell : Element
    {
        public event EventHandler Tapped;
        public event EventHandler Appearing;

        /// <summary>Nothing to do: there is no measured layout.</summary>
        public void ForceUpdateSize() { }

        protected internal virtual void OnTapped() => this.Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => this.Appearing?.Invoke(this, EventArgs.Empty);

        internal void SendAppearing() => this.OnAppearing();
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get => this._view;
            set
            {
                if (this._view == value) return;
                if (this._view != null && this._view.Parent == this) this._view.Parent = null;
                this._view = value;
                if (value != null) value.Parent = this;
                this.OnPropertyChanged();
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => this._view == null ? new Element[0] : new Element[] { this._view };
    }

    public enum SeparatorVisibility { Default, None }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { this.SelectedItem = selectedItem; this.SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { this.Group = group; this.Item = item; this.ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    /// <summary>Realizes one cell per item of ItemsSource from ItemTemplate (and a header cell per group), rebuilt when the items change.</summary>
    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Invalidate());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create("GroupHeaderTemplate", typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Invalidate());
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create("IsGroupingEnabled", typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged(((ListView)b).ItemsSource, ((ListView)b).ItemsSource));
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ContentView.Reparent(b, o, n));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create("Footer", typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ContentView.Reparent(b, o, n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create("IsPullToRefreshEnabled", typeof(bool), typeof(ListView), false);
        /// <summary>
        /// IsRefreshing and RefreshCommand are only stored in this stub: there is no BeginRefresh,
        /// EndRefresh or Refreshing event, and nothing runs the command, unlike Xamarin.Forms,
        /// which has those members.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(System.Windows.Input.ICommand), typeof(ListView), null);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create("SeparatorVisibility", typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create("SeparatorColor", typeof(Color), typeof(ListView), Color.Default);

        readonly List<Cell> _cells = new List<Cell>();
        readonly HashSet<Cell> _headers = new HashSet<Cell>();
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        bool _dirty;
        string _previousRow;

        public ListView() { }

        /// <summary>
        /// The caching strategy is only stored here: each rebuild makes new cells for every item
        /// whatever its value, unlike Xamarin.Forms, where RecycleElement reuses cells and only
        /// swaps their BindingContext.
        /// </summary>
        public ListView(ListViewCachingStrategy cachingStrategy) { this.CachingStrategy = cachingStrategy; }

        public IEnumerable ItemsSource { get => (IEnumerable)this.GetValue(ItemsSourceProperty); set => this.SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)this.GetValue(ItemTemplateProperty); set => this.SetValue(ItemTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)this.GetValue(GroupHeaderTemplateProperty); set => this.SetValue(GroupHeaderTemplateProperty, value); }
        public bool IsGroupingEnabled { get => (bool)this.GetValue(IsGroupingEnabledProperty); set => this.SetValue(IsGroupingEnabledProperty, value); }
        public BindingBase GroupDisplayBinding { get; set; }
        public object Header { get => this.GetValue(HeaderProperty); set => this.SetValue(HeaderProperty, value); }
        public object Footer { get => this.GetValue(FooterProperty); set => this.SetValue(FooterProperty, value); }
        public object SelectedItem { get => this.GetValue(SelectedItemProperty); set => this.SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)this.GetValue(HasUnevenRowsProperty); set => this.SetValue(HasUnevenRowsProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)this.GetValue(IsPullToRefreshEnabledProperty); set => this.SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)this.GetValue(IsRefreshingProperty); set => this.SetValue(IsRefreshingProperty, value); }
        public System.Windows.Input.ICommand RefreshCommand { get => (System.Windows.Input.ICommand)this.GetValue(RefreshCommandProperty); set => this.SetValue(RefreshCommandProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)this.GetValue(SeparatorVisibilityProperty); set => this.SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)this.GetValue(SeparatorColorProperty); set => this.SetValue(SeparatorColorProperty, value); }
        /// <summary>A constructor argument in Xamarin.Forms; settable here so that XAML can set it.</summary>
        public ListViewCachingStrategy CachingStrategy { get; set; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>Platform hook: the realized cells in display order (a group's header cell before its items).</summary>
        public IReadOnlyList<Cell> Cells
        {
            get
            {
                if (this._dirty) this.Realize();
                return this._cells.ToArray();
            }
        }

        /// <summary>Platform hook: whether a realized cell is a group header (not a selectable row).</summary>
        public bool IsGroupHeader(Cell cell) => this._headers.Contains(cell);

        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                var list = new List<Element>();
                if (this.Header is View header) list.Add(header);
                list.AddRange(this.Cells);
                if (this.Footer is View footer) list.Add(footer);
                return list;
            }
        }

        /// <summary>
        /// Both ScrollTo overloads do nothing here, unlike Xamarin.Forms, where they ask the
        /// platform list to scroll to the item.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }

        /// <summary>Platform hook, as on a tap of a row: selects the row's item, then raises the cell's Tapped and ItemTapped.</summary>
        public void NotifyRowTapped(int groupIndex, int inGroupIndex, Cell cell = null)
        {
            var groups = this.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            object group = this.IsGroupingEnabled && groupIndex >= 0 && groupIndex < groups.Count ? groups[groupIndex] : null;
            var items = this.IsGroupingEnabled ? (group as IEnumerable)?.Cast<object>().ToList() ?? new List<object>() : groups;
            object item = inGroupIndex >= 0 && inGroupIndex < items.Count ? items[inGroupIndex] : cell?.BindingContext;
            if (cell == null) cell = this.Cells.FirstOrDefault(c => !this._headers.Contains(c) && Equals(c.BindingContext, item));
            bool changed = this._previousRow != groupIndex + "/" + inGroupIndex;
            this._previousRow = groupIndex + "/" + inGroupIndex;
            this.SetValueCore(SelectedItemProperty, item, ValueSource.Keep, changed);
            cell?.OnTapped();
            this.ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, this.IndexOf(item)));
        }

        public void NotifyRowTapped(int index, Cell cell = null) => this.NotifyRowTapped(0, index, cell);

        /// <summary>Platform hook: a tap on a realized cell (a group header cell only raises its Tapped).</summary>
        public void NotifyRowTapped(Cell cell)
        {
            if (this._headers.Contains(cell)) { cell.OnTapped(); return; }
            int groupIndex = -1, inGroup = 0;
            foreach (var c in this.Cells)
            {
                if (this._headers.Contains(c)) { groupIndex++; inGroup = 0; continue; }
                if (c == cell) break;
                inGroup++;
            }
            this.NotifyRowTapped(Math.Max(groupIndex, 0), inGroup, cell);
        }

        int IndexOf(object item)
        {
            int i = 0;
            foreach (var x in this.Flatten())
            {
                if (Equals(x, item)) return i;
                i++;
            }
            return -1;
        }

        IEnumerable<object> Flatten()
        {
            var source = this.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            return this.IsGroupingEnabled ? source.SelectMany(g => (g as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>()) : source;
        }

        void OnSelectedItemChanged(object item) => this.ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : this.IndexOf(item)));

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            foreach (var w in this._watched) w.CollectionChanged -= this.OnCollectionChanged;
            this._watched.Clear();
            if (newValue != null)
            {
                this.Watch(newValue);
                if (this.IsGroupingEnabled) foreach (var g in newValue) this.Watch(g);
            }
            this.Invalidate();
        }

        void Watch(object collection)
        {
            if (!(collection is INotifyCollectionChanged incc)) return;
            incc.CollectionChanged += this.OnCollectionChanged;
            this._watched.Add(incc);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.IsGroupingEnabled && sender == this.ItemsSource) this.OnItemsSourceChanged(this.ItemsSource, this.ItemsSource);
            else this.Invalidate();
        }

        void Invalidate()
        {
            this._dirty = true;
            this.OnPropertyChanged(nameof(this.Cells));
        }

        void Realize()
        {
            this._dirty = false;
            foreach (var old in this._cells)
            {
                old.UnapplyBindings();
                if (old.Parent == this) old.Parent = null;
            }
            this._cells.Clear();
            this._headers.Clear();
            foreach (var entry in this.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (!this.IsGroupingEnabled) { this._cells.Add(this.CreateCell(this.ItemTemplate, entry)); continue; }
                var header = this.CreateCell(this.GroupHeaderTemplate, entry, this.GroupDisplayBinding);
                this._headers.Add(header);
                this._cells.Add(header);
                foreach (var item in (entry as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    this._cells.Add(this.CreateCell(this.ItemTemplate, item));
            }
            foreach (var cell in this._cells) cell.SendAppearing();
        }

        Cell CreateCell(DataTemplate template, object item, BindingBase textBinding = null)
        {
            var content = template?.CreateContent();
            // With no template this stub wraps a Label in a ViewCell, where Xamarin.Forms creates
            // a TextCell. The label shows the item's ToString, or GroupDisplayBinding for a group
            // header.
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label() };
            if (template == null)
            {
                var label = (Label)((ViewCell)cell).View;
                if (textBinding != null) label.SetBinding(Label.TextProperty, textBinding);
                else label.Text = item?.ToString();
            }
            cell.BindingContext = item;
            cell.Parent = this;
            return cell;
        }
    }

    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b)._dirty = true);

        readonly List<View> _views = new List<View>();
        bool _dirty;

        protected ItemsView() { }

        public IEnumerable ItemsSource { get => (IEnumerable)this.GetValue(ItemsSourceProperty); set => this.SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)this.GetValue(ItemTemplateProperty); set => this.SetValue(ItemTemplateProperty, value); }

        /// <summary>One view per item, built from ItemTemplate with the item as BindingContext.</summary>
        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                if (this._dirty) this.Realize();
                return this._views.ToArray();
            }
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= this.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += this.OnCollectionChanged;
            this._dirty = true;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => this._dirty = true;

        void Realize()
        {
            this._dirty = false;
            foreach (var v in this._views)
            {
                v.UnapplyBindings();
                if (v.Parent == this) v.Parent = null;
            }
            this._views.Clear();
            foreach (var item in this.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var view = this.ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = this;
                this._views.Add(view);
            }
        }
    }

    /// <summary>
    /// CarouselView adds nothing to ItemsView in this stub, so Position, CurrentItem and their
    /// events are absent, unlike Xamarin.Forms' CarouselView.
    /// </summary>
    public class CarouselView : ItemsView { }
}
