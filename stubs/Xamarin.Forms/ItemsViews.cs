// Stand-in for Xamarin.Forms (not the real library): cells, ListView (rows materialized from the template), TableView, Picker.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Cell : Element
    {
        public const int DefaultCellHeight = 40;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        ElementCollection<MenuItem> _contextActions;

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        /// <summary>
        /// RenderHeight is just Height here, which is -1 unless set. Xamarin.Forms uses the parent
        /// ListView's or TableView's RowHeight unless HasUnevenRows is on and Height is positive,
        /// and falls back to DefaultCellHeight outside those parents.
        /// </summary>
        public double RenderHeight => Height;
        public bool HasContextActions => _contextActions != null && _contextActions.Count > 0;
        public IList<MenuItem> ContextActions => _contextActions ?? (_contextActions = new ElementCollection<MenuItem>(this));

        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public override IEnumerable<Element> LogicalChildren => (IEnumerable<Element>)_contextActions ?? Enumerable.Empty<Element>();

        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);

        /// <summary>The cell was tapped (ListView.TapRow calls this; hosts may too).</summary>
        public void SendTapped() { if (IsEnabled) OnTapped(); }
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
        /// <summary>
        /// ForceUpdateSize does nothing in this stub. Xamarin.Forms raises a size-update request so
        /// the platform can re-measure the cell.
        /// </summary>
        public void ForceUpdateSize() { }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        /// <summary>
        /// Command is consulted here only on tap, through CanExecute. Xamarin.Forms also drives the
        /// cell's IsEnabled from CanExecute and CanExecuteChanged, which this stub never does.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped()
        {
            base.OnTapped();
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                var old = _view;
                OnPropertyChanging();
                _view = value;
                ReplaceChild(old, value);
                OnPropertyChanged();
            }
        }
        public override IEnumerable<Element> LogicalChildren
        {
            get { if (_view != null) yield return _view; foreach (var c in base.LogicalChildren) yield return c; }
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    /// <summary>One group of a grouped ListView: the group object, its header cell and its rows.</summary>
    public sealed class ListViewGroup
    {
        internal ListViewGroup(object group, Cell header) { Group = group; Header = header; }
        public object Group { get; }
        public Cell Header { get; }
        public IReadOnlyList<Cell> Cells => CellList;
        internal readonly List<Cell> CellList = new List<Cell>();
        internal readonly List<object> ItemList = new List<object>();
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged(((ListView)b).ItemsSource, ((ListView)b).ItemsSource));
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild(o, n));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild(o, n));
        /// <summary>
        /// HeaderTemplate and FooterTemplate are stored but never used here, and only a Header or
        /// Footer that is itself an Element gets parented. Xamarin.Forms builds the header and
        /// footer views from these templates.
        /// </summary>
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty RefreshControlColorProperty = BindableProperty.Create(nameof(RefreshControlColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

        readonly List<Cell> _rows = new List<Cell>();
        readonly List<object> _items = new List<object>();
        readonly List<ListViewGroup> _groups = new List<ListViewGroup>();
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        bool _rebuildQueued;

        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public Color RefreshControlColor { get => (Color)GetValue(RefreshControlColorProperty); set => SetValue(RefreshControlColorProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public BindingBase GroupDisplayBinding { get; set; }
        public BindingBase GroupShortNameBinding { get; set; }
        /// <summary>
        /// The caching strategy is kept but has no effect here: Rebuild and TryApplyChange give
        /// each item its own new cell. Xamarin.Forms may recycle cells under RecycleElement.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;

        /// <summary>The rows' cells, one per item (all groups, flattened), in order.</summary>
        public IReadOnlyList<Cell> Rows => _rows.ToList();
        /// <summary>The items, in the order of Rows.</summary>
        public IReadOnlyList<object> Items => _items.ToList();
        /// <summary>The groups (only when IsGroupingEnabled).</summary>
        public IReadOnlyList<ListViewGroup> Groups => _groups.ToList();

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                var list = new List<Element>();
                if (Header is Element h) list.Add(h);
                if (IsGroupingEnabled) foreach (var g in _groups) { if (g.Header != null) list.Add(g.Header); list.AddRange(g.CellList); }
                else list.AddRange(_rows);
                if (Footer is Element f) list.Add(f);
                return list;
            }
        }

        /// <summary>Taps row index (of Rows) as a user would: selects its item (ItemSelected), taps the cell, raises ItemTapped.</summary>
        public void TapRow(int index)
        {
            if (index < 0 || index >= _rows.Count) throw new ArgumentOutOfRangeException(nameof(index));
            var cell = _rows[index];
            var item = _items[index];
            if (!IsEnabled || !cell.IsEnabled) return;
            if (SelectionMode != ListViewSelectionMode.None) SetValueFromRenderer(SelectedItemProperty, item);
            cell.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(GroupOf(index), item, IndexInGroup(index)));
        }

        /// <summary>Taps the row showing item.</summary>
        public void TapItem(object item)
        {
            int i = _items.IndexOf(item);
            if (i < 0) throw new ArgumentException("item is not in the list", nameof(item));
            TapRow(i);
        }

        public void BeginRefresh() { IsRefreshing = true; OnRefreshing(); }
        public void EndRefresh() => IsRefreshing = false;
        /// <summary>The user pulls to refresh (only when IsPullToRefreshEnabled).</summary>
        public void SendRefreshing() { if (IsPullToRefreshEnabled && IsEnabled) BeginRefresh(); }
        void OnRefreshing()
        {
            Refreshing?.Invoke(this, EventArgs.Empty);
            var cmd = RefreshCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
        }

        /// <summary>
        /// Both ScrollTo overloads ignore their arguments and do nothing in this stub.
        /// Xamarin.Forms hands the request to the platform renderer to scroll.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }

        object GroupOf(int index)
        {
            if (!IsGroupingEnabled) return null;
            foreach (var g in _groups) { if (index < g.CellList.Count) return g.Group; index -= g.CellList.Count; }
            return null;
        }

        int IndexInGroup(int index)
        {
            if (!IsGroupingEnabled) return index;
            foreach (var g in _groups) { if (index < g.CellList.Count) return index; index -= g.CellList.Count; }
            return -1;
        }

        void OnSelectedItemChanged(object item)
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : IndexInGroup(_items.IndexOf(item))));
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) => Rebuild();

        void Unwatch()
        {
            foreach (var w in _watched) w.CollectionChanged -= OnCollectionChanged;
            _watched.Clear();
        }

        void Watch(object o)
        {
            if (o is INotifyCollectionChanged ncc) { ncc.CollectionChanged += OnCollectionChanged; _watched.Add(ncc); }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MainThread.IsInvokeRequired)
            {
                if (_rebuildQueued) return;
                _rebuildQueued = true;
                MainThread.Post(() => { _rebuildQueued = false; Rebuild(); });
                return;
            }
            if (IsGroupingEnabled || sender != ItemsSource || !TryApplyChange(e)) Rebuild();
        }

        bool TryApplyChange(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        int at = e.NewStartingIndex < 0 ? _items.Count : e.NewStartingIndex;
                        if (at > _items.Count) return false;
                        int i = at;
                        foreach (var item in e.NewItems) { _items.Insert(i, item); _rows.Insert(i, MakeCell(item)); i++; }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        int at = e.OldStartingIndex;
                        int n = e.OldItems.Count;
                        if (at < 0 || at + n > _items.Count) return false;
                        for (int k = 0; k < n; k++) { var c = _rows[at]; _rows.RemoveAt(at); _items.RemoveAt(at); RemoveChild(c); }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        int at = e.NewStartingIndex;
                        if (at < 0 || at + e.NewItems.Count > _items.Count) return false;
                        int i = at;
                        foreach (var item in e.NewItems) { RemoveChild(_rows[i]); _items[i] = item; _rows[i] = MakeCell(item); i++; }
                        break;
                    }
                default: return false;
            }
            return _items.Count == ItemsSource.Cast<object>().Count();
        }

        Cell MakeCell(object item)
        {
            var template = ItemTemplate;
            Cell cell = template != null ? template.CreateCell(item, this) : new TextCell { Text = item?.ToString() };
            cell.BindingContext = item;
            AddChild(cell);
            return cell;
        }

        /// <summary>Re-creates every row from ItemsSource and the templates.</summary>
        public void Rebuild()
        {
            Unwatch();
            foreach (var c in _rows) RemoveChild(c);
            foreach (var g in _groups) if (g.Header != null) RemoveChild(g.Header);
            _rows.Clear(); _items.Clear(); _groups.Clear();
            var src = ItemsSource;
            if (src == null) return;
            Watch(src);
            var snapshot = src.Cast<object>().ToList();
            if (!IsGroupingEnabled)
            {
                foreach (var item in snapshot) { _items.Add(item); _rows.Add(MakeCell(item)); }
                return;
            }
            foreach (var group in snapshot)
            {
                Cell header;
                if (GroupHeaderTemplate != null) header = GroupHeaderTemplate.CreateCell(group, this);
                else
                {
                    header = new TextCell();
                    if (GroupDisplayBinding != null) header.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                }
                header.BindingContext = group;
                AddChild(header);
                var g = new ListViewGroup(group, header);
                _groups.Add(g);
                if (group is IEnumerable inner && !(group is string))
                {
                    Watch(group);
                    foreach (var item in inner.Cast<object>().ToList())
                    {
                        var cell = MakeCell(item);
                        g.CellList.Add(cell); g.ItemList.Add(item);
                        _rows.Add(cell); _items.Add(item);
                    }
                }
            }
        }
    }

    public abstract class TableSectionBase : Element
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TableSectionBase), Color.Default);
        protected TableSectionBase() { }
        protected TableSectionBase(string title) { Title = title; }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : Element
    {
        readonly ElementCollection<T> _children;
        protected TableSectionBase() { _children = new ElementCollection<T>(this); _children.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e); }
        protected TableSectionBase(string title) : base(title) { _children = new ElementCollection<T>(this); _children.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e); }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public override IEnumerable<Element> LogicalChildren => _children;

        public T this[int index] { get => _children[index]; set => _children[index] = value; }
        public int Count => _children.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _children.Add(item);
        public void Add(IEnumerable<T> items) { foreach (var i in items.ToList()) _children.Add(i); }
        public void Clear() => _children.Clear();
        public bool Contains(T item) => _children.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(T item) => _children.IndexOf(item);
        public void Insert(int index, T item) => _children.Insert(index, item);
        public bool Remove(T item) => _children.Remove(item);
        public void RemoveAt(int index) => _children.RemoveAt(index);
    }

    public sealed class TableSection : TableSectionBase<Cell>
    {
        public TableSection() { }
        public TableSection(string title) : base(title) { }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        public TableRoot() { }
        public TableRoot(string title) : base(title) { }
    }

    [ContentProperty(nameof(Root))]
    public class TableView : View
    {
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(TableView), -1);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(TableView), false);
        TableRoot _root;

        public TableView() : this(null) { }
        public TableView(TableRoot root) { Root = root ?? new TableRoot(); }

        public TableRoot Root
        {
            get => _root;
            set
            {
                if (_root == value) return;
                var old = _root;
                OnPropertyChanging();
                _root = value;
                ReplaceChild(old, value);
                OnPropertyChanged();
            }
        }

        public TableIntent Intent { get; set; } = TableIntent.Data;
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public override IEnumerable<Element> LogicalChildren { get { if (_root != null) yield return _root; } }
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), null);
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(Picker), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Picker), 14d);
        /// <summary>
        /// This coercion only raises values below -1 to -1. Xamarin.Forms also lowers an index past
        /// the last entry to the last valid index. Here such an index stays as set, and ItemAt maps
        /// it to a null SelectedItem.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Max(-1, (int)v),
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));

        /// <summary>
        /// Items stays writable here even when ItemsSource is set, and any edits are overwritten at
        /// the next ResetItems. Xamarin.Forms locks Items in that case and throws
        /// InvalidOperationException on changes.
        /// </summary>
        readonly ObservableCollection<string> _items = new ObservableCollection<string>();
        BindingBase _itemDisplayBinding;
        bool _syncing;

        public Picker()
        {
            _items.CollectionChanged += (s, e) => { if (!_syncing && ItemsSource == null) SyncSelection(); };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        /// <summary>The texts shown (filled from ItemsSource when that is set).</summary>
        public IList<string> Items => _items;
        public BindingBase ItemDisplayBinding { get => _itemDisplayBinding; set { _itemDisplayBinding = value; ResetItems(); } }

        public event EventHandler SelectedIndexChanged;

        /// <summary>The user picks an entry by index (keeps OneWay bindings).</summary>
        public void SendSelect(int index) { if (IsEnabled) SetValueFromRenderer(SelectedIndexProperty, index); }

        int Count => ItemsSource?.Count ?? _items.Count;

        object ItemAt(int i) => i < 0 || i >= Count ? null : ItemsSource != null ? ItemsSource[i] : _items[i];

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnSourceCollectionChanged;
            ResetItems();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MainThread.InvokeOrPost(ResetItems);

        void ResetItems()
        {
            if (ItemsSource == null) return;
            _syncing = true;
            try
            {
                _items.Clear();
                foreach (var o in ItemsSource) _items.Add(DisplayText(o));
            }
            finally { _syncing = false; }
            SyncSelection();
        }

        void SyncSelection()
        {
            var item = ItemAt(SelectedIndex);
            if (!Equals(item, SelectedItem)) SetValueFromRenderer(SelectedItemProperty, item);
        }

        string DisplayText(object o)
        {
            if (o == null) return "";
            if (_itemDisplayBinding is Binding b)
            {
                var probe = new Label { BindingContext = o };
                probe.SetBinding(Label.TextProperty, new Binding(b.Path, BindingMode.OneWay, b.Converter, b.ConverterParameter, b.StringFormat));
                return probe.Text ?? "";
            }
            return o.ToString();
        }

        void OnSelectedIndexChanged()
        {
            var item = ItemAt(SelectedIndex);
            if (!Equals(item, SelectedItem)) SetValueFromRenderer(SelectedItemProperty, item);
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object item)
        {
            int i = -1;
            if (item != null) i = ItemsSource != null ? ItemsSource.IndexOf(item) : _items.IndexOf(item as string);
            if (i != SelectedIndex && (i >= 0 || item == null)) SetValueFromRenderer(SelectedIndexProperty, i);
        }
    }
}
