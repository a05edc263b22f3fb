/*
 * Renders payment rows into a XAML Grid that is laid out as a ten-column table for printing.
 * AddPagamentoItem appends one auto-height row and fills columns 0 to 9 with bordered text cells
 * taken from a PagamentoItem. AddFooterPagamentiItem appends one star-height row of ten empty
 * bordered cells. The cells only have left edges and, in the footer, bottom edges, so calling the
 * footer after the item rows closes the table at the bottom. Both methods expect the caller to
 * have defined the ten columns already, and to pass riga equal to the RowDefinitions count before
 * the call so that the cells land in the row just added.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.Models;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Each cell is a TextBlock wrapped in a Border that draws only a left edge in colorebold,
        /// so adjacent cells form vertical rules; column 9 also draws a right edge to close the
        /// table. Rows have no bottom edge, so consecutive rows join without horizontal lines.
        /// sfondo fills every cell of the row. Fornitore is read without a null check, so it must
        /// be set; every other reference field falls back to empty text.
        /// </summary>
        internal static void AddPagamentoItem(PagamentoItem pagamento, Grid gridpag, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Used as equal padding on all four sides of every cell, so each cell is its content
            // plus 3 units of padding on each side.
            var marginrighe = 3;
            var fontsize = 9d;

            RowDefinition newrow0 = new RowDefinition();
            // Auto height sizes the row to its tallest cell, including the padding.
            newrow0.Height = new GridLength(1, GridUnitType.Auto);
            gridpag.RowDefinitions.Add(newrow0);

            //FORNITORE
            var d0 = new TextBlock { FontSize = fontsize, Text = pagamento.Fornitore.Nome, HorizontalTextAlignment = TextAlignment.Left };
            // A thickness of (1,0,0,0) draws the left edge only; every cell before the last
            // repeats this.
            var b = new Border { Child = d0, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, riga);

            //TIPO DOC
            var d1 = new TextBlock { FontSize = fontsize, Text = pagamento.Riferimento != null ? Extensions.SplitCamelCase(Enum.GetName(typeof(TipoDocumento), pagamento.Riferimento.Tipo)) : "", HorizontalTextAlignment = TextAlignment.Left };
            // With no Riferimento the cell is empty; otherwise the enum member name of Tipo is
            // split at camel-case boundaries to produce readable words.
            b = new Border { Child = d1, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, riga);

            //NUMERO
            var d2 = new TextBlock { FontSize = fontsize, Text = pagamento.Riferimento?.NumeroDocumento ?? "", HorizontalTextAlignment = TextAlignment.Center };
            // Empty when either Riferimento or its NumeroDocumento is null.
            b = new Border { Child = d2, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, riga);

            //DATA
            var d3 = new TextBlock { FontSize = fontsize, Text = pagamento.Riferimento?.Data.ToString("d") ?? "", HorizontalTextAlignment = TextAlignment.Center  };
            // "d" is the current culture's short date pattern; a null Riferimento short-circuits
            // to empty text.
            b = new Border { Child = d3, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 3);
            Grid.SetRow(b, riga);

            //METODO
            var d4 = new TextBlock { FontSize = fontsize, Text = pagamento.Metodo ?? "", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = d4, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 4);
            Grid.SetRow(b, riga);

            //SCAD.
            var d5 = new TextBlock { FontSize = fontsize, Text = pagamento.Scadenza.ToString("d"), HorizontalTextAlignment = TextAlignment.Center };
            // Scadenza is formatted without a null fallback and uses the same short date pattern
            // as the document date.
            b = new Border { Child = d5, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 5);
            Grid.SetRow(b, riga);

            //IMP. DOVUTO
            var d6 = new TextBlock { FontSize = fontsize, Text = pagamento.ImportoDovuto.ToString("c"), HorizontalTextAlignment = TextAlignment.Center };
            // "c" uses the current culture's currency format, so the symbol and separators follow
            // the device settings.
            b = new Border { Child = d6, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 6);
            Grid.SetRow(b, riga);

            //IMP. PAGATO
            var d7 = new TextBlock { FontSize = fontsize, Text = pagamento.ImportoPagato.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            b = new Border { Child = d7, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 7);
            Grid.SetRow(b, riga);

            //IMP. RESIDUO
            var d8 = new TextBlock { FontSize = fontsize, Text = pagamento.Saldare.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            // Saldare fills the residual-amount column in the same currency format as the amounts
            // due and paid.
            b = new Border { Child = d8, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 8);
            Grid.SetRow(b, riga);

            //Rata
            var d9 = new TextBlock { FontSize = fontsize, Text = pagamento.Rata, HorizontalTextAlignment = TextAlignment.Right };
            // The right edge (1,0,1,0) on the last column closes the table on its right side.
            b = new Border { Child = d9, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(marginrighe, marginrighe, marginrighe, marginrighe), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 9);
            Grid.SetRow(b, riga);
        }

        private static int marginicontratto = 30;
        /// <summary>
        /// Adds a text-free closing row: each border has left and bottom edges, so the vertical
        /// rules continue down into this row and a horizontal line finishes the table.
        /// </summary>
        internal static void AddFooterPagamentiItem(Grid gridlotti, int riga, SolidColorBrush colorebold)
        {
            RowDefinition newrow0 = new RowDefinition();
            // A star height lets this row take any leftover height when the grid has a fixed size,
            // which stretches the vertical rules down to the bottom line.
            newrow0.Height = new GridLength(1, GridUnitType.Star);
            gridlotti.RowDefinitions.Add(newrow0);

            var b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 3);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 4);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 5);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 6);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 7);
            Grid.SetRow(b, riga);

            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 8);
            Grid.SetRow(b, riga);

            // The last footer cell adds a right edge, (1,0,1,1), so the outer frame meets the
            // bottom line at the corner.
            b = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 1) };
            gridlotti.Children.Add(b);
            Grid.SetColumn(b, 9);
            Grid.SetRow(b, riga);
        }
    }
}
