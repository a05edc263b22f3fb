/*
 * Shows a nullable boolean as "SI", "NO" or "NON APPLICABILE" and parses those labels back.
 */
using System;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "NON APPLICABILE";
            if(value.ToString().ToLower() == "true")
                return "SI";
            else
                return "NO";
        }

        

        /// <summary>
        /// Only the exact upper-case labels are recognised; any other text, such as "si", comes
        /// back as false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.ToString() == "NON APPLICABILE") return null;
            else if (value.ToString() == "SI") return true;
            else return false;
        }
    }
}
