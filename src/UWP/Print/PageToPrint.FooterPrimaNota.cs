/*
 * Builds bordered table rows for a printed page as two static helpers on the partial PageToPrint
 * page. AddFooterPrimaNotaItem appends one empty row of eight outlined cells to a grid whose
 * columns the caller has already defined. AddHeaderPagamentiItem sets up ten weighted columns and
 * one auto-height row on a grid, then fills that row with captioned header cells. Both methods
 * draw cell lines with the brush the caller passes in. They add every cell straight to the grid's
 * Children and then place it with the Grid.Column and Grid.Row attached properties.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Printing;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;


namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Adds a new row definition but places the cells at the caller's riga, which is never
        /// checked against the new row. For example, a grid that already has 3 rows gets row index
        /// 3, so riga must be 3 for the borders to sit in the row just added. Column definitions
        /// are not created here, so they must already exist on gridlotti.
        /// </summary>
        internal static void AddFooterPrimaNotaItem(Grid gridlotti, int riga, SolidColorBrush colorebold)
        {
            // The cells have no content, so star sizing gives this row a share of the grid's
            // leftover height rather than sizing it to its content.
            gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Thickness order is left, top, right, bottom, so each cell draws only its left and
            // bottom lines. The line above comes from the previous row's bottom edge, and each
            // cell's right edge is the next cell's left line, which keeps lines from doubling up.
            Border borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 0);
            Grid.SetRow(borderx, riga);

            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 1);
            Grid.SetRow(borderx, riga);

            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 2);
            Grid.SetRow(borderx, riga);

            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 3);
            Grid.SetRow(borderx, riga);

            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 4);
            Grid.SetRow(borderx, riga);

            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 5);
            Grid.SetRow(borderx, riga);

            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 6);
            Grid.SetRow(borderx, riga);

            // The last column also draws its right edge, which closes the table on that side.
            borderx = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 1) };
            gridlotti.Children.Add(borderx);
            Grid.SetColumn(borderx, 7);
            Grid.SetRow(borderx, riga);
        }

        /// <summary>
        /// Appends ten columns and one row to gridpag without clearing any existing definitions, so
        /// calling this twice on the same grid leaves twenty columns. The header captions always go
        /// into row 0.
        /// </summary>
        internal static void AddHeaderPagamentiItem(Grid gridpag, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // One font size is shared by all ten captions, so changing it here resizes the whole
            // header row.
            var fontsize = 10;
            Border borderx;
            // The star weights 3,2,1,1,2,1,1,1,1,1 sum to 14, so each column gets weight/14 of the
            // width. On a 700 px wide grid the first column gets 150 px and each weight-1 column
            // gets 50 px.
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });            
            // An Auto row is as tall as its tallest caption plus the border lines, unlike the star
            // rows the footer helper adds.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Each caption sits inside a Border that supplies both the background fill and the
            // cell lines. Header cells also draw a top line, because no row above them supplies
            // one.
            var tx = new TextBlock { FontSize = fontsize, Text = "Fornitore/Cliente", HorizontalTextAlignment = TextAlignment.Center };
            // The Border's thickness is 1,1,0,1, so the right edge is left to the next cell's left
            // line, as in the footer rows.
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 0);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Documento", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 1);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Numero", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 2);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Data", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 3);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Metodo", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 4);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Scadenza", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 5);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Importo", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 6);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Pagato", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 7);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Saldo", HorizontalTextAlignment = TextAlignment.Center };
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 8);
            Grid.SetRow(borderx, 0);

            tx = new TextBlock { FontSize = fontsize, Text = "Rata", HorizontalTextAlignment = TextAlignment.Center };
            // This is the only header cell with a right line, which closes the header on the
            // right, as column 7 does in the footer rows.
            borderx = new Border { Child = tx, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
            gridpag.Children.Add(borderx);
            Grid.SetColumn(borderx, 9);
            Grid.SetRow(borderx, 0);
        }    }
}
