/*
 * Value converters for Xamarin.Forms bindings, all one-way since each ConvertBack throws. FInto
 * ignores the bound value and sizes a grid row or column from the workstation kind. The two
 * Ricarico converters map a decimal into one of three colour bands, using the same thresholds but
 * darker or lighter colours.
 */
using System;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class FInto : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Amministrativa gets a star size that takes the remaining space; every other
            // workstation kind collapses the row or column to zero height or width.
            if (AppManager.Postazione == TipoPostazione.Amministrativa)
                return new GridLength(1, GridUnitType.Star);
            else
                return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    class RicaricoConverter: Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws unless the value is a boxed decimal. The bounds are strict: 30.5
            // gives DarkGreen, 30 gives Gold, and 15 gives Red.
            var val = (decimal)value;
            if (val > 30)
                return Xamarin.Forms.Color.DarkGreen;
            else if (val > 15)
                return Xamarin.Forms.Color.Gold;
            else
                return Xamarin.Forms.Color.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    class RicaricoConverter2 : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The thresholds match RicaricoConverter, so both converters band the same value the
            // same way, here with the lighter colour set.
            var val = (decimal)value;
            if (val > 30)
                return Xamarin.Forms.Color.LightGreen;
            else if (val > 15)
                return Xamarin.Forms.Color.Yellow;
            else
                return Xamarin.Forms.Color.LightCoral;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
