/*
 * Builds the printed totals blocks for lists of outgoing documents as XAML elements. GetDocsTotali
 * sums the taxable amount, VAT, deposits and grand total over the documents and stacks them as
 * four bordered boxes. It places these beside the grid returned by GetDocsIVA, inside a new
 * two-column grid that it returns. InserisciTotale instead writes into a grid the caller already
 * owns: it appends two auto rows holding a thin black separator and a dated totals line. That
 * line's four amounts fill columns 4 to 7, so the layout is built for eight columns.
 */
using FatturaElettronica;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Point = Windows.Foundation.Point;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Returns a new grid and only reads docs. With an empty list every Sum yields zero, so
        /// each box shows zero formatted as currency for the current culture.
        /// </summary>
        internal static Grid GetDocsTotali(List<DocumentoUscita> docs, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Column 0 takes three quarters of the width, for the VAT breakdown, and column 1
            // takes one quarter, for the totals stack; on 400 units that is 300 and 100.
            Grid grtotali = new Grid();
            grtotali.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(3.0, GridUnitType.Star)
            });
            grtotali.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            // Base size for the amounts; labels use 4 less, so 10 against 14.
            double fontsizetotali = 14;
            // Row counter shared by the four boxes: each SetRow reads it and then increments it,
            // giving rows 0 to 3.
            int rigatotali = 0;
            grtotali.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            // Built from the same document list as the sums; it becomes the left column of the
            // returned grid.
            Grid grivaIndi = GetDocsIVA(docs, colorebold, sfondo);
            // Each of the four sums runs over the whole list on its own. The grand total comes
            // from TotaleContabile directly, not from adding the other three.
            decimal docstot = docs.Sum(o => o.ImponibileContabile);
            decimal cauzioni = docs.Sum(o => o.CauzioneContabile);
            decimal ivatot = docs.Sum(o => o.IVAContabile);
            decimal totale = docs.Sum(o => o.TotaleContabile);
            #region riga Totali
            // Inner grid holding one box per row. It gets one auto row here and one more before
            // each later box, four in all, matching row indexes 0 to 3.
            Grid totalidoc = new Grid();
            totalidoc.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            Border bordoTotImp = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            Paragraph paraTotImp = new Paragraph();
            // The label ends with a carriage return, which puts the bold amount run below it in
            // the same paragraph.
            Run runTotImptit = new Run
            {
                FontSize = fontsizetotali - 4,
                Text = "imponibile:" + "\r",
                FontWeight = FontWeights.Normal
            };
            paraTotImp.Inlines.Add(runTotImptit);
            Run runTotImp = new Run
            {
                FontSize = fontsizetotali,
                Text = string.Format("{0:c}", docstot),
                FontWeight = FontWeights.Bold
            };
            paraTotImp.Inlines.Add(runTotImp);
            // Right alignment lines the amounts up on the right edge of the narrow column.
            RichTextBlock rtbTotImp = new RichTextBlock
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbTotImp.Blocks.Add(paraTotImp);
            bordoTotImp.Child = rtbTotImp;
            totalidoc.Children.Add(bordoTotImp);
            Grid.SetColumn(bordoTotImp, 0);
            Grid.SetRow(bordoTotImp, rigatotali++);
            // Each later box first adds its own row, so the index it takes from rigatotali always
            // has a row definition behind it.
            totalidoc.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            Border bordoTotIVA = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            Paragraph paraTotIVA = new Paragraph();
            Run runTotIVAtit = new Run
            {
                FontSize = fontsizetotali - 4,
                Text = "totale IVA:" + "\r",
                FontWeight = FontWeights.Normal
            };
            paraTotIVA.Inlines.Add(runTotIVAtit);
            Run runTotIVA = new Run
            {
                FontSize = fontsizetotali,
                Text = string.Format("{0:c}", ivatot),
                FontWeight = FontWeights.Bold
            };
            paraTotIVA.Inlines.Add(runTotIVA);
            RichTextBlock rtbTotIVA = new RichTextBlock
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbTotIVA.Blocks.Add(paraTotIVA);
            bordoTotIVA.Child = rtbTotIVA;
            totalidoc.Children.Add(bordoTotIVA);
            Grid.SetColumn(bordoTotIVA, 0);
            Grid.SetRow(bordoTotIVA, rigatotali++);
            totalidoc.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            // Deposits get their own box, apart from the VAT total, with a label marking them as
            // exempt under Art. 15.
            Border bordoTotCau = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            Paragraph paraTotCau = new Paragraph();
            Run runTotCautit = new Run
            {
                FontSize = fontsizetotali - 4,
                Text = "cauzioni (IVA Es. Art. 15):" + "\r",
                FontWeight = FontWeights.Normal
            };
            paraTotCau.Inlines.Add(runTotCautit);
            Run runTotCau = new Run
            {
                FontSize = fontsizetotali,
                Text = string.Format("{0:c}", cauzioni),
                FontWeight = FontWeights.Bold,
            };
            paraTotCau.Inlines.Add(runTotCau);
            RichTextBlock rtbTotCau = new RichTextBlock
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbTotCau.Blocks.Add(paraTotCau);
            bordoTotCau.Child = rtbTotCau;
            totalidoc.Children.Add(bordoTotCau);
            Grid.SetColumn(bordoTotCau, 0);
            Grid.SetRow(bordoTotCau, rigatotali++);
            totalidoc.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            // Only the grand total box gets the sfondo background, which sets it apart from the
            // three boxes above it.
            Border bordoTotTot = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
                Background = sfondo
            };
            Paragraph paraTotTot = new Paragraph();
            Run runTotTottit = new Run
            {
                FontSize = fontsizetotali - 4,
                Text = "totale documento:" + "\r",
                FontWeight = FontWeights.Normal
            };
            paraTotTot.Inlines.Add(runTotTottit);
            Run runTotTot = new Run
            {
                FontSize = fontsizetotali,
                Text = string.Format("{0:c}", totale),
                FontWeight = FontWeights.Bold
            };
            paraTotTot.Inlines.Add(runTotTot);
            RichTextBlock rtbTotTot = new RichTextBlock
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbTotTot.Blocks.Add(paraTotTot);
            bordoTotTot.Child = rtbTotTot;
            totalidoc.Children.Add(bordoTotTot);
            Grid.SetColumn(bordoTotTot, 0);
            Grid.SetRow(bordoTotTot, rigatotali++);
            #endregion riga Totali
            #region fine documento 
            // Both children go into the same row of the outer grid, the breakdown in the wide
            // column and the totals in the narrow one, so they print side by side.
            grtotali.Children.Add(grivaIndi);
            Grid.SetColumn(grivaIndi, 0);
            Grid.SetRow(grivaIndi, rigatotali);
            grtotali.Children.Add(totalidoc);
            Grid.SetColumn(totalidoc, 1);
            Grid.SetRow(totalidoc, rigatotali);
            #endregion fine documento  
            return grtotali;
        }

        /// <summary>
        /// Writes into gridpag directly and returns nothing. totali must hold at least four
        /// elements, read as indexes 0 to 3; fewer throws IndexOutOfRangeException. riga is passed
        /// by value, so the rows used here are not reported back to the caller.
        /// </summary>
        internal static void InserisciTotale(Grid gridpag, int riga, DateTime data, decimal[] totali, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // First of the two auto rows this method adds: one for the separator and one for the
            // totals line.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            double fontsizetot = 10;
            int padrighe = 3;
            // Skips past riga itself: with riga 5, the separator lands in row 6 and the totals
            // line in row 7.
            riga++;
            // Equal min and max height of 1 make a one-pixel black rule, and spanning eight
            // columns makes it run the full width.
            Border bordo = new Border
            {
                Background = new SolidColorBrush(Colors.Black),
                MaxHeight = 1,
                MinHeight = 1
            };
            gridpag.Children.Add(bordo);
            Grid.SetColumn(bordo, 0);
            Grid.SetColumnSpan(bordo, 8);
            Grid.SetRow(bordo, riga++);
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // {0:d} prints the date in the short date pattern of the current culture.
            TextBlock tbtotaletit = new TextBlock
            {
                FontSize = fontsizetot,
                FontWeight = FontWeights.Bold,
                Text = string.Format("Totali del {0:d}", data),
                HorizontalTextAlignment = TextAlignment.Right
            };
            // The label spans columns 0 to 3, leaving 4 to 7 for the amounts. Each cell draws only
            // a left border, so neighbouring cells share a single vertical line.
            Border bordotext = new Border
            {
                Child = tbtotaletit,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padrighe, padrighe, padrighe, padrighe),
                Background = sfondo
            };
            gridpag.Children.Add(bordotext);
            Grid.SetColumn(bordotext, 0);
            Grid.SetRow(bordotext, riga);
            Grid.SetColumnSpan(bordotext, 4);
            // Amounts are formatted as currency in the current culture. totali[0] goes in column
            // 4, and each following index sits one column further right.
            TextBlock tbtot = new TextBlock
            {
                FontSize = fontsizetot,
                FontWeight = FontWeights.Bold,
                Text = totali[0].ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordotext = new Border
            {
                Child = tbtot,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padrighe, padrighe, padrighe, padrighe),
                Background = sfondo
            };
            gridpag.Children.Add(bordotext);
            Grid.SetColumn(bordotext, 4);
            Grid.SetRow(bordotext, riga);
            tbtot = new TextBlock
            {
                FontSize = fontsizetot,
                FontWeight = FontWeights.Bold,
                Text = totali[1].ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordotext = new Border
            {
                Child = tbtot,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padrighe, padrighe, padrighe, padrighe),
                Background = sfondo
            };
            gridpag.Children.Add(bordotext);
            Grid.SetColumn(bordotext, 5);
            Grid.SetRow(bordotext, riga);
            tbtot = new TextBlock
            {
                FontSize = fontsizetot,
                FontWeight = FontWeights.Bold,
                Text = totali[2].ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordotext = new Border
            {
                Child = tbtot,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padrighe, padrighe, padrighe, padrighe),
                Background = sfondo
            };
            gridpag.Children.Add(bordotext);
            Grid.SetColumn(bordotext, 6);
            Grid.SetRow(bordotext, riga);
            tbtot = new TextBlock
            {
                FontSize = fontsizetot,
                FontWeight = FontWeights.Bold,
                Text = totali[3].ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            // The last cell also draws a right border, which closes the row after column 7.
            bordotext = new Border
            {
                Child = tbtot,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 1, 0),
                Padding = new Thickness(padrighe, padrighe, padrighe, padrighe),
                Background = sfondo
            };
            gridpag.Children.Add(bordotext);
            Grid.SetColumn(bordotext, 7);
            Grid.SetRow(bordotext, riga);
        }
    }
}
