/*
 * Turns the color that ColorLottoUsatoConverter picks for a sold lot's row into the text that
 * explains it; any other color gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    //Testo della riga di un lotto venduto: spiega il colore dato da ColorLottoUsatoConverter (clov)
    class TestoLottoUsatoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The color converter runs with the same value and parameter, so the text always
            // follows its choice; that converter must return a Color for the cast to succeed.
            var colore = (Color)new ColorLottoUsatoConverter().Convert(value, typeof(Color), parameter, culture);
            // These colors must match those in ColorLottoUsatoConverter; a color changed there
            // falls through to "" here.
            if (colore == Color.Fuchsia) return "Peso per collo fuori media";
            if (colore == Color.MediumVioletRed) return "Prezzo sotto il ricarico";
            if (colore == Color.LightCoral) return "Peso e colli oltre la giacenza";
            if (colore == Color.Yellow) return "Peso o colli oltre la giacenza";
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
