/*
 * Builds the printable totals block for a list of incoming documents as a two-column grid. The
 * left column holds the VAT breakdown grid returned by GetDocsIVA, and the right column holds a
 * stack of four bordered boxes. Each box sums one accounting amount over every document and shows
 * a small label above the bold amount. The caller's brushes colour all the borders and the
 * background of the final total box.
 */
using MelleZo.Models.Documenti;
using System.Collections.Generic;
using System.Linq;
using Windows.Graphics.Printing;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Printing;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// colorebold colours every box border, and sfondo fills only the last box, the document
        /// total.
        /// </summary>
        internal static Grid GetDocsTotali(List<DocumentoIngresso> docs, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid grid = new Grid();

            // The star widths split the space 3:1, so the VAT grid gets three quarters of the
            // width and the totals column gets one quarter.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(3, GridUnitType.Star)
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // Labels use fsize - 4 (10) and amounts use fsize (14), so each value stands out under
            // its caption.
            double fsize = 14;

            // One counter gives each new box in contabili the next row. After the four
            // post-increments it holds 4.
            int curr_pos_row = 0;

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            Grid iva = GetDocsIVA(docs, colorebold, sfondo);

            // Each total is summed on its own over all documents, with no checks between them. The
            // document total is the sum of TotaleContabile and is not rebuilt from the other
            // three. An empty list gives 0 for every sum.
            decimal totaleImpContabile = docs.Sum(o => o.ImponibileContabile);
            decimal totaleCauzContabile = docs.Sum(o => o.CauzioneContabile);
            decimal totaleIVAContabile = docs.Sum(o => o.IVAContabile);
            decimal totaleContabile = docs.Sum(o => o.TotaleContabile);

            // contabili defines no columns, so it has a single column, and each box gets a new
            // Auto-height row before it is built.
            Grid contabili = new Grid();
            contabili.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            {
                Border borderTotaleImponibile = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                Paragraph tot1 = new Paragraph();

                // The trailing \r ends the label's line, so the amount shows on the next line
                // inside the same paragraph.
                Run totaleImpContabileInt = new Run()
                {
                    FontSize = fsize - 4,
                    Text = $"imponibile:\r",
                    FontWeight = FontWeights.Normal
                };
                tot1.Inlines.Add(totaleImpContabileInt);
                // The variable is reassigned only after the first Run has been added, so the
                // paragraph ends up holding two separate Run objects.
                totaleImpContabileInt = new Run()
                {
                    FontSize = fsize,
                    Text = $"{totaleImpContabile:c}",
                    FontWeight = FontWeights.Bold
                };
                tot1.Inlines.Add(totaleImpContabileInt);
                // Right alignment lines up the amounts in the narrow totals column.
                RichTextBlock rtb1 = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rtb1.Blocks.Add(tot1);
                borderTotaleImponibile.Child = rtb1;
                contabili.Children.Add(borderTotaleImponibile);
                Grid.SetColumn(borderTotaleImponibile, 0);
                // With the counter starting at 0, this first box goes into row 0 and the counter
                // moves to 1. The following boxes take rows 1, 2 and 3 in the same way.
                Grid.SetRow(borderTotaleImponibile, curr_pos_row++);
            }

            contabili.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            {
                Border borderTotaleIVA = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                Paragraph tot2 = new Paragraph();

                Run totaleIVAContabileInt = new Run()
                {
                    FontSize = fsize - 4,
                    Text = $"totale IVA:\r",
                    FontWeight = FontWeights.Normal
                };
                tot2.Inlines.Add(totaleIVAContabileInt);
                totaleIVAContabileInt = new Run()
                {
                    FontSize = fsize,
                    Text = $"{totaleIVAContabile:c}",
                    FontWeight = FontWeights.Bold
                };
                tot2.Inlines.Add(totaleIVAContabileInt);
                RichTextBlock rtb2 = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rtb2.Blocks.Add(tot2);
                borderTotaleIVA.Child = rtb2;
                contabili.Children.Add(borderTotaleIVA);
                Grid.SetColumn(borderTotaleIVA, 0);
                Grid.SetRow(borderTotaleIVA, curr_pos_row++);
            }

            contabili.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            {
                Border borderTotaleCauzioni = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                Paragraph tot3 = new Paragraph();

                Run withholdingTaxCountableAmountInt = new Run()
                {
                    FontSize = fsize - 4,
                    Text = $"cauzioni (IVA Es. Art. 15):\r",
                    FontWeight = FontWeights.Normal
                };
                tot3.Inlines.Add(withholdingTaxCountableAmountInt);
                withholdingTaxCountableAmountInt = new Run()
                {
                    FontSize = fsize,
                    Text = $"{ totaleCauzContabile:c}",
                    FontWeight = FontWeights.Bold
                };
                tot3.Inlines.Add(withholdingTaxCountableAmountInt);
                RichTextBlock rtb3 = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rtb3.Blocks.Add(tot3);
                borderTotaleCauzioni.Child = rtb3;
                contabili.Children.Add(borderTotaleCauzioni);
                Grid.SetColumn(borderTotaleCauzioni, 0);
                Grid.SetRow(borderTotaleCauzioni, curr_pos_row++);
            }

            contabili.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            {
                // Only this box gets the sfondo background, which sets the grand total apart from
                // the three partial amounts.
                Border borderTotale = new Border { BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1), Background = sfondo };
                Paragraph tot4 = new Paragraph();

                Run totaleInt = new Run()
                {
                    FontSize = fsize - 4,
                    Text = $"totale documento:\r",
                    FontWeight = FontWeights.Normal
                };
                tot4.Inlines.Add(totaleInt);
                totaleInt = new Run()
                {
                    FontSize = fsize,
                    Text = $"{totaleContabile:c}",
                    FontWeight = FontWeights.Bold
                };
                tot4.Inlines.Add(totaleInt);
                RichTextBlock rtb4 = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Right };
                rtb4.Blocks.Add(tot4);
                borderTotale.Child = rtb4;
                contabili.Children.Add(borderTotale);
                Grid.SetColumn(borderTotale, 0);
                Grid.SetRow(borderTotale, curr_pos_row++);
            }


            // Both child grids go into the same outer row, with the VAT breakdown in column 0 and
            // the totals stack in column 1.
            grid.Children.Add(iva);
            Grid.SetColumn(iva, 0);
            Grid.SetRow(iva, curr_pos_row);
            grid.Children.Add(contabili);
            Grid.SetColumn(contabili, 1);
            Grid.SetRow(contabili, curr_pos_row);

            return grid;
        }
    }
}
