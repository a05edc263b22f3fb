/*
 * Turns a bound Arrivo into a highlight colour: yellow when its IdDocumento is null or empty, the
 * default colour otherwise or when the value is not an Arrivo. Converting back throws
 * NotSupportedException.
 */
using System;
using Xamarin.Forms;
using MelleZo.Models;

namespace MelleZo.Converters
{
    public class ArriviColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Arrivo a = value as Arrivo;
            if (a == null)
                return Color.Default;
            if (string.IsNullOrEmpty(a.IdDocumento) )
                return Color.Yellow;
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
