/*
 * Builds the payment table of a printed page as cells in a XAML Grid. AddHeaderPagamentoCompleto
 * defines six proportional columns and fills row 0 with the headings, so it must run first on an
 * empty grid. AddPagamentoDoc, AddTotaleItem and AddFooterPagamentoItem each append one row
 * definition and place their cells at the row index the caller passes. The caller must keep that
 * index equal to the newly appended row. The border and background brushes are passed in by the
 * caller, while font size and padding are set locally in each method.
 */
using Windows.Foundation;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;


using MelleZo.UWP.Print;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {

        /// <summary>
        /// Appends one payment row: the method in column 0, the date across columns 1 and 2, the
        /// cheque number in column 3 and the amount from column 4. Each cell is a bordered
        /// TextBlock at font size 12 with 3 units of padding on every side.
        /// </summary>
        internal static void AddPagamentoDoc(MelleZo.Models.Pagamento pagamento, Grid gridpag,int riga, SolidColorBrush colorebold, SolidColorBrush sfondo) {

            // The Auto row takes the height of its tallest cell. Because the row is appended, riga
            // must equal the previous RowDefinitions count, or the cells land on a different row.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var fontsize = (double)12;
            int pad = 3;
            var testodata = new TextBlock { FontSize = fontsize, Text = pagamento.Metodo.ToString(), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            // Only the left edge is drawn, so neighbouring cells share a single vertical line
            // instead of doubling it.
            var bordodata = new Border { Child = testodata, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(pad, pad, pad, pad), Background = sfondo };
            gridpag.Children.Add(bordodata); Grid.SetColumn(bordodata, 0); Grid.SetRow(bordodata, riga);
            var testoutile = new TextBlock { FontSize = fontsize, Text = pagamento.Data.ToShortDateString(), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Left };
            var bordoutile = new Border { Child = testoutile, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(pad, pad, pad, pad), Background = sfondo };
            gridpag.Children.Add(bordoutile); Grid.SetColumn(bordoutile, 1); Grid.SetRow(bordoutile, riga);
            // A span of 2 lets the date fill columns 1 and 2, which have header weights 1 and 3.
            Grid.SetColumnSpan(bordoutile, 2);
            // The "c" format uses the current culture's currency symbol, grouping and decimal
            // places.
            var testoimporto = new TextBlock { FontSize = fontsize, Text = pagamento.Importo.ToString("c"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Right };
            var bordoimporto = new Border { Child = testoimporto, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(pad, pad, pad, pad), Background = sfondo };
            gridpag.Children.Add(bordoimporto); Grid.SetColumn(bordoimporto, 4); Grid.SetRow(bordoimporto, riga);
            Grid.SetColumnSpan(bordoimporto, 4);
            // A null cheque number becomes an empty cell, so the bordered cell is still drawn.
            var testoassegno = new TextBlock { FontSize = fontsize, Text = pagamento.NumeroAssegno ?? "", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Right };
            // This cell also draws its right edge and closes the row on that side.
            var bordoassegno = new Border { Child = testoassegno, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(pad, pad, pad, pad), Background = sfondo };
            // The cell is added after the amount but placed in column 3. Grid position depends
            // only on the attached column and row, not on the order of Children.
            gridpag.Children.Add(bordoassegno); Grid.SetColumn(bordoassegno, 3); Grid.SetRow(bordoassegno, riga);

        }

        /// <summary>
        /// Appends a bold total row with the label in column 1 and the amount in column 2. The
        /// cells have no borders or background.
        /// </summary>
        internal static void AddTotaleItem(decimal totale, Grid gridpag, int riga, SolidColorBrush colorebold) {

            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var fontsize = (double)12;
            int pad = 3;
            var testoimporto = new TextBlock { FontSize = fontsize, Text = totale.ToString("c"), FontWeight = FontWeights.Bold, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Right };
            gridpag.Children.Add(testoimporto); Grid.SetColumn(testoimporto, 2); Grid.SetRow(testoimporto, riga);
            var testocampo = new TextBlock { FontSize = fontsize, Text = "Totale", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center, FontWeight = FontWeights.Bold };
            gridpag.Children.Add(testocampo); Grid.SetColumn(testocampo, 1); Grid.SetRow(testocampo, riga);

        }

        /// <summary>
        /// Appends an empty closing row whose cells draw the bottom line of the table under columns
        /// 0 to 2.
        /// </summary>
        internal static void AddFooterPagamentoItem(Grid gridlotti, int riga, SolidColorBrush colorebold) {

            // A Star height gives this row the space left over after the Auto rows when the grid
            // has a bounded height.
            gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var bordodata = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(bordodata); Grid.SetColumn(bordodata, 0); Grid.SetRow(bordodata, riga);

            var bordoutile = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
            gridlotti.Children.Add(bordoutile); Grid.SetColumn(bordoutile, 1); Grid.SetRow(bordoutile, riga);

           
            // The last cell adds a right edge as well as the bottom line, closing the corner under
            // column 2.
            var bordoimporto = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 1) };
            gridlotti.Children.Add(bordoimporto); Grid.SetColumn(bordoimporto, 2); Grid.SetRow(bordoimporto, riga);

        }

        /// <summary>
        /// Adds the six column definitions and the heading row at index 0. Calling it again on the
        /// same grid would append six more columns and place a second header over row 0.
        /// </summary>
        internal static void AddHeaderPagamentoCompleto(Grid gridpag, SolidColorBrush colorebold, SolidColorBrush sfondo) {



            // The star weights are 1, 1, 3, 3, 1, 1, for a total of 10. On a grid 500 units wide,
            // the columns get 50, 50, 150, 150, 50 and 50.
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Headings use font size 10, smaller than the 12 used for the data rows.
            var fontsize = 10;
            var testodata = new TextBlock { FontSize = fontsize, Text = "Data reg.", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            // Header cells draw left, top and bottom edges, so the data rows below start under a
            // closed line.
            var bordodata = new Border { Child = testodata, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(bordodata); Grid.SetColumn(bordodata, 0); Grid.SetRow(bordodata, 0);

            var testoutile = new TextBlock { FontSize = fontsize, Text = "Codice", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            var bordoutile = new Border { Child = testoutile, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(bordoutile); Grid.SetColumn(bordoutile, 1); Grid.SetRow(bordoutile, 0);

            var testoimporto = new TextBlock { FontSize = fontsize, Text = "Cliente", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            var bordoimporto = new Border { Child = testoimporto, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(bordoimporto); Grid.SetColumn(bordoimporto, 2); Grid.SetRow(bordoimporto, 0);

            var testoimportocont = new TextBlock { FontSize = fontsize, Text = "Documenti", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            var bordoimportocont = new Border { Child = testoimportocont, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(bordoimportocont); Grid.SetColumn(bordoimportocont, 3); Grid.SetRow(bordoimportocont, 0);

            var testoaliquota = new TextBlock { FontSize = fontsize, Text = "Modalità", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            var bordoaliquota = new Border { Child = testoaliquota, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(bordoaliquota); Grid.SetColumn(bordoaliquota, 4); Grid.SetRow(bordoaliquota, 0);

            var testoimposta = new TextBlock { FontSize = fontsize, Text = "Importo", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
            var bordoimposta = new Border { Child = testoimposta, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(bordoimposta); Grid.SetColumn(bordoimposta, 5); Grid.SetRow(bordoimposta, 0);

        }
    }


}
