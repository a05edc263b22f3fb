// Stand-in for Xamarin.Forms (not the real library): Color.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        readonly bool _isValue;   // false for Color.Default

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); _isValue = true;
        }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => !_isValue;

        /// <summary>
        /// In this stub, Default has R, G, B and A all 0, with IsDefault true. Xamarin.Forms
        /// reports -1 for each component of Color.Default.
        /// </summary>
        public static Color Default => default(Color);
        /// <summary>The platform accent colour (settable by a host).</summary>
        public static Color Accent { get; set; } = FromRgb(0x00, 0x78, 0xD7);

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        public static Color FromHex(string hex)
        {
            if (hex == null) return Default;
            hex = hex.Trim().TrimStart('#');
            int H(int i, int n) => int.Parse(hex.Substring(i, n), NumberStyles.HexNumber);
            int D(int i) { var v = H(i, 1); return v * 16 + v; }
            switch (hex.Length)
            {
                case 3: return FromRgb(D(0), D(1), D(2));
                case 4: return FromRgba(D(1), D(2), D(3), D(0));
                case 6: return FromRgb(H(0, 2), H(2, 2), H(4, 2));
                case 8: return FromRgba(H(2, 2), H(4, 2), H(6, 2), H(0, 2));
                default: return Default;
            }
        }

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);

        public string ToHex()
        {
            if (IsDefault) return "";
            int C(double v) => (int)Math.Round(v * 255);
            return "#" + C(A).ToString("X2") + C(R).ToString("X2") + C(G).ToString("X2") + C(B).ToString("X2");
        }

        public bool Equals(Color o) => _isValue == o._isValue && R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (R, G, B, A, _isValue).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        /// <summary>
        /// Here ToString gives "Default", a field name such as "Red", or "#AARRGGBB" hex.
        /// Xamarin.Forms formats a colour as "[Color: A=..., R=..., G=..., B=..., Hue=...,
        /// Saturation=..., Luminosity=...]".
        /// </summary>
        public override string ToString()
        {
            if (IsDefault) return "Default";
            foreach (var kv in Named) if (kv.Value.Equals(this)) return kv.Key;
            return ToHex();
        }

        // Named colours (values as in Xamarin.Forms / CSS)
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Aqua = FromRgb(0, 255, 255);
        public static readonly Color Aquamarine = FromRgb(127, 255, 212);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color BlueViolet = FromRgb(138, 43, 226);
        public static readonly Color Brown = FromRgb(165, 42, 42);
        public static readonly Color Crimson = FromRgb(220, 20, 60);
        public static readonly Color Cyan = FromRgb(0, 255, 255);
        public static readonly Color DarkBlue = FromRgb(0, 0, 139);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color DarkGreen = FromRgb(0, 100, 0);
        public static readonly Color DarkRed = FromRgb(139, 0, 0);
        public static readonly Color ForestGreen = FromRgb(34, 139, 34);
        public static readonly Color Fuchsia = FromRgb(255, 0, 255);
        public static readonly Color Gold = FromRgb(255, 215, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color LightBlue = FromRgb(173, 216, 230);
        public static readonly Color LightCoral = FromRgb(240, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color LightGreen = FromRgb(144, 238, 144);
        public static readonly Color Lime = FromRgb(0, 255, 0);
        public static readonly Color Magenta = FromRgb(255, 0, 255);
        public static readonly Color Maroon = FromRgb(128, 0, 0);
        public static readonly Color MediumVioletRed = FromRgb(199, 21, 133);
        public static readonly Color Navy = FromRgb(0, 0, 128);
        public static readonly Color Olive = FromRgb(128, 128, 0);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color Pink = FromRgb(255, 192, 203);
        public static readonly Color Purple = FromRgb(128, 0, 128);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color Teal = FromRgb(0, 128, 128);
        public static readonly Color Violet = FromRgb(238, 130, 238);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
        public static readonly Color Yellow = FromRgb(255, 255, 0);

        static Dictionary<string, Color> _named;
        /// <summary>
        /// Only the public static Color fields declared in this stub become names. TryParse and
        /// ToString therefore know far fewer colour names than the full named set Xamarin.Forms
        /// defines.
        /// </summary>
        static Dictionary<string, Color> Named
        {
            get
            {
                if (_named != null) return _named;
                var d = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
                foreach (var f in typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (f.FieldType == typeof(Color)) d[f.Name] = (Color)f.GetValue(null);
                return _named = d;
            }
        }

        /// <summary>Parses "Red", "#RGB", "#RRGGBB", "#AARRGGBB", "Default", "Accent", "Color.Red".</summary>
        public static bool TryParse(string s, out Color c)
        {
            c = Default;
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Trim();
            if (s.StartsWith("Color.")) s = s.Substring(6);
            if (s.StartsWith("#")) { c = FromHex(s); return true; }
            if (s.Equals("Default", StringComparison.OrdinalIgnoreCase)) return true;
            if (s.Equals("Accent", StringComparison.OrdinalIgnoreCase)) { c = Accent; return true; }
            return Named.TryGetValue(s, out c);
        }
    }

    public sealed class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (Color.TryParse(value, out var c)) return c;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.Color");
        }
    }
}
