/*
 * Shows a supplier with Disabilitato set in light grey; other suppliers and non-supplier values
 * keep the default colour.
 */
using System;
using Xamarin.Forms;
using MelleZo.Models;

namespace MelleZo.Converters
{
    class ColorDisabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fornitore = value as MelleZo.Models.Fornitore;
            if (fornitore == null) return Color.Default;
            else if (fornitore.Disabilitato) return Color.LightGray;
            else return Color.Default;
        }

        /// <summary>
        /// Converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
