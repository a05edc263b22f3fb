/*
 * Builds the totals block of a printed outgoing document as a one-column Grid of bordered,
 * right-aligned cells, each holding a small label above a bold currency amount. The layout depends
 * on the document's Causale. A receipt gets three fixed cells: paid, unpaid and total. Any other
 * causale gets the taxable amount, an optional VAT cell, an optional deposit cell and the document
 * total. Every cell is added the same way: add an Auto row, build the border and text, then place
 * it at a running row counter, so the number of rows always equals the number of children.
 */
using MelleZo.Models.Documenti;
using Windows.Foundation;
using Windows.System.Threading;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// colorebold is the border brush for every cell, while sfondo is used only as the
        /// background of the final total cell. The grid is returned without a parent, so the caller
        /// must place it in the page.
        /// </summary>
        private static Grid GetTot(DocumentoUscita doc,SolidColorBrush colorebold,SolidColorBrush sfondo)
        {
            var gridTot = new Grid();
            // The single star column makes every cell span the full width given to the grid, which
            // is why each cell is set to column 0.
            gridTot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // irow is the index of the next free row. It is incremented right after each cell is
            // placed, so optional cells that are skipped leave no empty rows behind.
            var irow = 0;
            // A receipt always produces exactly three rows, whatever the VAT or service flags are.
            if (doc.Causale == CausaleDocumentoUscita.Ricevuta)
            {
                gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                var border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                var pp = new Paragraph();
                // Each cell is one paragraph with two runs: the label at size 8 in normal weight,
                // ending in a carriage return, and then the amount at size 12 in bold.
                var rr = new Run { FontSize = 8, Text = $"Corrispettivo pagato:\r", FontWeight = FontWeights.Normal };
                pp.Inlines.Add(rr);
                // The :c format uses the current culture's currency settings, so the symbol and
                // separators follow the device culture rather than the document.
                var run = new Run { FontSize = 12, Text = $"{doc.Totale:c}", FontWeight = FontWeights.Bold };
                pp.Inlines.Add(run);
                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                richTextBlock.Blocks.Add(pp);
                border.Child = richTextBlock;
                gridTot.Children.Add(border);
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, irow++);
                gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                pp = new Paragraph();
                rr = new Run { FontSize = 8, Text = $"Corrispettivo non pagato:\r", FontWeight = FontWeights.Normal };
                pp.Inlines.Add(rr);
                // The unpaid amount is the literal 0, so on a receipt it never depends on the
                // document's values.
                run = new Run { FontSize = 12, Text = $"{0:c}", FontWeight = FontWeights.Bold };
                pp.Inlines.Add(run);
                richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                richTextBlock.Blocks.Add(pp);
                border.Child = richTextBlock;
                gridTot.Children.Add(border);
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, irow++);
                gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // Only the total cell gets the sfondo background, which sets it apart from the
                // cells above it.
                border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1), Background = sfondo };
                pp = new Paragraph();
                rr = new Run { FontSize = 8, Text = $"Totale corrispettivo:\r", FontWeight = FontWeights.Normal };
                pp.Inlines.Add(rr);
                // The total shows the same doc.Totale as the paid cell, so on a receipt the first
                // and third amounts always match.
                run = new Run { FontSize = 12, Text = $"{doc.Totale:c}", FontWeight = FontWeights.Bold };
                pp.Inlines.Add(run);
                richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                richTextBlock.Blocks.Add(pp);
                border.Child = richTextBlock;
                gridTot.Children.Add(border);
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, irow++);
            }
            else
            {
                // Outside receipts, the taxable amount is always the first row.
                gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                var border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                var pp = new Paragraph();
                var rr = new Run { FontSize = 8, Text = $"imponibile:\r", FontWeight = FontWeights.Normal };
                pp.Inlines.Add(rr);
                var run = new Run { FontSize = 12, Text = $"{doc.Imponibile:c}", FontWeight = FontWeights.Bold };
                pp.Inlines.Add(run);
                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                richTextBlock.Blocks.Add(pp);
                border.Child = richTextBlock;
                gridTot.Children.Add(border);
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, irow++);
                // With AppManager.Forfettario true, no VAT cell is added and irow is not advanced.
                // For a service document under that flag, the grid has just two rows: taxable
                // amount in row 0 and total in row 1.
                if (!AppManager.Forfettario)
                {
                    gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                    pp = new Paragraph();
                    rr = new Run { FontSize = 8, Text = $"totale IVA:\r", FontWeight = FontWeights.Normal };
                    pp.Inlines.Add(rr);
                    run = new Run { FontSize = 12, Text = $"{doc.IVA:c}", FontWeight = FontWeights.Bold };
                    pp.Inlines.Add(run);
                    richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                    richTextBlock.Blocks.Add(pp);
                    border.Child = richTextBlock;
                    gridTot.Children.Add(border);
                    Grid.SetColumn(border, 0);
                    Grid.SetRow(border, irow++);
                }
                // The deposit cell appears only for documents that are not services. With both
                // optional cells present, the grid has four rows (0 to 3).
                if (!doc.IsServizio)
                {
                    gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                    pp = new Paragraph();
                    rr = new Run { FontSize = 8, Text = $"cauzioni:\r", FontWeight = FontWeights.Normal };
                    pp.Inlines.Add(rr);
                    run = new Run { FontSize = 12, Text = $"{doc.Cauzione:c}", FontWeight = FontWeights.Bold };
                    pp.Inlines.Add(run);
                    richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                    richTextBlock.Blocks.Add(pp);
                    border.Child = richTextBlock;
                    gridTot.Children.Add(border);
                    Grid.SetColumn(border, 0);
                    Grid.SetRow(border, irow++);
                }
                gridTot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The document total is always the last row and the only highlighted one, no
                // matter which optional cells came before it.
                border = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1), Background = sfondo };
                pp = new Paragraph();
                rr = new Run { FontSize = 8, Text = $"totale documento:\r", FontWeight = FontWeights.Normal };
                pp.Inlines.Add(rr);
                run = new Run { FontSize = 12, Text = $"{doc.Totale:c}", FontWeight = FontWeights.Bold };
                pp.Inlines.Add(run);
                richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Right };
                richTextBlock.Blocks.Add(pp);
                border.Child = richTextBlock;
                gridTot.Children.Add(border);
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, irow++);
            }
            // The grid holds three rows for a receipt and between two and four rows otherwise.
            return gridTot;
        }
    }
}
