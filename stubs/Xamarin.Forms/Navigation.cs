// Stand-in for Xamarin.Forms (not the real library): INavigation, Application and the modal stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Keeps page navigation in memory: a page's Navigation hands push and pop to the nearest
    /// NavigationPage above it, while modal pages sit in one static list shared by every page and
    /// by Application, which raises ModalPushed and ModalPopped and sends appearing and
    /// disappearing to the pages involved. Unlike Xamarin.Forms, push and pop calls here ignore the
    /// animated argument and complete at once, with no transition.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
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

    /// <summary>
    /// A page's Navigation: push/pop go to the nearest NavigationPage at or above the page. A page with no
    /// NavigationPage above it pushes modally instead (real Xamarin.Forms would throw on UWP/Android).
    /// </summary>
    sealed class PageNavigation : INavigation
    {
        readonly Page _page;
        public PageNavigation(Page page) { _page = page; }

        NavigationPage Nav
        {
            get
            {
                for (Element e = _page; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np;
                return null;
            }
        }

        public IReadOnlyList<Page> NavigationStack => Nav?.Pages ?? (IReadOnlyList<Page>)new Page[0];
        public IReadOnlyList<Page> ModalStack => ModalStackImpl.Pages;

        public void InsertPageBefore(Page page, Page before) => (Nav ?? throw new InvalidOperationException("No NavigationPage")).InsertPageBefore(page, before);
        public void RemovePage(Page page) => (Nav ?? throw new InvalidOperationException("No NavigationPage")).RemovePage(page);

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            var nav = Nav;
            if (nav != null && nav.Stack.Count > 1) return nav.PopAsync(animated);
            if (nav == null && ModalStackImpl.Contains(_page)) return ModalStackImpl.Pop();
            return Task.FromResult<Page>(null);
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => ModalStackImpl.Pop();

        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => Nav?.PopToRootAsync(animated) ?? Task.CompletedTask;

        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated)
        {
            var nav = Nav;
            if (nav != null) return nav.PushAsync(page, animated);
            return ModalStackImpl.Push(page);
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) => ModalStackImpl.Push(page);
    }

    static class ModalStackImpl
    {
        static readonly List<Page> Stack = new List<Page>();
        public static IReadOnlyList<Page> Pages { get { lock (Stack) return Stack.ToList(); } }
        public static bool Contains(Page p) { lock (Stack) return Stack.Contains(p); }

        static Page Below()
        {
            lock (Stack) return Stack.Count > 0 ? Stack[Stack.Count - 1] : Application.Current?.MainPage;
        }

        public static Task Push(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            var below = Below();
            lock (Stack) Stack.Add(page);
            if (Application.Current != null) page.Parent = Application.Current;
            below?.SendDisappearing();
            page.SendAppearing();
            Application.Current?.SendModalPushed(page);
            return Task.CompletedTask;
        }

        public static Task<Page> Pop()
        {
            Page page;
            lock (Stack)
            {
                if (Stack.Count == 0) return Task.FromResult<Page>(null);
                page = Stack[Stack.Count - 1];
                Stack.RemoveAt(Stack.Count - 1);
            }
            page.SendDisappearing();
            Below()?.SendAppearing();
            Application.Current?.SendModalPopped(page);
            return Task.FromResult(page);
        }

        public static void Clear() { lock (Stack) Stack.Clear(); }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }
    public class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }

    public class Application : Element
    {
        static Application _current;
        Page _mainPage;
        ResourceDictionary _resources;

        public Application() { _current = this; }

        public static Application Current { get => _current; set => _current = value; }

        internal bool HasResources => _resources != null;
        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); }
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Completes at once without writing Properties anywhere, whereas Xamarin.Forms saves the
        /// dictionary to the device's storage so it survives a restart.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (_mainPage == value) return;
                var old = _mainPage;
                OnPropertyChanging();
                ModalStackImpl.Clear();
                _mainPage = value;
                ReplaceChild(old, value);
                old?.SendDisappearing();
                if (IsStarted) value.SendAppearing();
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<Page> ModalStack => ModalStackImpl.Pages;

        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;
        internal void SendModalPushed(Page p) => ModalPushed?.Invoke(this, new ModalPushedEventArgs(p));
        internal void SendModalPopped(Page p) => ModalPopped?.Invoke(this, new ModalPoppedEventArgs(p));

        public override IEnumerable<Element> LogicalChildren { get { if (_mainPage != null) yield return _mainPage; } }

        /// <summary>True once the host has called SendStart (pages then appear as they are shown).</summary>
        public bool IsStarted { get; private set; }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        /// <summary>The host starts the app: OnStart, then the main page appears.</summary>
        public void SendStart()
        {
            IsStarted = true;
            OnStart();
            MainPage?.SendAppearing();
        }
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Helpers for hosts and tests that show pages.</summary>
    public static class PageHost
    {
        /// <summary>The top of the modal stack, else Application.Current.MainPage.</summary>
        public static Page TopPage => ModalStackImpl.Pages.LastOrDefault() ?? Application.Current?.MainPage;

        /// <summary>The page the user sees: descends NavigationPage.CurrentPage, MasterDetailPage.Detail, MultiPage.CurrentPage.</summary>
        public static Page VisiblePage => Leaf(TopPage);

        public static Page Leaf(Page page)
        {
            while (page != null)
            {
                var next = page.ShownChild;
                if (next == null) return page;
                page = next;
            }
            return null;
        }

        /// <summary>The chain of pages from the top page down to the visible one (containers included).</summary>
        public static IReadOnlyList<Page> Path(Page page)
        {
            var list = new List<Page>();
            for (; page != null; page = page.ShownChild) list.Add(page);
            return list;
        }

        /// <summary>Empties the modal stack (tests).</summary>
        public static void ResetModalStack() => ModalStackImpl.Clear();
    }
}
