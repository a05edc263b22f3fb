// Stand-in for Xamarin.Forms (not the real library): pages, toolbar/menu items, alerts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms page types in memory: pages raise Appearing and Disappearing
    /// themselves and pass them down to the child a container shows, NavigationPage keeps its stack
    /// in a plain list, MultiPage makes its first child current when none is, and DisplayAlert,
    /// DisplayActionSheet and DisplayPromptAsync become AlertRequest objects answered by
    /// Dialogs.Handler instead of native dialogs. No layout, rendering or animation takes place.
    /// </summary>
    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        [Obsolete("Use IconImageSource")] public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public event EventHandler Clicked;

        /// <summary>Taps the item (as a user would): Command, then Clicked. Nothing if disabled.</summary>
        public void Activate()
        {
            if (!IsEnabled) return;
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            OnClicked();
        }

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name; if (icon != null) IconImageSource = icon; Order = order; Priority = priority;
            if (activated != null) Clicked += (s, e) => activated();
        }
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
        [Obsolete("Use Text")] public string Name { get => Text; set => Text = value; }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        INavigation _navigation;

        public Page() { _toolbarItems = new ElementCollection<ToolbarItem>(this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        [Obsolete("Use IconImageSource")] public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;
        public INavigation Navigation => _navigation ?? (_navigation = new PageNavigation(this));

        /// <summary>True between Appearing and Disappearing.</summary>
        public bool IsAppeared { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        /// <summary>
        /// This stub never raises this event, while Xamarin.Forms raises it after the page has laid
        /// out its children.
        /// </summary>
        public event EventHandler LayoutChanged;

        public override IEnumerable<Element> LogicalChildren => _toolbarItems;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        /// <summary>
        /// Empty here; in Xamarin.Forms the page uses it to place its children within its padding
        /// whenever layout runs.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        /// <summary>
        /// Does nothing here; in Xamarin.Forms it makes the page lay out its children again.
        /// </summary>
        public void ForceLayout() { }

        /// <summary>The page comes on screen: OnAppearing, Appearing, then the shown child page (for containers).</summary>
        public void SendAppearing()
        {
            if (IsAppeared) return;
            IsAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            ShownChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsAppeared) return;
            IsAppeared = false;
            ShownChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The back key: the page may handle it (OnBackButtonPressed), otherwise its navigation pops.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>For container pages: the child page currently shown.</summary>
        internal virtual Page ShownChild => null;

        public Task DisplayAlert(string title, string message, string cancel) => Dialogs.Show(new AlertRequest(this, false, title, message, null, cancel, null, null));

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var r = await Dialogs.Show(new AlertRequest(this, false, title, message, accept, cancel, null, null));
            return r != null && r == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Dialogs.Show(new AlertRequest(this, true, title, null, null, cancel, destruction, buttons));

        /// <summary>
        /// The placeholder, maxLength and keyboard arguments are ignored here; Xamarin.Forms passes
        /// them to the prompt it shows, which limits and formats what the user can type.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
            => Dialogs.Show(new AlertRequest(this, false, title, message, accept, cancel, null, null) { IsPrompt = true, InitialValue = initialValue });
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild(o, n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren
        {
            get { if (Content != null) yield return Content; foreach (var t in base.LogicalChildren) yield return t; }
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleIconImageSourceProperty = BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { PushPage(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.Count == 0 ? null : _stack[_stack.Count - 1];
        public Page RootPage => _stack.Count == 0 ? null : _stack[0];
        public IReadOnlyList<Page> Pages => _stack.ToList();
        internal List<Page> Stack => _stack;
        internal override Page ShownChild => CurrentPage;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public override IEnumerable<Element> LogicalChildren => _stack.Cast<Element>().Concat(base.LogicalChildren).ToList();

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        void PushPage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack");
            _stack.Add(page);
            AddChild(page);
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            PushPage(page);
            if (IsAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            _stack.RemoveAt(_stack.Count - 1);
            if (IsAppeared) { page.SendDisappearing(); CurrentPage.SendAppearing(); }
            RemoveChild(page);
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            if (IsAppeared) { top.SendDisappearing(); CurrentPage.SendAppearing(); }
            foreach (var p in removed) RemoveChild(p);
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(RootPage));
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            int i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be in the navigation stack");
            _stack.Insert(i, page);
            AddChild(page);
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage) { PopAsync(); return; }
            if (_stack.Remove(page)) RemoveChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (_stack.Count > 1) { PopAsync(); return true; }
            return false;
        }
    }

    [ContentProperty("Children")]
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> _children;
        T _current;

        protected MultiPage()
        {
            _children = new ElementCollection<T>(this);
            _children.CollectionChanged += (s, e) =>
            {
                if (CurrentPage == null && _children.Count > 0) CurrentPage = _children[0];
                else if (CurrentPage != null && !_children.Contains(CurrentPage)) CurrentPage = _children.FirstOrDefault();
            };
        }

        /// <summary>
        /// Only the Children list is kept; Xamarin.Forms MultiPage can also build its children from
        /// ItemsSource and ItemTemplate, which this stub does not offer.
        /// </summary>
        public IList<T> Children => _children;
        public object SelectedItem { get => CurrentPage; set { if (value is T t) CurrentPage = t; } }
        internal override Page ShownChild => CurrentPage;

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (ReferenceEquals(_current, value)) return;
                var old = _current;
                OnPropertyChanging();
                _current = value;
                if (IsAppeared) { old?.SendDisappearing(); value?.SendAppearing(); }
                OnPropertyChanged();
                OnCurrentPageChanged();
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentPageChanged;
        protected virtual void OnCurrentPageChanged() { }

        public override IEnumerable<Element> LogicalChildren => _children.Cast<Element>().Concat(base.LogicalChildren).ToList();
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
    }

    // Shell: the current one is the application's MainPage when that is a Shell; routes are not kept here.
    public class Shell : Page
    {
        public static Shell Current => Application.Current?.MainPage as Shell;
        /// <summary>
        /// Completes without changing any page; Xamarin.Forms navigates the Shell to the given
        /// route.
        /// </summary>
        public Task GoToAsync(string state) => Task.CompletedTask;
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page _master, _detail;

        /// <summary>
        /// Accepts a master page with no Title; Xamarin.Forms throws InvalidOperationException when
        /// the Master page's Title is not set.
        /// </summary>
        public Page Master
        {
            get => _master;
            set
            {
                if (_master == value) return;
                if (value == null) throw new ArgumentNullException(nameof(value));
                var old = _master;
                _master = value;
                ReplaceChild(old, value);
                if (IsAppeared) { old?.SendDisappearing(); value.SendAppearing(); }
                OnPropertyChanged();
            }
        }

        public Page Detail
        {
            get => _detail;
            set
            {
                if (_detail == value) return;
                if (value == null) throw new ArgumentNullException(nameof(value));
                var old = _detail;
                _detail = value;
                ReplaceChild(old, value);
                if (IsAppeared) { old?.SendDisappearing(); value.SendAppearing(); }
                OnPropertyChanged();
            }
        }

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }
        public event EventHandler IsPresentedChanged;

        internal override Page ShownChild => Detail;

        public override IEnumerable<Element> LogicalChildren
        {
            get { if (_master != null) yield return _master; if (_detail != null) yield return _detail; foreach (var t in base.LogicalChildren) yield return t; }
        }

        protected override void OnAppearing() { base.OnAppearing(); Master?.SendAppearing(); }
        protected override void OnDisappearing() { Master?.SendDisappearing(); base.OnDisappearing(); }

        protected override bool OnBackButtonPressed() => Detail != null && Detail.SendBackButtonPressed();
    }

    /// <summary>What a DisplayAlert / DisplayActionSheet / DisplayPromptAsync asks; answered through Dialogs.Handler.</summary>
    public sealed class AlertRequest
    {
        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>();

        public AlertRequest(Page page, bool isActionSheet, string title, string message, string accept, string cancel, string destruction, string[] buttons)
        {
            Page = page; IsActionSheet = isActionSheet; Title = title; Message = message; Accept = accept; Cancel = cancel; Destruction = destruction;
            Buttons = buttons ?? new string[0];
        }

        public Page Page { get; }
        public bool IsActionSheet { get; }
        public bool IsPrompt { get; internal set; }
        public string InitialValue { get; internal set; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Every choice offered, in the order a user sees them.</summary>
        public IReadOnlyList<string> Choices
            => (IsActionSheet ? new[] { Destruction }.Concat(Buttons).Concat(new[] { Cancel }) : new[] { Accept, Cancel }).Where(s => s != null).ToList();

        /// <summary>Completes WaitForAnswer (for handlers that wait for a user or a test).</summary>
        public void Answer(string button) => _answer.TrySetResult(button);
        public Task<string> WaitForAnswer() => _answer.Task;
        public bool IsAnswered => _answer.Task.IsCompleted;
        internal bool WaitedOn { get; set; }

        public override string ToString()
            => $"[{(IsActionSheet ? "ActionSheet" : IsPrompt ? "Prompt" : "Alert")}] {Title}{(Message != null ? ": " + Message : "")} ({string.Join(" | ", Choices)})";
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>
    /// Where DisplayAlert/DisplayActionSheet/DisplayPromptAsync go. Handler gets the request and returns the chosen
    /// button's text (for prompts, the typed text; null = cancelled). Default: answers at once with the Cancel text
    /// (so DisplayAlert(..., accept, cancel) gives false). Every request is also appended to Log.
    /// </summary>
    public static class Dialogs
    {
        public static readonly Func<AlertRequest, Task<string>> CancelAtOnce = r => Task.FromResult(r.IsPrompt ? null : r.Cancel);

        public static Func<AlertRequest, Task<string>> Handler { get; set; } = CancelAtOnce;

        /// <summary>Requests shown so far (tests may Clear it).</summary>
        public static List<AlertRequest> Log { get; } = new List<AlertRequest>();

        /// <summary>The latest request not answered yet (when the handler waits), else null.</summary>
        public static AlertRequest Pending { get { lock (Log) return Log.LastOrDefault(r => !r.IsAnswered && r.WaitedOn); } }

        /// <summary>A handler that leaves the request open until someone calls Answer (e.g. the host's "answer" command).</summary>
        public static readonly Func<AlertRequest, Task<string>> WaitForAnswer = r => { r.WaitedOn = true; return r.WaitForAnswer(); };

        internal static async Task<string> Show(AlertRequest request)
        {
            lock (Log) Log.Add(request);
            var h = Handler ?? CancelAtOnce;
            var answer = await h(request);
            request.Answer(answer);
            return answer;
        }
    }
}
