// Stand-in for Xamarin.Forms (not the real library): DataTemplate.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    /// <summary>
    /// Templates make content on demand: CreateContent runs LoadTemplate, and a DataTemplate then
    /// copies its stored values and bindings onto a BindableObject result, with SetValue and
    /// SetBinding on one property replacing each other. CreateCell turns a template's content into
    /// a list row's Cell, wrapping a View in a ViewCell. When there is no template, or the content
    /// is neither a Cell nor a View, it falls back to a TextCell showing item.ToString().
    /// </summary>
    public class ElementTemplate
    {
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) { Type = type ?? throw new ArgumentNullException(nameof(type)); LoadTemplate = () => Activator.CreateInstance(type); }
        internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        internal Type Type { get; }
        /// <summary>Makes one copy of the content (the XAML loader sets it for inline templates).</summary>
        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (LoadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            var o = LoadTemplate();
            SetupContent(o);
            return o;
        }

        internal virtual void SetupContent(object content) { }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        public void SetBinding(BindableProperty property, BindingBase binding) { Values.Remove(property); Bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { Bindings.Remove(property); Values[property] = value; }

        internal override void SetupContent(object content)
        {
            if (!(content is BindableObject b)) return;
            foreach (var kv in Values) b.SetValue(kv.Key, kv.Value);
            foreach (var kv in Bindings) b.SetBinding(kv.Key, kv.Value);
        }
    }

    public static class DataTemplateExtensions
    {
        /// <summary>Creates the content for item; a View is wrapped in a ViewCell when a Cell is expected.</summary>
        public static Cell CreateCell(this DataTemplate self, object item, BindableObject container)
        {
            var o = self?.CreateContent();
            if (o is Cell c) return c;
            if (o is View v) return new ViewCell { View = v };
            return new TextCell { Text = item?.ToString() };
        }
    }
}
