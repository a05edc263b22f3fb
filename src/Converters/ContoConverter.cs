/*
 * Converts between an account id and the matching Conto object in AppManager.Conti.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ContoConverter : IValueConverter
    {
        /// <summary>
        /// Returns the Conto object itself, not text; a null value gives an empty string and an
        /// unknown id gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "";
            else
            {
                var cliente = AppManager.Conti.Items.FirstOrDefault(o => o.Id == value.ToString());
                return cliente;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a Conto gives null, so only a Conto comes back as its Id.
            if (string.IsNullOrEmpty(value?.ToString())) return null;
            else
            {
                var cliente = value as MelleZo.Models.Conto;
                if (cliente != null)
                {
                    return cliente.Id;
                }
                else
                    return null;
            }
        }
    }
}
