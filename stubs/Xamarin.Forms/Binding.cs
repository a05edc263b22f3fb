// Stand-in for Xamarin.Forms (not the real library): Binding, the binding engine and value conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class BindingBase
    {
        /// <summary>
        /// Binding properties can be changed at any time here, while Xamarin.Forms throws
        /// InvalidOperationException once the binding is applied. Path and Mode are read once, when
        /// SetBinding builds its expression; Converter, StringFormat, Source and the fallback
        /// values are read again on each apply.
        /// </summary>
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }
        /// <summary>
        /// A null or blank path is accepted and binds to the source itself; Xamarin.Forms throws
        /// ArgumentNullException or ArgumentException.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }

        public override string ToString() => "{Binding " + Path + "}";
    }

    /// <summary>One binding applied to one target property.</summary>
    internal sealed class BindingExpression
    {
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler handler)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        readonly PathPart[] _parts;
        bool _pushing, _detached;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            Target = target; Property = property; Binding = binding;
            var b = binding as Binding;
            _parts = PathPart.Parse(b?.Path);
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }

        public BindableObject Target { get; }
        public BindableProperty Property { get; }
        public BindingBase Binding { get; }
        public BindingMode Mode { get; }

        object SourceObject
        {
            get
            {
                var b = Binding as Binding;
                if (b?.Source != null) return b.Source;
                return Property == BindableObject.BindingContextProperty ? Target.InheritedContext : Target.BindingContext;
            }
        }

        public void Detach() { _detached = true; Unsubscribe(); }

        public void Apply()
        {
            if (_detached) return;
            Unsubscribe();
            if (Mode == BindingMode.OneWayToSource) { PushToSource(Target.GetValue(Property)); return; }
            bool subscribe = Mode != BindingMode.OneTime;
            var source = SourceObject;
            bool ok = Walk(source, _parts.Length, subscribe, out var value);
            if (_pushing) return;
            var b = Binding as Binding;
            if (!ok) value = Binding.FallbackValue ?? Property.DefaultValue;
            else
            {
                if (b?.Converter != null) value = b.Converter.Convert(value, Property.ReturnType, b.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
                if (Binding.StringFormat != null && Property.ReturnType == typeof(string) && value != BindableProperty.UnsetValue)
                    value = string.Format(Binding.StringFormat, value);
            }
            if (value == BindableProperty.UnsetValue) value = Property.DefaultValue;
            if (!TypeConversion.TryConvert(value, Property.ReturnType, out var converted)) converted = Property.DefaultValue;
            Target.SetValueCore(Property, converted, true);
        }

        /// <summary>Walks the path from source; subscribes to each object read; false if the path can't be read.</summary>
        bool Walk(object obj, int count, bool subscribe, out object value)
        {
            value = obj;
            for (int i = 0; i < count; i++)
            {
                if (obj == null) { value = null; return false; }
                var part = _parts[i];
                if (subscribe && obj is INotifyPropertyChanged npc) Subscribe(npc, part);
                if (!part.TryGet(obj, out obj)) { value = null; return false; }
            }
            value = obj;
            return true;
        }

        void Subscribe(INotifyPropertyChanged npc, PathPart part)
        {
            PropertyChangedEventHandler h = (s, e) =>
            {
                var n = e.PropertyName;
                if (string.IsNullOrEmpty(n) || n == part.Name || (part.Index != null && (n == "Item[]" || n == "Item" || n == (part.Name ?? "Item") + "[]")))
                    MainThread.InvokeOrPost(Apply);
            };
            npc.PropertyChanged += h;
            _subs.Add((npc, h));
        }

        void Unsubscribe()
        {
            foreach (var (obj, h) in _subs) obj.PropertyChanged -= h;
            _subs.Clear();
        }

        /// <summary>Target changed: write the value back to the source (TwoWay / OneWayToSource).</summary>
        public void PushToSource(object value)
        {
            if (_detached || _parts.Length == 0) return;
            var b = Binding as Binding;
            if (!Walk(SourceObject, _parts.Length - 1, false, out var parent) || parent == null) return;
            var last = _parts[_parts.Length - 1];
            var targetType = last.GetMemberType(parent);
            if (targetType == null) return;
            if (b?.Converter != null) value = b.Converter.ConvertBack(value, targetType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == BindableProperty.UnsetValue) return;
            if (!TypeConversion.TryConvert(value, targetType, out var converted, fromUserText: true)) return;
            _pushing = true;
            try { last.TrySet(parent, converted); }
            finally { _pushing = false; }
        }
    }

    /// <summary>One step of a binding path: a property name, an indexer, or both ("Items[2]").</summary>
    internal sealed class PathPart
    {
        public string Name;   // null for a bare indexer or the self path
        public string Index;  // null when not indexed
        public bool IsSelf => Name == null && Index == null;

        public static PathPart[] Parse(string path)
        {
            var list = new List<PathPart>();
            if (string.IsNullOrWhiteSpace(path)) return list.ToArray();
            foreach (var raw in path.Trim().Split('.'))
            {
                var seg = raw.Trim();
                if (seg.Length == 0) continue;
                while (seg.Length > 0)
                {
                    int lb = seg.IndexOf('[');
                    if (lb < 0) { list.Add(new PathPart { Name = seg }); break; }
                    int rb = seg.IndexOf(']', lb);
                    var name = lb > 0 ? seg.Substring(0, lb) : null;
                    list.Add(new PathPart { Name = name, Index = seg.Substring(lb + 1, rb - lb - 1).Trim() });
                    seg = seg.Substring(rb + 1);
                }
            }
            return list.ToArray();
        }

        internal static PropertyInfo FindProperty(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            foreach (var i in t.GetInterfaces())
            {
                var p = i.GetProperty(name);
                if (p != null) return p;
            }
            return null;
        }

        static PropertyInfo FindIndexer(Type t, out Type paramType, string index)
        {
            paramType = null;
            PropertyInfo best = null;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length != 1) continue;
                if (ps[0].ParameterType == typeof(int) && int.TryParse(index, out _)) { paramType = typeof(int); return p; }
                if (best == null || ps[0].ParameterType == typeof(string)) { best = p; paramType = ps[0].ParameterType; }
            }
            return best;
        }

        object IndexTarget(object obj)
        {
            if (Name == null) return obj;
            var p = FindProperty(obj.GetType(), Name);
            return p?.GetValue(obj);
        }

        public bool TryGet(object obj, out object value)
        {
            value = null;
            try
            {
                if (Index == null)
                {
                    var p = FindProperty(obj.GetType(), Name);
                    if (p == null || !p.CanRead) return false;
                    value = p.GetValue(obj);
                    return true;
                }
                var coll = IndexTarget(obj);
                if (coll == null) return true;
                if (coll is Array arr && int.TryParse(Index, out var ai)) { value = ai >= 0 && ai < arr.Length ? arr.GetValue(ai) : null; return true; }
                var ip = FindIndexer(coll.GetType(), out var pt, Index);
                if (ip != null && TypeConversion.TryConvert(Index, pt, out var key))
                {
                    if (coll is IList l && key is int li && (li < 0 || li >= l.Count)) return true;
                    if (coll is IDictionary d && !d.Contains(key)) return true;
                    value = ip.GetValue(coll, new[] { key });
                    return true;
                }
                if (coll is IList list && int.TryParse(Index, out var i)) { value = i >= 0 && i < list.Count ? list[i] : null; return true; }
                return false;
            }
            catch (TargetInvocationException) { value = null; return true; }
        }

        public Type GetMemberType(object obj)
        {
            if (Index == null) return FindProperty(obj.GetType(), Name)?.PropertyType;
            var coll = IndexTarget(obj);
            if (coll == null) return null;
            if (coll is Array arr) return arr.GetType().GetElementType();
            return FindIndexer(coll.GetType(), out _, Index)?.PropertyType;
        }

        public void TrySet(object obj, object value)
        {
            if (Index == null)
            {
                var p = FindProperty(obj.GetType(), Name);
                if (p != null && p.CanWrite && p.GetSetMethod() != null) p.SetValue(obj, value);
                return;
            }
            var coll = IndexTarget(obj);
            if (coll == null) return;
            if (coll is Array arr && int.TryParse(Index, out var ai)) { arr.SetValue(value, ai); return; }
            var ip = FindIndexer(coll.GetType(), out var pt, Index);
            if (ip != null && ip.CanWrite && TypeConversion.TryConvert(Index, pt, out var key)) ip.SetValue(coll, value, new[] { key });
        }
    }

    /// <summary>Value conversion used by bindings, SetValue and the XAML loader.</summary>
    public static class TypeConversion
    {
        internal static bool TryConvertForProperty(object value, BindableProperty property, out object result)
        {
            if (value == null)
            {
                result = null;
                var t = property.ReturnType;
                return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
            }
            return TryConvert(value, property.ReturnType, out result);
        }

        /// <summary>Converts value to type: identity, numbers, enums, strings (current culture), implicit operators, TypeConverters.</summary>
        public static bool TryConvert(object value, Type type, out object result, bool fromUserText = false)
        {
            result = value;
            if (type == null || type == typeof(object)) return true;
            if (value == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null) { result = Activator.CreateInstance(type); return true; }
                return true;
            }
            if (type.IsInstanceOfType(value)) return true;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null)
            {
                if (value is string es && es.Length == 0) { result = null; return true; }
                return TryConvert(value, under, out result, fromUserText);
            }
            try
            {
                if (type == typeof(string))
                {
                    result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
                    return true;
                }
                if (type.IsEnum)
                {
                    if (value is string es) { result = Enum.Parse(type, es.Trim(), true); return true; }
                    if (value is IConvertible) { result = Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture)); return true; }
                    return false;
                }
                if (value is string s)
                {
                    if (IsNumeric(type))
                    {
                        var dec = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        if (fromUserText && (s.EndsWith(dec, StringComparison.Ordinal) || s == "-0" || s == "-")) return false;
                        if (s.Trim().Length == 0) return false;
                        result = Convert.ChangeType(s, type, CultureInfo.CurrentCulture);
                        return true;
                    }
                    if (type == typeof(bool)) { result = bool.Parse(s.Trim()); return true; }
                    if (type == typeof(DateTime)) { result = DateTime.Parse(s, CultureInfo.CurrentCulture); return true; }
                    if (type == typeof(TimeSpan)) { result = TimeSpan.Parse(s, CultureInfo.CurrentCulture); return true; }
                    var tc = Xaml.XamlConverters.GetTypeConverter(type);
                    if (tc != null) { result = tc.ConvertFromInvariantString(s); return true; }
                }
                var op = FindImplicit(value.GetType(), type);
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (value is IConvertible && IsNumeric(value.GetType()) && FindImplicit(typeof(double), type) is MethodInfo dop)
                {
                    result = dop.Invoke(null, new object[] { Convert.ToDouble(value, CultureInfo.InvariantCulture) });
                    return true;
                }
                if (value is IConvertible && (IsNumeric(type) || type == typeof(bool) || type == typeof(char)))
                {
                    result = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is TargetInvocationException)
            {
            }
            result = value;
            return false;
        }

        static bool IsNumeric(Type t) => t == typeof(int) || t == typeof(double) || t == typeof(decimal) || t == typeof(float) || t == typeof(long)
            || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "op_Implicit" || m.ReturnType != to) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                }
            return null;
        }
    }
}
