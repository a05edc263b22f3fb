/*
 * Draws a bordered table of outgoing documents into a caller-supplied Grid for printing.
 * AddHeaderDocs must run first: it creates the column definitions (eight, or nine when completa is
 * false) and fills row 0 with header labels. Each later AddDocsUscitaItem call appends one
 * auto-height row and fills columns 0 to 7 from one DocumentoUscita. Both methods only add to
 * gridpag; the caller owns the grid and decides the row index passed to each item call.
 */
using MelleZo.Models.Documenti;
using Windows.Foundation;
using Windows.Foundation.Collections;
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
        /// Appends a RowDefinition and places eight bordered TextBlocks in row riga. For the cells
        /// to land in the row just created, riga should equal the number of rows already defined;
        /// for example, after the header's row 0, the first document uses riga 1 and the second
        /// uses riga 2.
        /// </summary>
        internal static void AddDocsUscitaItem(DocumentoUscita doc, Grid gridpag, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Auto height lets the row grow to fit its tallest cell, including the 3-unit padding
            // on each side.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // offset is used only as the font size, so every cell text is 10 units.
            double offset = 10d;
            int padding = 3;
            // Causale is turned into a string and passed through SplitCamelCase before being
            // shown. The text is left-aligned in column 0, the 1.5-star column.
            var t = new TextBlock { FontSize = offset, Text = doc.Causale.ToString().SplitCamelCase(), HorizontalTextAlignment = TextAlignment.Left };
            // Each data cell draws only a left border, so adjacent cells share a single vertical
            // line. There are no top or bottom borders, which leaves data rows without horizontal
            // rules between them. sfondo fills the whole padded cell, not just the text.
            var b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, riga);

            t = new TextBlock { FontSize = offset, Text = doc.Numero.ToString(), HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, riga);

            t = new TextBlock { FontSize = offset, Text = doc.Data.ToString("d"), HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, riga);

            // A document without a Cliente shows an empty cell instead of failing; Nome itself
            // falling back to null also yields "".
            t = new TextBlock { FontSize = offset, Text = doc.Cliente?.Nome ?? "", HorizontalTextAlignment = TextAlignment.Left };
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 3);
            Grid.SetRow(b, riga);

            // The "c" format renders currency using the current culture. The four amount columns,
            // 4 to 7, are right-aligned so their digits line up.
            t = new TextBlock { FontSize = offset, Text = doc.ImponibileContabile.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 4);
            Grid.SetRow(b, riga);

            t = new TextBlock { FontSize = offset, Text = doc.CauzioneContabile.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 5);
            Grid.SetRow(b, riga);

            t = new TextBlock { FontSize = offset, Text = doc.IVAContabile.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 6);
            Grid.SetRow(b, riga);

            t = new TextBlock { FontSize = offset, Text = doc.TotaleContabile.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            // Only the last cell adds a right border (1, 0, 1, 0), closing the table's right edge.
            b = new Border { Child = t, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 7);
            Grid.SetRow(b, riga);
        }

        /// <summary>
        /// Defines the grid's columns and writes the header labels into row 0. When completa is
        /// false, columns 4 to 7 get different labels and a ninth "Totale" column is added. Calling
        /// this twice on the same grid would add the columns again.
        /// </summary>
        internal static void AddHeaderDocs(Grid gridpag, SolidColorBrush colorebold, SolidColorBrush sfondo, bool completa = true)
        {
            // Star widths are proportional. With completa true they total 11.5, so the 4-star
            // Fornitore/Cliente column takes about 35% of the width and each 1-star column about
            // 8.7%.
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The extra ninth column raises the star total to 12.5, which narrows every other
            // column slightly.
            if (!completa)
                gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // This first row definition is row 0, which every header cell below targets.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            double dimensione = 10d;
            var t = new TextBlock { FontSize = dimensione, Text = "Documento", HorizontalTextAlignment = TextAlignment.Center };
            // Header cells get left, top and bottom borders but no padding; unlike data rows, the
            // header is boxed above and below.
            var b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, 0);

            t = new TextBlock { FontSize = dimensione, Text = "Numero", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, 0);

            t = new TextBlock { FontSize = dimensione, Text = "Data", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, 0);

            t = new TextBlock { FontSize = dimensione, Text = "Fornitore/Cliente", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 3);
            Grid.SetRow(b, 0);

            // The labels of columns 4 to 7 depend on completa: amounts when true, VAT code,
            // percentage, taxable base and tax when false.
            t = new TextBlock { FontSize = dimensione, Text = completa ? "Imponibile" : "Codice IVA", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 4);
            Grid.SetRow(b, 0);

            t = new TextBlock { FontSize = dimensione, Text = completa ? "Cauzione" : "Percentuale IVA", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 5);
            Grid.SetRow(b, 0);

            t = new TextBlock { FontSize = dimensione, Text = completa ? "IVA" : "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 6);
            Grid.SetRow(b, 0);

            t = new TextBlock { FontSize = dimensione, Text = completa ? "Totale" : "Imposta", HorizontalTextAlignment = TextAlignment.Center };
            // When completa is true, column 7 is the last column, so it also draws the right
            // border. When false, column 8 closes the table instead, and column 7 keeps only its
            // left border.
            b = completa ?
                new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 1, 1) } :
                new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridpag.Children.Add(b);
            Grid.SetColumn(b, 7);
            Grid.SetRow(b, 0);

            // Column 8 exists only when the ninth ColumnDefinition was added above, so this cell
            // uses the same condition.
            if (!completa)
            {
                t = new TextBlock { FontSize = dimensione, Text = "Totale", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border { Child = t, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 1, 1) };
                gridpag.Children.Add(b);
                Grid.SetColumn(b, 8);
                Grid.SetRow(b, 0);
            }
        }
    }
}
