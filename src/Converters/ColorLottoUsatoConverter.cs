/*
 * Picks a warning colour for an ordered lot from the stock record found by its barcode. The checks
 * run in a fixed order, and the first one that fails decides the colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MelleZo.Util;
using MelleZo.Models;

namespace MelleZo.Converters
{
    class ColorLottoUsatoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var lottousato = value as LottoOrdinato;
            if (lottousato == null) return Color.Default;
            else if (lottousato.Lotto == null) return Color.Default;
            else
            {                
                // If there is no lot or no stock for the barcode, the default colour is kept.
                var tozzo = AppManager.Magazzino.GetBarcode(lottousato.Lotto.BarCode);
                if (tozzo == null) return Color.Default;
                else
                {
                    // The scarico recorded for this ordered lot is removed from the object
                    // returned by Duplica before the residual checks below.
                    tozzo = AppManager.Magazzino.Duplica(tozzo);
                    var iconz = tozzo.Scarichi.FirstOrDefault(o => o.IdLottoOrdinato == lottousato.Id);
                    if (iconz != null) tozzo.Scarichi.Remove(iconz);

                    // Fuchsia when the average weight per package falls outside a 10% band around
                    // the lot's available quantity per package: 100 over 10 packages gives 10, the
                    // accepted range is about 9.09 to 11, so 60 over 5 (12) is flagged. The check
                    // is skipped when either package count is zero.
                    if (lottousato.Lotto.Colli > 0 && lottousato.NumeroColli > 0)
                    {
                        var peso = lottousato.Netto / lottousato.NumeroColli;
                        var minmax = lottousato.Lotto.QuantoDisponibile / lottousato.Lotto.Colli;
                        if (peso > minmax * 1.1M || peso < minmax / 1.1M)
                            return Color.Fuchsia;
                    }

                    // A price below cost plus 25% is flagged: a cost of 4 makes 5 the threshold.
                    if(lottousato.Prezzo < (lottousato.Lotto.Costo * 1.25M))
                        return Color.MediumVioletRed;

                    // Light coral when both the residual weight and the residual pieces fall short
                    // of the order, yellow when only one does.
                    if (tozzo.PesoResiduo < lottousato.Netto && tozzo.PezziResidui < lottousato.NumeroColli)
                        return Color.LightCoral;
                    else if (tozzo.PesoResiduo < lottousato.Netto || tozzo.PezziResidui < lottousato.NumeroColli)
                        return Color.Yellow;
                    else
                        return Color.Default;
                }                              
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
