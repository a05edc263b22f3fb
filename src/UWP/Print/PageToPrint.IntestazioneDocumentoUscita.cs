/*
 * Builds the XAML header grid for an outgoing document's printed page, switching on doc.Causale.
 * The cause decides the column count and the title block in column 0. It also decides how far the
 * two brush-coloured rules stretch. Row 0 holds small captions and row 1 a rule. Row 2 holds the
 * title block, number and date, and row 3 a closing rule. The caller supplies the document and the
 * brush and receives a grid not yet attached to any page.
 */
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;

using MelleZo.Models.Documenti;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Returns a new grid on every call, and colorebold fills both horizontal rules.
        /// </summary>
        internal static Grid GetIntestazioneDocumentoUscita(DocumentoUscita doc, SolidColorBrush colorebold)
        {
            Grid grid = new Grid();
            // Star widths share the space in proportion. With five columns (1, 1, 2, 2, 2 = 8
            // stars), column 0 gets 1/8 of the width; with four (6 stars), it gets 1/6.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            // Only DDT and Fattura get the fifth column, matching the "destinazione" caption added
            // below.
            if (doc.Causale == CausaleDocumentoUscita.DDT || doc.Causale == CausaleDocumentoUscita.Fattura)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            }
            // Auto rows take their content's height, so the thin Border rows stay 2 units tall.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Row 0 captions are set at size 9. The values below them in row 2 are set at size 12
            // and bold.
            TextBlock textBlock = new TextBlock { Text = "tipo di documento", FontSize = 9 };
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 0);
            textBlock = new TextBlock { Text = "numero", FontSize = 9, TextAlignment = TextAlignment.Center };
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 1);
            textBlock = new TextBlock { Text = "data", FontSize = 9, TextAlignment = TextAlignment.Center };
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 2);
            textBlock = new TextBlock { Text = "cliente", FontSize = 9, TextAlignment = TextAlignment.Left };
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 3);
            // column ends as the number of columns actually created: 4, or 5 after the increment
            // below. The rules use it as their span so they cross the full width in both layouts.
            int column = 4;
            if (doc.Causale == CausaleDocumentoUscita.DDT || doc.Causale == CausaleDocumentoUscita.Fattura)
            {
                textBlock = new TextBlock { Text = "destinazione", FontSize = 9, TextAlignment = TextAlignment.Left };
                grid.Children.Add(textBlock);
                Grid.SetRow(textBlock, 0);
                Grid.SetColumn(textBlock, 4);
                column++;
            }
            // A Border with a fixed Height and a coloured Background draws a filled horizontal
            // line instead of an outline.
            Border border = new Border { Background = colorebold, Height = 2, HorizontalAlignment = HorizontalAlignment.Stretch };
            grid.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 1);
            Grid.SetColumnSpan(border, column);
            // Only the four causes tested below get a title in row 2, column 0; any other Causale
            // leaves that cell empty.
            if (doc.Causale == CausaleDocumentoUscita.DDT)
            {
                Paragraph paragraph = new Paragraph();
                // The carriage returns inside the Run text break the title and labels onto
                // separate lines. "\r\r" leaves a blank line before the smaller label.
                Run run = new Run { FontSize = 12, Text = "Documento\rdi trasporto", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 9, Text = "\r\rcausale del trasporto:\r" };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 12, Text = "Vendita", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                RichTextBlock richTextBlock = new RichTextBlock{ HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            else if (doc.Causale == CausaleDocumentoUscita.Fattura)
            {
                Paragraph paragraph = new Paragraph();
                Run run = new Run { FontSize = 12, Text = "FATTURA", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 9, Text = "\r\rcausale del trasporto:\r" };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 12, Text = "Vendita", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                RichTextBlock richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            else if (doc.Causale == CausaleDocumentoUscita.FatturaDifferita)
            {
                Paragraph paragraph = new Paragraph();
                Run run = new Run { FontSize = 12, Text = "FATTURA", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 9, Text = "\r\rcausale:\r" };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 12, Text = "Vendita", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                RichTextBlock richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            else if (doc.Causale == CausaleDocumentoUscita.NotaCredito)
            {
                // A credit note shows references and return cause in place of the fixed "Vendita"
                // line.
                Paragraph paragraph = new Paragraph();
                Run run = new Run { FontSize = 12, Text = "NOTA DI CREDITO", FontWeight = Windows.UI.Text.FontWeights.Bold };
                paragraph.Inlines.Add(run);
                // String concatenation turns a null RiferimentiReso or CausaReso into an empty
                // string, so only the label prints.
                run = new Run { FontSize = 9, Text = "\r\rrif.: " + doc.RiferimentiReso };
                paragraph.Inlines.Add(run);
                run = new Run { FontSize = 9, Text = "\rcausa reso: " + doc.CausaReso };
                paragraph.Inlines.Add(run);
                RichTextBlock richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            // Sits under the "numero" caption in column 1; the text is used as given, with no
            // formatting.
            textBlock = new TextBlock { Text = doc.NumeroDocumento, TextAlignment = TextAlignment.Center, FontSize = 12, FontWeight = Windows.UI.Text.FontWeights.Bold };
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);
            Grid.SetRow(textBlock, 2);
            // The standard "d" format specifier renders a date value in the current culture's
            // short date pattern, for example 05/03/2024 under an Italian culture.
            textBlock = new TextBlock { Text = $"{doc.Data:d}", TextAlignment = TextAlignment.Center, FontSize = 12, FontWeight = Windows.UI.Text.FontWeights.Bold };
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 2);
            Grid.SetRow(textBlock, 2);
            // This second rule closes the header in row 3 with the same span as the first, so both
            // rules are equally long.
            border = new Border { Background = colorebold, Height = 2, HorizontalAlignment = HorizontalAlignment.Stretch };
            grid.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 3);
            Grid.SetColumnSpan(border, column);
            // The grid is returned unparented, so the caller can place it in its own page layout.
            return grid;
        }
    }
}
