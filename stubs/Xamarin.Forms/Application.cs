// Part of the Xamarin.Forms stand-in: Application (MainPage, modal stack, properties, resources) and INavigation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>A page's navigation: the stack of the NavigationPage it is in (none: push/pop fail as on Android), and the application's modal stack.</summary>
    internal sealed class NavigationImpl : INavigation
    {
        readonly Page _page;

        public NavigationImpl(Page page) { this._page = page; }

        NavigationPage NavigationPage
        {
            get
            {
                for (Element e = this._page; e != null; e = e.Parent) if (e is NavigationPage n) return n;
                return null;
            }
        }

        NavigationPage RequireNavigationPage(string method)
            => this.NavigationPage ?? throw new InvalidOperationException($"{method} is not supported globally on Android, please use a NavigationPage.");

        static Application App => Application.Current ?? throw new InvalidOperationException("There is no Application.Current.");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new Page[0];
        public IReadOnlyList<Page> NavigationStack => this.NavigationPage?.Stack ?? new Page[0];
        public void InsertPageBefore(Page page, Page before) => this.RequireNavigationPage("InsertPageBefore").InsertPageBefore(page, before);
        public Task<Page> PopAsync() => this.PopAsync(true);
        public Task<Page> PopAsync(bool animated) => this.RequireNavigationPage("PopAsync").PopAsync(animated);
        public Task<Page> PopModalAsync() => App.PopModal();
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => this.PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => this.RequireNavigationPage("PopToRootAsync").PopToRootAsync(animated);
        public Task PushAsync(Page page) => this.PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => this.RequireNavigationPage("PushAsync").PushAsync(page, animated);
        public Task PushModalAsync(Page page) => App.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => this.RequireNavigationPage("RemovePage").RemovePage(page);
    }

    public class Application : Element
    {
        static Application _current;
        readonly List<Page> _modalStack = new List<Page>();
        ResourceDictionary _resources;
        Page _mainPage;
        bool _started;

        public Application() { Current = this; }

        public static Application Current { get => _current; set => _current = value; }

        /// <summary>
        /// Only an in-memory dictionary here: it starts empty each run and nothing saves it, while
        /// Xamarin.Forms loads these properties from app storage and saves them there.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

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

        /// <summary>Setting it removes the modal pages; once started, the page shown before disappears and the new one appears.</summary>
        public Page MainPage
        {
            get => this._mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (this._mainPage == value) return;
                var shown = this.TopPage;
                var modals = this._modalStack.ToArray();
                this._modalStack.Clear();
                var old = this._mainPage;
                if (this._started) shown?.SendDisappearing();
                foreach (var modal in modals) modal.Parent = null;
                if (old != null && old.Parent == this) old.Parent = null;
                this._mainPage = value;
                value.Parent = this;
                this.OnPropertyChanged();
                if (this._started) value.SendAppearing();
            }
        }

        /// <summary>The modal pages, bottom first (the Navigation.ModalStack of every page).</summary>
        internal IReadOnlyList<Page> ModalStack => this._modalStack.ToArray();

        /// <summary>The top modal page, or MainPage.</summary>
        internal Page TopPage => this._modalStack.LastOrDefault() ?? this._mainPage;

        public override IReadOnlyList<Element> LogicalChildren => new[] { this._mainPage }.Concat(this._modalStack).Where(p => p != null).ToArray();

        internal Task PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            // A page that already has a parent elsewhere is still accepted here; Xamarin.Forms
            // throws this error for any page that already has a parent, not only one already on
            // the modal stack.
            if (this._modalStack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            var covered = this.TopPage;
            this._modalStack.Add(page);
            page.Parent = this;
            if (this._started)
            {
                covered?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (this._modalStack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = this._modalStack[this._modalStack.Count - 1];
            this._modalStack.RemoveAt(this._modalStack.Count - 1);
            if (this._started)
            {
                page.SendDisappearing();
                this.TopPage?.SendAppearing();
            }
            page.Parent = null;
            return Task.FromResult(page);
        }

        protected virtual void OnStart() { }

        /// <summary>Platform hook: the app starts (OnStart), then its page on top appears.</summary>
        public void SendStart()
        {
            this.OnStart();
            if (this._started) return;
            this._started = true;
            this.TopPage?.SendAppearing();
        }
    }
}
