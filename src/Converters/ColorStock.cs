/*
 * Flags stock rows with negative residuals: coral when both weight and pieces are negative, yellow
 * for weight only, aquamarine for pieces only.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ColorStock : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stock = value as Stock;
            if (stock == null) return Color.Default;
            else if (stock.PesoResiduo < 0.000M && stock.PezziResidui < 0.000M) return Color.LightCoral;
            else if (stock.PesoResiduo < 0.000M) return Color.Yellow;
            else if (stock.PezziResidui < 0.000M) return Color.Aquamarine;
            else return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
