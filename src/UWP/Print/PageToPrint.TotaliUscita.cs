/*
 * Builds the totals block printed at the foot of an outgoing document as a XAML Grid. For the CLD
 * causale it lays out a fixed three-row grid: parcels, net weight and total in bordered cells;
 * then a horizontal rule; then customer name, date and total again. Any other causale gets a 2:2:1
 * grid with an optional discount/advance row, then one row filled with panels from GetImballi,
 * GetIVA and GetTot, chosen by causale and IsServizio. Each cell pairs a small 8pt label ending in
 * "\r" with a larger bold value placed after it.
 */
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using static MelleZo.Models.Documenti.DocumentoUscita;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// colorebold is used here for every border and separator; sfondo is only passed on to the
        /// helper builders. A new Grid is built and returned on each call, and the caller places it
        /// in the page.
        /// </summary>
        internal static Grid GetTotali(MelleZo.Models.Documenti.DocumentoUscita doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid grid0 = new Grid();
            // CLD documents get a fixed layout with three equal star columns, so each third of the
            // width holds one cell.
            if (doc.Causale == CausaleDocumentoUscita.CLD)
            {
                grid0.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid0.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid0.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                // Auto height lets row 0 grow to fit the two-line label/value text of its cells.
                grid0.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                var bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                Paragraph p = new Paragraph();
                // The label ends with a carriage return so the bold value that follows is meant to
                // sit on its own line below it.
                var run = new Run() { FontSize = 8, Text = "Colli:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                p.Inlines.Add(run);
                // DatiSpedizione is dereferenced without a check, so it must be set for CLD
                // documents.
                run = new Run() { FontSize = 16, Text = $"{doc.DatiSpedizione.NumeroColli}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(run);
                var rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rich.Blocks.Add(p);
                bordo.Child = rich;
                grid0.Children.Add(bordo);
                // The attached Grid.Column/Row values are read at layout time, so setting them
                // after Children.Add still places the cell.
                Grid.SetColumn(bordo, 0);
                Grid.SetRow(bordo, 0);

                bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                p = new Paragraph();
                run = new Run() { FontSize = 8, Text = "Peso:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                p.Inlines.Add(run);
                run = new Run() { FontSize = 16, Text = $"{doc.DatiSpedizione.PesoNetto}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(run);
                rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rich.Blocks.Add(p);
                bordo.Child = rich;
                grid0.Children.Add(bordo);
                Grid.SetColumn(bordo, 1);
                Grid.SetRow(bordo, 0);

                bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                p = new Paragraph();
                run = new Run() { FontSize = 8, Text = "Totale:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                p.Inlines.Add(run);
                // The :c format renders Totale as currency using the current culture.
                run = new Run() { FontSize = 16, Text = $"{doc.Totale:c}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(run);
                rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rich.Blocks.Add(p);
                bordo.Child = rich;
                grid0.Children.Add(bordo);
                Grid.SetColumn(bordo, 2);
                Grid.SetRow(bordo, 0);

                // Row 1 holds no text, only a 2-pixel bottom border with 30 units of margin above
                // and below, spanning all three columns as a dividing line.
                grid0.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 2), Margin = new Thickness(0, 30, 0, 30) };
                grid0.Children.Add(bordo);
                Grid.SetColumn(bordo, 0);
                Grid.SetRow(bordo, 1);
                Grid.SetColumnSpan(bordo, 3);


                // Row 2 repeats the three-cell pattern with customer, date and the same total
                // shown in row 0.
                grid0.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                p = new Paragraph();
                run = new Run() { FontSize = 8, Text = "Cliente:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                p.Inlines.Add(run);
                // Cliente is dereferenced directly, so it must be set for CLD documents.
                run = new Run() { FontSize = 16, Text = $"{doc.Cliente.Nome}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(run);
                rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rich.Blocks.Add(p);
                bordo.Child = rich;
                grid0.Children.Add(bordo);
                Grid.SetColumn(bordo, 0);
                Grid.SetRow(bordo, 2);
                bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                p = new Paragraph();
                run = new Run() { FontSize = 8, Text = "Data:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                p.Inlines.Add(run);
                // The :d format prints the short date pattern of the current culture.
                run = new Run() { FontSize = 16, Text = $"{doc.Data:d}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(run);
                rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rich.Blocks.Add(p);
                bordo.Child = rich;
                grid0.Children.Add(bordo);
                Grid.SetColumn(bordo, 1);
                Grid.SetRow(bordo, 2);

                bordo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                p = new Paragraph();
                run = new Run() { FontSize = 8, Text = "Totale:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                p.Inlines.Add(run);
                run = new Run() { FontSize = 16, Text = $"{doc.Totale:c}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(run);
                rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rich.Blocks.Add(p);
                bordo.Child = rich;
                grid0.Children.Add(bordo);
                Grid.SetColumn(bordo, 2);
                Grid.SetRow(bordo, 2);

            }
            else
            {
                // Other causali use 2:2:1 star widths; on a 500-unit wide grid the columns come
                // out 200, 200 and 100.
                grid0.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                grid0.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                grid0.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                // i is the next free row index: it stays 0 when there is no discount or advance,
                // and ends at 2 after the separator and discount row are added.
                int i = 0;

                // The discount cell is shown whenever either value is positive, so with Sconto 0
                // and Acconto 50 it still prints "0%" beside the advance.
                if (doc.Acconto > 0 || doc.Sconto > 0)
                {
                    grid0.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    // A Border with a filled background and height 1 acts as a thin line across
                    // all three columns in row 0; i++ then moves to row 1.
                    Border spazio = new Border() { Background = colorebold, Height = 1 };
                    grid0.Children.Add(spazio);
                    Grid.SetColumn(spazio, 0);
                    Grid.SetRow(spazio, i++);
                    Grid.SetColumnSpan(spazio, 3);
                    grid0.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    Paragraph p = new Paragraph();
                    var run = new Run() { FontSize = 8, Text = "sconto:\r", FontWeight = Windows.UI.Text.FontWeights.Normal };
                    p.Inlines.Add(run);
                    run = new Run() { FontSize = 10, Text = $"{doc.Sconto}%", FontWeight = Windows.UI.Text.FontWeights.Bold };
                    p.Inlines.Add(run);
                    var rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
                    rich.Blocks.Add(p);
                    grid0.Children.Add(rich);
                    Grid.SetColumn(rich, 0);
                    Grid.SetRow(rich, i);
                    // The advance cell appears only when Acconto is positive; its label ends with
                    // a space, so the value follows on the same line.
                    if (doc.Acconto > 0)
                    {
                        p = new Paragraph();
                        run = new Run() { FontSize = 8, Text = "acconto: ", FontWeight = Windows.UI.Text.FontWeights.Normal };
                        p.Inlines.Add(run);
                        run = new Run() { FontSize = 10, Text = $"{doc.Acconto:c}", FontWeight = Windows.UI.Text.FontWeights.Bold };
                        p.Inlines.Add(run);
                        rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
                        rich.Blocks.Add(p);
                        grid0.Children.Add(rich);
                        Grid.SetColumn(rich, 1);
                        Grid.SetRow(rich, i);
                    }
                    // Moves i past the discount row so the totals row below lands in the next row.
                    i++;
                }
                // The totals row is always added, even when a branch below leaves it empty.
                grid0.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                // All three panels are built before the causale checks; any that a branch does not
                // place is dropped.
                var imbal = GetImballi(doc, colorebold, sfondo);
                var iva = GetIVA(doc, colorebold, sfondo);
                var tot = GetTot(doc, colorebold, sfondo);
                // Receipts show only the total, in the narrow right column.
                if (doc.Causale == CausaleDocumentoUscita.Ricevuta)
                {
                    grid0.Children.Add(tot);
                    Grid.SetColumn(tot, 2);
                    Grid.SetRow(tot, i);
                }
                else if (doc.IsServizio)
                {
                    // Service documents skip packaging; a service DDT gets an empty totals row,
                    // while other causali show VAT spanning the two wide columns plus the total.
                    if (doc.Causale != CausaleDocumentoUscita.DDT)
                    {
                        grid0.Children.Add(iva);
                        Grid.SetColumn(iva, 0);
                        Grid.SetRow(iva, i);
                        Grid.SetColumnSpan(iva, 2);

                        grid0.Children.Add(tot);
                        Grid.SetColumn(tot, 2);
                        Grid.SetRow(tot, i);
                    }
                }
                else
                {
                    // Goods documents show packaging, VAT and total, one per column.
                    grid0.Children.Add(imbal);
                    Grid.SetColumn(imbal, 0);
                    Grid.SetRow(imbal, i);

                    grid0.Children.Add(iva);
                    Grid.SetColumn(iva, 1);
                    Grid.SetRow(iva, i);

                    grid0.Children.Add(tot);
                    Grid.SetColumn(tot, 2);
                    Grid.SetRow(tot, i);
                }
            }
            // The grid is returned unparented, so the caller can add it to a page.
            return grid0;
        }
    }
}
