using MelleZo.Models;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    //Codice IVA <-> il suo codice (le pagine scelgono l'IVA fra i nomi NomiIVA)
    class CodiceIVAConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as CodiceIVA)?.Codice;
        }

        /// <summary>
        /// A code not found in AppManager.CodiciIVA gives null, so the bound CodiceIVA becomes
        /// null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var codice = value as string;
            return AppManager.CodiciIVA.Items.FirstOrDefault(o => o.Codice == codice);
        }
    }
}
