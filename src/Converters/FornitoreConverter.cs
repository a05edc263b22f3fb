/*
 * One-way display converter from a supplier id to that supplier's Text in AppManager.Fornitori.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    /// <summary>
    /// id del fornitore -> il suo nome (come ClienteConverter per i clienti)
    /// </summary>
    class FornitoreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "";
            // The value is compared as a string, so any id type works. An unknown id, like null,
            // shows as an empty string.
            var fo = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == value.ToString());
            return fo?.Text ?? "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
