// Stand-in for Xamarin.Forms (not the real library): turning XAML attribute text into values.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    /// <summary>{DynamicResource key} kept as a value (e.g. in a Setter) until an element resolves it.</summary>
    public sealed class DynamicResourceValue
    {
        public DynamicResourceValue(string key) { Key = key; }
        public string Key { get; }
    }

    public static class XamlConverters
    {
        public static TypeConverter GetTypeConverter(Type type, MemberInfo member = null)
        {
            var attr = member?.GetCustomAttribute<TypeConverterAttribute>() ?? type?.GetCustomAttribute<TypeConverterAttribute>();
            if (attr == null)
            {
                // Xamarin.Forms puts a FontSizeConverter attribute on its FontSize properties.
                // Here, a double member named FontSize that has no attribute gets that converter
                // by name.
                if (member != null && member.Name == "FontSize" && type == typeof(double)) return new FontSizeConverter();
                return null;
            }
            var ct = attr.ConverterType ?? Type.GetType(attr.ConverterTypeName);
            return ct != null && typeof(TypeConverter).IsAssignableFrom(ct) ? (TypeConverter)Activator.CreateInstance(ct) : null;
        }

        /// <summary>Converts attribute text to type (member gives the property, for property-specific converters like FontSize).</summary>
        public static object ConvertFromString(string text, Type type, MemberInfo member = null)
        {
            if (type == null || type == typeof(string) || type == typeof(object)) return text;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return string.IsNullOrEmpty(text) ? null : ConvertFromString(text, under, member);
            var tc = GetTypeConverter(type, member);
            if (tc != null) return tc.ConvertFromInvariantString(text);
            var s = text.Trim();
            if (type.IsEnum)
            {
                var dot = s.LastIndexOf('.');
                if (dot >= 0 && !char.IsDigit(s[dot + 1])) s = s.Substring(dot + 1);
                return Enum.Parse(type, s.Replace('|', ','), true);
            }
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(double)) return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(decimal)) return decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(long)) return long.Parse(s, CultureInfo.InvariantCulture);
            if (type.IsPrimitive) return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type)) return XamlTypes.FindTypeByName(s) ?? throw new XamlParseException($"Type {s} not found");
            var op = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
            if (op != null) return op.Invoke(null, new object[] { text });
            if (TypeConversion.TryConvert(text, type, out var r)) return r;
            throw new XamlParseException($"Cannot convert \"{text}\" into {type.FullName}");
        }

        /// <summary>Converts a value (text or object) to type, for property assignment.</summary>
        public static object ConvertTo(object value, Type type, MemberInfo member = null)
        {
            if (value is string s && type != typeof(string) && type != typeof(object)) return ConvertFromString(s, type, member);
            if (value == null || type == null || type.IsInstanceOfType(value)) return value;
            return TypeConversion.TryConvert(value, type, out var r) ? r : value;
        }
    }

    /// <summary>
    /// Xamarin.Forms's XamlParseException also has a constructor that takes IXmlLineInfo and
    /// exposes it as XmlInfo. This one keeps only the message and inner exception, so the loader
    /// writes line and position into the message text.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }
}
