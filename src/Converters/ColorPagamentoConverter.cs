/*
 * Colours payment-related rows by how settled they are, choosing the rule from the exact runtime
 * type of the bound value.
 */
using MelleZo.Models;
using MelleZo.Util;
using System;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ColorPagamentoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For AtomPagamento and PagamentoItem, settled wins over overdue, so a settled overdue
            // item is green; an unsettled item that is not overdue is yellow.
            if(value == null) return Color.Default;
            else if (value.GetType() == typeof(AtomPagamento))
            {
                var pago = value as AtomPagamento;
                if (pago == null) return Color.Default;
                else if (pago.Saldato) return Color.LightGreen;
                else if(pago.IsScaduto) return Color.LightCoral;                
                else return Color.Yellow;
            }
            else if (value.GetType() == typeof(PagamentoItem))
            {
                var pagozzo = value as PagamentoItem;
                if (pagozzo == null) return Color.Default;
                else if (pagozzo.IsSaldato) return Color.LightGreen;
                else if (pagozzo.IsScaduto) return Color.LightCoral;
                else return Color.Yellow;
            }
            else if (value.GetType() == typeof(Pagamento))
            {
                // Pagamento only tells pending (coral) from not pending (green).
                var pagamen = value as Pagamento;
                if (pagamen == null) return Color.Default;
                else if (pagamen.InSospeso) return Color.LightCoral;
                else return Color.LightGreen;
            }
            else
            {
                // A prima nota row of type "DOC_INGRESSO" is coral when its incoming document is
                // found through Riferimento.IdDocumento and NonSaldata returns true. Every other
                // case, including unknown types, gets the default colour.
                if (value.GetType() == typeof(PrimaNotaItem))
                {
                    var prnota = value as PrimaNotaItem;
                    if(prnota == null) return Color.Default;
                    else if (prnota.Tipo == "DOC_INGRESSO")
                    {
                        var doc = AppManager.DDTIngresso.GetItem(prnota.Riferimento.IdDocumento);
                        if (doc != null && doc.NonSaldata())
                            return Color.LightCoral;
                    }
                }
                return Color.Default;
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
