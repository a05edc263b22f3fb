// Stand-in for Xamarin.Forms (not the real library): ResourceDictionary, Style, Setter and the built-in device styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set => _inner[key] = value;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries.Reverse()) if (m != null && m.TryGetValue(key, out value)) return true;
            return false;
        }

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
        }

        /// <summary>Adds an implicit style (keyed by its target type's full name).</summary>
        public void Add(Style implicitStyle) => _inner[implicitStyle.TargetType.FullName] = implicitStyle;
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public bool ContainsKey(string key) => _inner.ContainsKey(key) || MergedDictionaries.Any(m => m.ContainsKey(key));
        public bool Remove(string key) => _inner.Remove(key);
        public void Clear() => _inner.Clear();
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        /// <summary>Set by the XAML loader when Property is given as text and the target type is not yet known.</summary>
        public string PropertyName { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        /// <summary>Sets each setter's value on the element where the element has no value of its own yet.</summary>
        internal void ApplyTo(BindableObject target)
        {
            var based = BasedOn;
            // BaseResourceKey is looked up once, when the style is applied. In Xamarin.Forms it is
            // a dynamic resource, so the base style follows later changes to that key.
            if (based == null && BaseResourceKey != null && target is Element el && el.TryGetResource(BaseResourceKey, out var b)) based = b as Style;
            based?.ApplyTo(target);
            foreach (var s in Setters)
            {
                var p = s.Property ?? Xaml.XamlTypes.FindBindableProperty(target.GetType(), s.PropertyName);
                if (p == null || (target.IsSet(p) && !target.StyleSet.Contains(p))) continue;
                if (s.Value is BindingBase bb) target.SetBinding(p, bb);
                else if (s.Value is Xaml.DynamicResourceValue dr)
                {
                    if (target is Element e && e.TryGetResource(dr.Key, out var v)) target.SetValue(p, Xaml.XamlConverters.ConvertTo(v, p.ReturnType));
                }
                else target.SetValue(p, Xaml.XamlConverters.ConvertTo(s.Value, p.ReturnType));
                target.StyleSet.Add(p);
            }
        }

        bool Sets(BindableProperty p) => Setters.Any(s => s.Property == p) || (BasedOn?.Sets(p) ?? false);
    }

    /// <summary>The device styles a platform supplies ({DynamicResource ListItemTextStyle} and the like).</summary>
    static class SystemResources
    {
        static Dictionary<string, object> _all;

        public static bool TryGet(string key, out object value)
        {
            if (_all == null)
            {
                Style Make(double size, Color color = default(Color))
                {
                    var s = new Style(typeof(Label));
                    s.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                    if (!color.IsDefault) s.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = color });
                    return s;
                }
                // These are fixed sizes with no colours, and each style targets Label. In
                // Xamarin.Forms each platform supplies its own device styles.
                _all = new Dictionary<string, object>
                {
                    [Device.Styles.TitleStyleKey] = Make(24),
                    [Device.Styles.SubtitleStyleKey] = Make(20),
                    [Device.Styles.BodyStyleKey] = Make(14),
                    [Device.Styles.CaptionStyleKey] = Make(12),
                    [Device.Styles.ListItemTextStyleKey] = Make(16),
                    [Device.Styles.ListItemDetailTextStyleKey] = Make(13),
                };
            }
            return _all.TryGetValue(key, out value);
        }
    }
}
