/*
 * Formats a number as currency with three decimals and parses edited text back to a decimal.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class C3Converter: IValueConverter
    {
        /// <summary>
        /// Parsing and formatting use the current culture; Decimal.Parse throws on text that is not
        /// a number.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Decimal.Parse(value.ToString()).ToString("c3");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Tries three ways in order: dots replaced by the culture's currency decimal
            // separator, then the raw text, then digits only. Where that separator is a comma,
            // "1.5" becomes "1,5" and yields 1.5.
            if (double.TryParse(value.ToString().Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator), System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture, out double dbl))
                return (decimal)dbl;
            else if (double.TryParse(value.ToString(), System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture, out dbl))
                return (decimal)dbl;
            else
            {
                // As a last resort, reads only the digits as hundredths: "ab12c34" gives 1234,
                // returned as 12.34. No digits, zero, or too many digits for a long give 0.
                var cifre = Regex.Replace(value.ToString(), @"\D", "");
                if (cifre.Length <= 0) return 0M;
                else if (!long.TryParse(cifre, out Int64 salvo)) return 0M;
                else if (salvo <= 0) return 0M;
                else
                    return (decimal)salvo / 100M;
            }
        }
    }
}
