// Part of the Xamarin.Forms stand-in: pages (Page, ContentPage, NavigationPage, MasterDetailPage), appearing/disappearing, back button, alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            this.Title = title;
            this.Message = message;
            this.Accept = accept;
            this.Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();

        public void SetResult(bool result) => this.Result.TrySetResult(result);
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            this.Title = title;
            this.Cancel = cancel;
            this.Destruction = destruction;
            this.Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();

        public void SetResult(string result) => this.Result.TrySetResult(result);
    }

    public class Page : VisualElement, IElementConfiguration<Page>
    {
        public const string BusySetSignalName = "Xamarin.BusySet";
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(Page), false,
            propertyChanged: (b, o, n) => ((Page)b).SendBusy());

        internal INavigation _navigation;
        bool _hasAppeared;

        public string Title { get => (string)this.GetValue(TitleProperty); set => this.SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)this.GetValue(PaddingProperty); set => this.SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)this.GetValue(IsBusyProperty); set => this.SetValue(IsBusyProperty, value); }

        /// <summary>Whether the page is on screen (between its Appearing and its Disappearing).</summary>
        internal bool HasAppeared => this._hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel)) throw new ArgumentNullException(nameof(cancel));
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }

        public Task DisplayAlert(string title, string message, string cancel) => this.DisplayAlert(title, message, null, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            MessagingCenter.Send(this, ActionSheetSignalName, args);
            return args.Result.Task;
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        /// <summary>Platform hook: the page comes on screen (a container's current page after it).</summary>
        public void SendAppearing()
        {
            if (this._hasAppeared) return;
            this._hasAppeared = true;
            if (this.IsBusy) MessagingCenter.Send(this, BusySetSignalName, true);
            this.OnAppearing();
            this.Appearing?.Invoke(this, EventArgs.Empty);
            this.CurrentChild?.SendAppearing();
        }

        /// <summary>Platform hook: the page leaves the screen (a container's current page before it).</summary>
        public void SendDisappearing()
        {
            if (!this._hasAppeared) return;
            this._hasAppeared = false;
            if (this.IsBusy) MessagingCenter.Send(this, BusySetSignalName, false);
            this.CurrentChild?.SendDisappearing();
            this.OnDisappearing();
            this.Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The child page shown inside this one (a NavigationPage's current page, a MasterDetailPage's detail).</summary>
        internal virtual Page CurrentChild => null;

        /// <summary>Platform hook, as on the system back button: true if the page handled it, false if the app should close.</summary>
        public bool SendBackButtonPressed() => this.OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed()
        {
            if (!(this.Parent is Application app) || this == app.MainPage) return false;
            // This returns true whatever becomes of the modal pop; Xamarin.Forms listens for the
            // application's PopCanceled during the call and returns false when the pop is
            // canceled.
            _ = this.Navigation.PopModalAsync();
            return true;
        }

        void SendBusy()
        {
            if (this._hasAppeared) MessagingCenter.Send(this, BusySetSignalName, this.IsBusy);
        }
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create("ControlTemplate", typeof(ControlTemplate), typeof(TemplatedPage), null,
            propertyChanged: (b, o, n) => ((TemplatedPage)b).TemplateRoot = ControlTemplate.ApplyTo((Element)b, ((TemplatedPage)b).TemplateRoot, (ControlTemplate)n));

        public ControlTemplate ControlTemplate { get => (ControlTemplate)this.GetValue(ControlTemplateProperty); set => this.SetValue(ControlTemplateProperty, value); }

        internal Element TemplateRoot { get; private set; }
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ContentView.Reparent(b, o, n));

        public View Content { get => (View)this.GetValue(ContentProperty); set => this.SetValue(ContentProperty, value); }

        /// <summary>The applied ControlTemplate's root (whose ContentPresenter shows Content), or Content.</summary>
        public override IReadOnlyList<Element> LogicalChildren
            => this.TemplateRoot != null ? new[] { this.TemplateRoot } : this.Content == null ? new Element[0] : new Element[] { this.Content };
    }

    /// <summary>A stack of pages; its current (top) page is shown.</summary>
    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }

        public NavigationPage(Page root) { this.PushPage(root ?? throw new ArgumentNullException(nameof(root))); }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public Page CurrentPage => this._stack.LastOrDefault();
        public Page RootPage => this._stack.FirstOrDefault();
        internal IReadOnlyList<Page> Stack => this._stack.ToArray();
        internal override Page CurrentChild => this.CurrentPage;

        public override IReadOnlyList<Element> LogicalChildren => this._stack.ToArray();

        public Task PushAsync(Page page) => this.PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            var covered = this.CurrentPage;
            // The animated argument is ignored and the returned task is already complete, so
            // callers never wait; Xamarin.Forms awaits the platform's push animation and raises
            // the Pushed event, which this stub does not have.
            this.PushPage(page);
            if (this.HasAppeared)
            {
                covered?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        /// <summary>A page may come from another NavigationPage (the app re-wraps cached pages): it is reparented, as in Xamarin.Forms.</summary>
        void PushPage(Page page)
        {
            if (this._stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            this._stack.Add(page);
            page.Parent = this;
            this.OnPropertyChanged(nameof(this.CurrentPage));
        }

        public Task<Page> PopAsync() => this.PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            // The animated argument is ignored and the popped page is returned at once;
            // Xamarin.Forms waits for the platform's pop and raises Popped, which this stub does
            // not have.
            if (this._stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = this.CurrentPage;
            this._stack.RemoveAt(this._stack.Count - 1);
            this.OnPropertyChanged(nameof(this.CurrentPage));
            if (this.HasAppeared)
            {
                page.SendDisappearing();
                this.CurrentPage.SendAppearing();
            }
            page.Parent = null;
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => this.PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            // The animated argument is ignored and the task is complete on return; Xamarin.Forms
            // waits for the platform and raises PoppedToRoot, which this stub does not have.
            if (this._stack.Count <= 1) return Task.CompletedTask;
            var top = this.CurrentPage;
            var removed = this._stack.Skip(1).ToList();
            this._stack.RemoveRange(1, this._stack.Count - 1);
            this.OnPropertyChanged(nameof(this.CurrentPage));
            if (this.HasAppeared)
            {
                top.SendDisappearing();
                this.CurrentPage.SendAppearing();
            }
            foreach (var page in removed) page.Parent = null;
            return Task.CompletedTask;
        }

        internal void RemovePage(Page page)
        {
            if (!this._stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            if (page == this.CurrentPage && page == this.RootPage) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == this.CurrentPage) { this.PopAsync(); return; }
            this._stack.Remove(page);
            page.Parent = null;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            int index = this._stack.IndexOf(before);
            if (index < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (this._stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            this._stack.Insert(index, page);
            page.Parent = this;
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.CurrentPage?.SendBackButtonPressed() == true) return true;
            if (this._stack.Count > 1) { this.PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    [Obsolete("MasterDetailPage is obsolete as of version 5.0.0. Please use FlyoutPage instead.")]
    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create("IsPresented", typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay);

        Page _master, _detail;

        public bool IsPresented { get => (bool)this.GetValue(IsPresentedProperty); set => this.SetValue(IsPresentedProperty, value); }

        public Page Master
        {
            get => this._master;
            set
            {
                if (value != null && value.Title == null) throw new InvalidOperationException("Title property must be set on Master page");
                this.Replace(ref this._master, value, false);
            }
        }

        /// <summary>
        /// Here Master and Detail can be set back to null; Xamarin.Forms throws
        /// ArgumentNullException on a null once either one has a value.
        /// </summary>
        public Page Detail { get => this._detail; set => this.Replace(ref this._detail, value, true); }

        internal override Page CurrentChild => this._detail;

        public override IReadOnlyList<Element> LogicalChildren => new[] { this._master, this._detail }.Where(p => p != null).ToArray();

        void Replace(ref Page field, Page value, bool shown, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (field == value) return;
            if (value != null && value.Parent != null) throw new InvalidOperationException($"{name} must not already have a parent.");
            var old = field;
            field = value;
            if (shown && this.HasAppeared) old?.SendDisappearing();
            if (old != null && old.Parent == this) old.Parent = null;
            if (value != null) value.Parent = this;
            this.OnPropertyChanged(name);
            if (shown && this.HasAppeared) value?.SendAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.IsPresented && this._master?.SendBackButtonPressed() == true) return true;
            if (this._detail?.SendBackButtonPressed() == true) return true;
            return base.OnBackButtonPressed();
        }
    }
}
