/*
 * Turns a weighing or a customer id into the customer's display text.
 */
using MelleZo.Models;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ClienteConverter : IValueConverter
    {
        /// <summary>
        /// A Pesata with Deperimento or ResoAlFornitore gets a fixed label. Any other value is
        /// treated as a customer id through ToString, and an unknown id gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "";
            else if (value.GetType() == typeof(Pesata))
            {
                var pes = value as Pesata;
                if (pes.Causale == CausalePesata.Deperimento) return "DEPERIMENTO";
                else if (pes.Causale == CausalePesata.ResoAlFornitore) return "RESO AL FORNITORE";
                else
                {
                    var co = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == pes.IdCliente);
                    return co?.Text ?? "";
                }
            }
            else
            {
                var cliente = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == value.ToString());
                return cliente?.Text ?? "";
            }            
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
