/*
 * Gives each list row a background color from its position in the ListView passed as parameter:
 * rows at odd indexes (second, fourth…) get WhiteSmoke, all others the default.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    //Righe alterne di una lista (parametro: la ListView) a colori invertiti
    class InvertitiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var righe = (parameter as ListView)?.ItemsSource as IEnumerable;
            if (righe == null || value == null)
                return Color.Default;
            // The whole ItemsSource is copied on every call. An item that is not found gives -1,
            // and -1 % 2 is -1, so the row keeps the default color.
            int indice = righe.Cast<object>().ToList().IndexOf(value);
            return indice % 2 == 1 ? Color.WhiteSmoke : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
