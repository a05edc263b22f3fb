/*
 * Shows a prima nota entry flagged IsCld in light coral; any other value keeps the default colour.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class CldColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cld = value as PrimaNotaItem;
            if (cld == null) return Color.Default;
            else if (cld.IsCld) return Color.LightCoral;                      
            else return Color.Default;
        }

        /// <summary>
        /// One-way converter: ConvertBack always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
