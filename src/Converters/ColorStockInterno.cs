/*
 * Compares counted pieces with residual pieces: purple when there is no stock or Rilevato is zero,
 * green on an exact match, coral otherwise.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ColorStockInterno : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stock = value as Stock;
            if (stock == null || stock.Rilevato == 0) return Color.Purple;
            else if (stock.Rilevato == stock.PezziResidui) return Color.Green;
            else return Color.LightCoral;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
