/*
 * Builds one printed attendance-sheet page for the items grouped under a single date. The table is
 * built first from the group. It is then wrapped in a one-column layout of four stacked rows: page
 * number, a thin separator line, the dated title and the bordered table. The caller supplies the
 * page number and the brush used for every border.
 */
using System;
using System.Linq;
using MelleZo.Models;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        internal static Grid GetPaginaPresenza(IGrouping<DateTime, Argomento> pagina, int numeropagina, SolidColorBrush colorbold)
        {
            // The table is built before the layout so it can become the child of the border in the
            // last row.
            Grid tabella = GetPaginaPresenzaGrid(pagina, numeropagina, colorbold);
            FontFamily generalearial = FontFamily.XamlAutoFontFamily;
            int dimensioneFont = 12;
            // Used only as uniform padding for the separator border, 5 units on each side.
            int altezzariga = 5;
            Grid griglia = new Grid()
            {
                Padding = new Thickness(marginicontratto / 2, 20, marginicontratto / 2, 20)
            };
            // A single star column stretches every row to the full width left inside the padding.
            griglia.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            griglia.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            TextBlock barraintestazione = new TextBlock()
            {
                FontSize = dimensioneFont,
                Text = "Pag. " + numeropagina,
                HorizontalTextAlignment = TextAlignment.Right,
            };
            griglia.Children.Add(barraintestazione);
            Grid.SetColumn(barraintestazione, 0);
            Grid.SetRow(barraintestazione, 0);
            // This row holds an empty border drawn only along its bottom edge, giving a horizontal
            // rule under the page number.
            griglia.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            Border borderline = new Border()
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = colorbold,
                Padding = new Thickness(altezzariga, altezzariga, altezzariga, altezzariga)
            };
            griglia.Children.Add(borderline);
            Grid.SetColumn(borderline, 0);
            Grid.SetRow(borderline, 1);
            griglia.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // The date comes from the group key, and ToLongDateString formats it in the current
            // culture.
            TextBlock txtdatapresenza = new TextBlock()
            {
                FontSize = dimensioneFont,
                Text = "\rFoglio di presenza del " + pagina.Key.ToLongDateString() + "\r",
                HorizontalTextAlignment = TextAlignment.Left
            };
            // Reusing the variable leaves the page-number block already added in row 0 untouched.
            barraintestazione = txtdatapresenza;
            griglia.Children.Add(barraintestazione);
            Grid.SetColumn(barraintestazione, 0);
            Grid.SetRow(barraintestazione, 2);
            // Only this last row is star-sized, so the table gets the height the three auto rows
            // leave over.
            griglia.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            Border bordertabella = new Border()
            {
                Child = tabella,
                BorderThickness = new Thickness(1, 1, 1, 1),
                BorderBrush = colorbold,
                Padding = new Thickness(2, 2, 2, 2)
            };
            borderline = bordertabella;
            griglia.Children.Add(borderline);
            Grid.SetColumn(borderline, 0);
            Grid.SetRow(borderline, 3);
            return griglia;
        }

    }
}
