/*
 * Builds a totals block for the print page as a two-column grid. The left column holds the VAT
 * table returned by GetDocsIVA. The right column holds a narrow stack of four bordered boxes:
 * taxable amount, VAT, deposits and document total. Each box shows a small title over a bold
 * currency amount, summed over every item's GruppoIVA. The boxes are built with the same sequence
 * of steps and placed in consecutive rows of an inner grid through one shared row counter.
 */
using MelleZo.Util;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {

        /// <summary>
        /// Returns a new grid on each call. colorebold is used for every box border, and sfondo
        /// only as the background of the total box. An empty docs list gives zero in all four sums.
        /// An item whose GruppoIVA is null throws when the sums run.
        /// </summary>
        internal static Grid GetDocsTotali(List<ItemGruppo> docs, Windows.UI.Xaml.Media.SolidColorBrush colorebold, Windows.UI.Xaml.Media.SolidColorBrush sfondo)
        {
            Grid gridTotali = new Grid();
            // The 3:1 star widths give the VAT table three quarters of the width and the totals
            // stack one quarter, e.g. 400 units of width split into 300 and 100.
            gridTotali.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            gridTotali.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // All four boxes share gridRow. Each SetRow uses it and then increments it, so the
            // boxes land in rows 0, 1, 2 and 3 of gridTotImp in the order they are built.
            int gridRow = 0;
            double fontmedium = 14;
            gridTotali.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The VAT table is built first from the same docs list; its layout comes from
            // GetDocsIVA and is only positioned here.
            Grid tableIva = GetDocsIVA(docs, colorebold, sfondo);
            // Each total adds up the stored accounting values of the groups rather than
            // recomputing them, e.g. two groups with ImponibileContabile 100 and 50 show 150.
            decimal ImpCon = docs.Sum(o => o.GruppoIVA.ImponibileContabile);
            decimal CauzCon = docs.Sum(o => o.GruppoIVA.CauzioneContabile);
            decimal IVACon = docs.Sum(o => o.GruppoIVA.IVAContabile);
            decimal DomTotCon = docs.Sum(o => o.GruppoIVA.TotaleContabile);
            Grid gridTotImp = new Grid();
            // A row definition is added before each box is placed, so the index given to SetRow
            // always has a matching Auto row. A box placed without its own RowDefinitions.Add
            // would fall into the last existing row and overlap the box already there.
            gridTotImp.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Border bordImp = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            Windows.UI.Xaml.Documents.Paragraph pImp = new Windows.UI.Xaml.Documents.Paragraph();
            // The trailing carriage return ends the line, so the title sits above the amount. The
            // title is 4 points smaller than the value, 10 against 14.
            Windows.UI.Xaml.Documents.Run ImpTitle = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium - 4,
                Text = "imponibile:\r",
                FontWeight = Windows.UI.Text.FontWeights.Normal

            };
            pImp.Inlines.Add(ImpTitle);
            // The c format renders the decimal as currency in the current culture, using that
            // culture's symbol and decimal digits.
            Windows.UI.Xaml.Documents.Run ImpVal = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium,
                Text = $"{ImpCon:c}",
                FontWeight = Windows.UI.Text.FontWeights.Bold
            };
            pImp.Inlines.Add(ImpVal);
            // Right alignment lines up the amounts of all four boxes along the right edge of the
            // column.
            Windows.UI.Xaml.Controls.RichTextBlock rtbImp = new Windows.UI.Xaml.Controls.RichTextBlock()
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbImp.Blocks.Add(pImp);
            bordImp.Child = rtbImp;
            gridTotImp.Children.Add(bordImp);
            // gridTotImp has no column definitions, so column 0 is its single column.
            Grid.SetColumn(bordImp, 0);
            Grid.SetRow(bordImp, gridRow++);
            gridTotImp.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Border bordIVA = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            Windows.UI.Xaml.Documents.Paragraph pIVA = new Windows.UI.Xaml.Documents.Paragraph();
            Windows.UI.Xaml.Documents.Run IVATitle = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium - 4,
                Text = "totale IVA:\r",
                FontWeight = Windows.UI.Text.FontWeights.Normal
            };
            pIVA.Inlines.Add(IVATitle);
            Windows.UI.Xaml.Documents.Run IVAVal = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium,
                Text = $"{IVACon:c}",
                FontWeight = Windows.UI.Text.FontWeights.Bold
            };
            pIVA.Inlines.Add(IVAVal);
            Windows.UI.Xaml.Controls.RichTextBlock rtbIVA = new Windows.UI.Xaml.Controls.RichTextBlock()
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbIVA.Blocks.Add(pIVA);
            bordIVA.Child = rtbIVA;
            gridTotImp.Children.Add(bordIVA);
            Grid.SetColumn(bordIVA, 0);
            Grid.SetRow(bordIVA, gridRow++);
            gridTotImp.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Border bordCauz = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            Windows.UI.Xaml.Documents.Paragraph pCauz = new Windows.UI.Xaml.Documents.Paragraph();
            Windows.UI.Xaml.Documents.Run CauzTitle = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium - 4,
                Text = "cauzioni (IVA Es. Art. 15):\r",
                FontWeight = Windows.UI.Text.FontWeights.Normal,
            };
            pCauz.Inlines.Add(CauzTitle);
            Windows.UI.Xaml.Documents.Run CauzVal = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium,
                Text = $"{CauzCon:c}",
                FontWeight = Windows.UI.Text.FontWeights.Bold
            };
            pCauz.Inlines.Add(CauzVal);
            Windows.UI.Xaml.Controls.RichTextBlock rtbCauz = new Windows.UI.Xaml.Controls.RichTextBlock()
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbCauz.Blocks.Add(pCauz);
            bordCauz.Child = rtbCauz;
            gridTotImp.Children.Add(bordCauz);
            Grid.SetColumn(bordCauz, 0);
            Grid.SetRow(bordCauz, gridRow++);

            gridTotImp.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // Only this last box takes the sfondo background, which sets the document total apart
            // from the three partial amounts above it.
            Border bordTot = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
                Background = sfondo,
            };

            Windows.UI.Xaml.Documents.Paragraph p = new Windows.UI.Xaml.Documents.Paragraph();
            Windows.UI.Xaml.Documents.Run tTitle = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium - 4,
                Text = "totale documento:\r",
                FontWeight = Windows.UI.Text.FontWeights.Normal
            };
            p.Inlines.Add(tTitle);
            Windows.UI.Xaml.Documents.Run tVal = new Windows.UI.Xaml.Documents.Run()
            {
                FontSize = fontmedium,
                Text = $"{DomTotCon:c}",
                FontWeight = Windows.UI.Text.FontWeights.Bold
            };
            p.Inlines.Add(tVal);
            Windows.UI.Xaml.Controls.RichTextBlock rtbTot = new Windows.UI.Xaml.Controls.RichTextBlock()
            {
                HorizontalTextAlignment = TextAlignment.Right
            };
            rtbTot.Blocks.Add(p);
            bordTot.Child = rtbTot;
            gridTotImp.Children.Add(bordTot);
            Grid.SetColumn(bordTot, 0);
            Grid.SetRow(bordTot, gridRow++);

            // tableIva and gridTotImp get the same row index, so they appear side by side in
            // columns 0 and 1 of gridTotali.
            gridTotali.Children.Add(tableIva);
            Grid.SetColumn(tableIva, 0);
            Grid.SetRow(tableIva, gridRow);
            gridTotali.Children.Add(gridTotImp);
            Grid.SetColumn(gridTotImp, 1);
            Grid.SetRow(gridTotImp, gridRow);
            return gridTotali;
        }
    }
}
