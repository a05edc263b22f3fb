// Stand-in for Xamarin.Forms (not the real library): Element, VisualElement, View, name scopes and resource lookup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        Element _parent;
        internal Dictionary<string, object> NameScope;

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }
        public string ClassId { get; set; }
        public string AutomationId { get; set; }

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnPropertyChanging(nameof(Parent));
                _parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>The logical children (content, layout children, cells, toolbar items...), for hosts walking the tree.</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        /// <summary>All descendants, depth first.</summary>
        public IEnumerable<Element> Descendants()
        {
            foreach (var c in LogicalChildren.ToList())
            {
                if (c == null) continue;
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        protected virtual void OnParentSet() { }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this) child.Parent = null;
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        internal void AddChild(Element child) { if (child != null) OnChildAdded(child); }
        internal void RemoveChild(Element child) { if (child != null) OnChildRemoved(child); }

        /// <summary>Swaps a single child (Content, Detail...): unparents the old one, parents the new one.</summary>
        internal void ReplaceChild(object oldValue, object newValue)
        {
            if (oldValue is Element o) RemoveChild(o);
            if (newValue is Element n) AddChild(n);
        }

        protected override void OnBindingContextChanged()
        {
            var ctx = BindingContext;
            foreach (var c in LogicalChildren.ToList())
                if (c != null) SetInheritedBindingContext(c, ctx);
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Here the name is searched in this element's scope and then in each ancestor's, giving
        /// null when none holds it. Xamarin.Forms looks only in the nearest name scope and throws
        /// InvalidOperationException when the element has none.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out var o)) return o;
            return null;
        }

        public T FindByName<T>(string name) => (T)FindByName(name);

        /// <summary>Registers a name in this element's name scope (creating it).</summary>
        public void RegisterName(string name, object scopedElement)
        {
            if (NameScope == null) NameScope = new Dictionary<string, object>();
            // A name that is already registered is silently replaced here. A Xamarin.Forms
            // NameScope throws ArgumentException for a duplicate name.
            NameScope[name] = scopedElement;
        }

        /// <summary>Looks a resource up through this element and its ancestors, then the application.</summary>
        public bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                if (e is VisualElement ve && ve.HasResources && ve.Resources.TryGetValue(key, out value)) return true;
                if (e is Application app && app.HasResources && app.Resources.TryGetValue(key, out value)) return true;
            }
            var cur = Application.Current;
            if (cur != null && cur.HasResources && cur.Resources.TryGetValue(key, out value)) return true;
            return SystemResources.TryGet(key, out value);
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyle((Style)n));
        /// <summary>
        /// IsFocusedProperty is an ordinary property here, so any caller can SetValue it. In
        /// Xamarin.Forms it is read-only and set only through a private key.
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        ResourceDictionary _resources;
        bool _implicitStyleDone;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        internal bool HasResources => _resources != null;
        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); }
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        /// <summary>
        /// In this stub, Focus always marks the element focused and returns true. Xamarin.Forms
        /// raises a focus request for the platform and returns false when no renderer handles it.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            SetValueCore(IsFocusedProperty, true, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValueCore(IsFocusedProperty, false, true);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Gives the element a size, as a platform would (calls OnSizeAllocated).</summary>
        public void Layout(Rectangle bounds)
        {
            bool changed = bounds.Width != Width || bounds.Height != Height;
            X = bounds.X; Y = bounds.Y; Width = bounds.Width; Height = bounds.Height;
            if (changed) { OnSizeAllocated(Width, Height); SizeChanged?.Invoke(this, EventArgs.Empty); }
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            ApplyImplicitStyle();
        }

        internal void ApplyImplicitStyle()
        {
            if (_implicitStyleDone || Style != null || Parent == null) return;
            for (var t = GetType(); t != null && t != typeof(Element); t = t.BaseType)
                if (TryGetResource(t.FullName, out var s) && s is Style st && (t == GetType() || st.ApplyToDerivedTypes))
                {
                    _implicitStyleDone = true;
                    st.ApplyTo(this);
                    return;
                }
        }

        /// <summary>
        /// A new Style here applies its setters on top of the old style's values without removing
        /// them. Xamarin.Forms unapplies the previous style first.
        /// </summary>
        void ApplyStyle(Style style)
        {
            _implicitStyleDone = true;
            style?.ApplyTo(this);
        }
    }

    public interface IGestureRecognizer { }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new ObservableCollection<IGestureRecognizer>();
    }

    /// <summary>A collection of child elements that parents what is added and unparents what is removed.</summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;
        public ElementCollection(Element owner) { _owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            _owner.AddChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.RemoveChild(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _owner.RemoveChild(old);
            _owner.AddChild(item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var o in old) _owner.RemoveChild(o);
        }
    }
}
