/*
 * Builds two printable XAML blocks for a document page: a VAT summary table and a column of total
 * boxes. GetIVA lays out a four-column grid with a header row. Only when the customer's tax regime
 * is Ordinario does it add one row per entry from GetDettaglioIVA, then a thin separator and a
 * totals row. GetTot stacks three bordered, right-aligned boxes for taxable amount, VAT and
 * document total, each a small label above a larger bold figure. Both methods take their border
 * and background brushes from the caller, share no state, and return a new Grid for the caller to
 * place.
 */
using FatturaElettronica;
using FatturaElettronica.Common;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using XF = Xamarin.Forms;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint: Page
    {

        /// <summary>
        /// Returns a new bordered grid whose header cells use the background brush, while the data
        /// cells have none.
        /// </summary>
        private static Grid GetIVA(PreventivoServizi doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {

            Grid grid = new Grid();

            grid.BorderBrush = colorebold;

            // The outer grid draws the full frame, so each header Border below only adds a bottom
            // rule under its cell.
            grid.BorderThickness = new Thickness(1, 1, 1, 1);

            double fontSize = 8;


            // Four equal star columns, so each column gets a quarter of whatever width the parent
            // gives the grid.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            // Auto height sizes the header row to its 8-point text.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            TextBlock tb = new TextBlock() { FontSize = fontSize, Text = "Cod. IVA", HorizontalTextAlignment = TextAlignment.Center };
            // Wrapping the text in a Border lets the background and bottom rule fill the whole
            // cell, not just the text.
            Border b = new Border() { Child = tb, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b);

            Grid.SetColumn(b, 0);
            Grid.SetRow(b, 0);

            tb = new TextBlock() { FontSize = fontSize, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border() { Child = tb, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, 0);


            tb = new TextBlock() { FontSize = fontSize, Text = "% iVA", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border() { Child = tb, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, 0);

            tb = new TextBlock() { FontSize = fontSize, Text = "Imposta", HorizontalTextAlignment = TextAlignment.Center };
            b = new Border() { Child = tb, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b);
            Grid.SetColumn(b, 3);
            Grid.SetRow(b, 0);



            // i is the next free row index; it starts at 1 because the header is row 0, and each
            // row definition added later must stay in step with it.
            int i = 1;
            // For any other regime the detail and totals are skipped, leaving only the header and
            // the filler row, with i still 1.
            if (doc.Cliente.RegimeFiscale == RegimeFiscale.Ordinario)
            {
                List<RiepilogoIVA> iva = doc.GetDettaglioIVA();

          
                foreach (RiepilogoIVA o in iva)
                {

                    // Each entry adds its row definition before placing its four cells at row i. i
                    // is only incremented on the last cell, so all four share one row; for
                    // example, two entries fill rows 1 and 2 and leave i at 3.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    tb = new TextBlock() { FontSize = fontSize, Text = o.Codice, HorizontalTextAlignment = TextAlignment.Center, Padding = new Thickness(5, 3, 5, 3) };
                    grid.Children.Add(tb);
                    Grid.SetColumn(tb, 0);
                    Grid.SetRow(tb, i);

                    // The "c" format renders the amount as currency in the current culture.
                    tb = new TextBlock() { FontSize = fontSize, Text = String.Format("{0:c}", o.Imponibile), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                    grid.Children.Add(tb);
                    Grid.SetColumn(tb, 1);
                    Grid.SetRow(tb, i);

                    // The rate is printed as a bare number, with no percent sign or currency
                    // formatting.
                    tb = new TextBlock() { FontSize = fontSize, Text = String.Format("{0}", o.Percentuale), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                    grid.Children.Add(tb);
                    Grid.SetColumn(tb, 2);
                    Grid.SetRow(tb, i);


                    tb = new TextBlock() { FontSize = fontSize, Text = String.Format("{0:c}", o.IVA), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                    grid.Children.Add(tb);
                    Grid.SetColumn(tb, 3);
                    Grid.SetRow(tb, i++);

                }

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // A Border with both MinHeight and MaxHeight of 1 and a filled background draws a
                // one-pixel line in the bold colour, inset 10 on each side.
                b = new Border
                {
                    Background = colorebold,
                    MinHeight = 1,
                    MaxHeight = 1,
                    Margin = new Thickness(10, 0, 10, 0)
                };


                grid.Children.Add(b);

                Grid.SetColumn(b, 0);
                // Continuing the example, the separator takes row 3 and i becomes 4; the totals
                // row then uses 4 without incrementing i again.
                Grid.SetRow(b, i++);
                // Spanning all four columns makes the line run under the whole table.
                Grid.SetColumnSpan(b, 4);

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                tb = new TextBlock() { FontSize = fontSize, Text = "Totale imposte", HorizontalTextAlignment = TextAlignment.Center };
                grid.Children.Add(tb);
                Grid.SetColumn(tb, 0);
                Grid.SetRow(tb, i);

                // The totals are recomputed from the same list that filled the rows; an empty list
                // gives zero for both sums.
                tb = new TextBlock() { FontSize = fontSize, Text = String.Format("{0:c}", iva.Sum(o => o.Imponibile)), HorizontalTextAlignment = TextAlignment.Right };
                grid.Children.Add(tb);
                Grid.SetColumn(tb, 1);
                Grid.SetRow(tb, i);

                // The rate column holds only a blank in the totals row.
                tb = new TextBlock() { FontSize = fontSize, Text = String.Format(" "), HorizontalTextAlignment = TextAlignment.Right };
                grid.Children.Add(tb);
                Grid.SetColumn(tb, 2);
                Grid.SetRow(tb, i);


                tb = new TextBlock() { FontSize = fontSize, Text = String.Format("{0:c}", iva.Sum(o => o.IVA)), HorizontalTextAlignment = TextAlignment.Right };
                grid.Children.Add(tb);
                Grid.SetColumn(tb, 3);
                Grid.SetRow(tb, i);

            }


            // The last row is star-sized, so it takes any leftover height and keeps the filled
            // rows at their natural size at the top.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            tb = new TextBlock() { FontSize = fontSize, Text = String.Format(" "), HorizontalTextAlignment = TextAlignment.Right };
            grid.Children.Add(tb);
            Grid.SetColumn(tb, 0);
            Grid.SetRow(tb, i);



            return grid;
        }
        /// <summary>
        /// Builds a single-column grid of three Auto-height rows, filled top to bottom through the
        /// index i.
        /// </summary>
        private static Grid GetTot(DocumentoBase doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {

            Grid grid = new Grid();

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            int i = 0;
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Every box gets its own full one-pixel border, so adjacent boxes show a double line
            // between them.
            Border b = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            var vTB = new Paragraph();
            // The trailing \r in the label separates it from the amount that follows in the same
            // paragraph.
            var runtb = new Run()
            {
                FontSize = 8,
                Text = "imponibile:\r",
                FontWeight = FontWeights.Normal,

            };
            vTB.Inlines.Add(runtb);
            runtb = new Run()
            {
                FontSize = 12,
                Text = String.Format("{0:c}", doc.Imponibile) + "",
                FontWeight = FontWeights.Bold,

            };
            vTB.Inlines.Add(runtb);
            // A RichTextBlock is used because a Paragraph of Runs can mix the 8-point normal label
            // with the 12-point bold amount in one block.
            RichTextBlock rtb = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
            rtb.Blocks.Add(vTB);
            b.Child = rtb;

            grid.Children.Add(b);
            Grid.SetColumn(b, 0);
            // i++ moves placement to the next row, so the three boxes end up in rows 0, 1 and 2.
            Grid.SetRow(b, i++);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            b = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            vTB = new Paragraph();
            runtb = new Run()
            {
                FontSize = 8,
                Text = "totale IVA:\r",
                FontWeight = FontWeights.Normal,

            };
            vTB.Inlines.Add(runtb);
            runtb = new Run()
            {
                FontSize = 12,
                Text = String.Format("{0:c}", doc.IVA) + "",
                FontWeight = FontWeights.Bold,

            };
            vTB.Inlines.Add(runtb);
            rtb = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
            rtb.Blocks.Add(vTB);
            b.Child = rtb;

            grid.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, i++);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Only the document-total box gets the background brush, which sets it apart from the
            // two boxes above it.
            b = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
                Background = sfondo,
            };
            vTB = new Paragraph();
            runtb = new Run()
            {
                FontSize = 8,
                Text = "totale documento:\r",
                FontWeight = FontWeights.Normal,

            };
            vTB.Inlines.Add(runtb);
            runtb = new Run()
            {
                FontSize = 12,
                Text = String.Format("{0:c}", doc.Totale) + "",
                FontWeight = FontWeights.Bold,

            };
            vTB.Inlines.Add(runtb);
            rtb = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
            rtb.Blocks.Add(vTB);
            b.Child = rtb;

            grid.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, i++);

            return grid;
        }
    }
}
