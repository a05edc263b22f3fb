/*
 * Builds the header of a printed incoming document as a XAML Grid with four auto-height rows:
 * small captions, a coloured bar, the values, and a closing bar. The document's Causale decides
 * whether an extra column is added and which title block fills the first value cell. The supplier
 * cell shows name, code, address and tax identifiers. When the supplier has no fiscal code on the
 * document, the code is looked up in AppManager.Fornitori by Id. The brush passed in colours both
 * separator bars.
 */
using System;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint
    {

        #region INTESTAZIONE
        internal static Grid GetIntestazioneDocumentoIngresso(DocumentoIngresso doc, SolidColorBrush colorbold1)
        {
            var grid = new Grid();
            // Star widths 1:1:1:2 split the width across 5 shares, so with four columns the
            // supplier column gets 2/5 (40%) and each of the others 1/5.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // TIPO DOC
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // NUMERO
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // DATA
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }); // FORNITORE
            int COLUMN_SPAN = 4;
            // With the extra 2* column the total becomes 7 shares, so the supplier column shrinks
            // to 2/7 of the width and the first three to 1/7 each.
            if (doc.Causale == CausaleDocumentoIngresso.DDTAcquisto || doc.Causale == CausaleDocumentoIngresso.FatturaAcquisto)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            }

            // Row 0 holds captions, row 1 the top bar, row 2 the values and row 3 the bottom bar;
            // Auto lets each row fit its content.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Captions use font size 9 against 12 for values; the same variable is reused for each
            // new TextBlock after it has been added to the grid.
            var t1 = new TextBlock();
            t1.Text = "tipo di documento";
            t1.FontSize = 9;
            grid.Children.Add(t1);
            Grid.SetRow(t1, 0);
            Grid.SetColumn(t1, 0);

            t1 = new TextBlock();
            t1.Text = "numero";
            t1.FontSize = 9;
            t1.TextAlignment = TextAlignment.Center;
            grid.Children.Add(t1);
            Grid.SetRow(t1, 0);
            Grid.SetColumn(t1, 1);

            t1 = new TextBlock();
            t1.Text = "data";
            t1.FontSize = 9;
            t1.TextAlignment = TextAlignment.Center;
            grid.Children.Add(t1);
            Grid.SetRow(t1, 0);
            Grid.SetColumn(t1, 2);

            t1 = new TextBlock();
            t1.Text = "fornitore";
            t1.FontSize = 9;
            t1.TextAlignment = TextAlignment.Left;
            grid.Children.Add(t1);
            Grid.SetRow(t1, 0);
            Grid.SetColumn(t1, 3);

            // linea separatrice
            var b = new Border()
            {
                BorderBrush = null,
                BorderThickness = new Thickness(0),
                Background = colorbold1,
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            // A Border with no outline, a background brush and a height of 2 draws a solid 2-pixel
            // bar, and Stretch makes it fill every column it spans.
            grid.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, 1);
            Grid.SetColumnSpan(b, COLUMN_SPAN);


            // At most one of these branches fills column 0 of row 2; any other Causale leaves that
            // cell empty. Inside Run text, "\r" acts as a line break.
            if (doc.Causale == CausaleDocumentoIngresso.DDTAcquisto)
            {
                var paragraph = new Paragraph();
                var title = new Run
                {
                    Text = "Documento\rdi trasporto",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                };
                paragraph.Inlines.Add(title);
                // The double "\r" leaves a blank line between the title and the caption; the bold
                // "Vendita" value is a fixed string, not read from the document.
                Run run = new Run { Text = "\r\rcausale del trasporto:\r", FontSize = 9 };
                paragraph.Inlines.Add(run);

                run = new Run { Text = "Vendita", FontSize = 12, FontWeight = FontWeights.Bold };
                paragraph.Inlines.Add(run);

                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            else if (doc.Causale == CausaleDocumentoIngresso.FatturaAcquisto)
            {
                // Same layout as the transport-document branch, with "FATTURA" as the title.
                var paragraph = new Paragraph();
                var title = new Run
                {
                    Text = "FATTURA",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                };
                paragraph.Inlines.Add(title);
                Run run = new Run { Text = "\r\rcausale del trasporto:\r", FontSize = 9 };
                paragraph.Inlines.Add(run);

                run = new Run { Text = "Vendita", FontSize = 12, FontWeight = FontWeights.Bold };
                paragraph.Inlines.Add(run);

                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            else if (doc.Causale == CausaleDocumentoIngresso.FatturaDifferitaAcquisto)
            {
                var paragraph = new Paragraph();
                var title = new Run
                {
                    Text = "FATTURA",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                };
                paragraph.Inlines.Add(title);
                // Differs from the FatturaAcquisto branch only in the shorter "causale:" caption.
                var run = new Run
                {
                    Text = "\r\rcausale:\r",
                    FontSize = 9,
                };
                paragraph.Inlines.Add(run);
                run = new Run
                {
                    Text = "Vendita",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                };
                paragraph.Inlines.Add(run);

                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            else if (doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
            {
                var paragraph = new Paragraph();
                var title = new Run
                {
                    Text = "NOTA DI CREDITO",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                };
                paragraph.Inlines.Add(title);
                // The credit note shows two small labelled lines under the title and, unlike the
                // other branches, no bold value run.
                Run run = new Run { Text = "\r\rrif.: ", FontSize = 9 };
                paragraph.Inlines.Add(run);
                run = new Run { Text = "\rcausa reso: ", FontSize = 9 };
                paragraph.Inlines.Add(run);

                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 0);
                Grid.SetRow(richTextBlock, 2);
            }
            // The document number and date go in columns 1 and 2 of the value row, centred under
            // their captions.
            var t = new TextBlock();
            t.Text = doc.NumeroDocumento;
            t.TextAlignment = TextAlignment.Center;
            t.FontSize = 12;
            t.FontWeight = FontWeights.Bold;
            grid.Children.Add(t);
            Grid.SetColumn(t, 1);
            Grid.SetRow(t, 2);

            t = new TextBlock();
            // The "d" format writes the date in the current culture's short date pattern, without
            // the time.
            t.Text = $"{doc.Data:d}";
            t.TextAlignment = TextAlignment.Center;
            t.FontSize = 12;
            t.FontWeight = FontWeights.Bold;
            grid.Children.Add(t);
            Grid.SetColumn(t, 2);
            Grid.SetRow(t, 2);

            // Without a supplier, column 3 of the value row stays empty.
            if (doc.Fornitore != null)
            {
                // Leading zeros are removed, so "000123" becomes "123", and a code made only of
                // zeros becomes empty, printing "NAME ()". CodiceCliente and Nome are
                // dereferenced, so both must be non-null.
                var codicecliente = doc.Fornitore.CodiceCliente.TrimStart('0');

                var paragraph = new Paragraph();
                paragraph.Inlines.Add(new Run
                {
                    Text = $"{doc.Fornitore.Nome.ToUpper()} ({codicecliente})",
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                });
                paragraph.Inlines.Add(new Run { Text = "\r" + doc.Fornitore.Indirizzo, FontSize = 12 });
                // Prints the postal line as "CAP Citta (Provincia)- Paese", with the dash directly
                // after the closing parenthesis.
                paragraph.Inlines.Add(new Run { Text = $"\r{doc.Fornitore.CAP} {doc.Fornitore.Citta} ({doc.Fornitore.Provincia})- {doc.Fornitore.Paese}", FontSize = 12 });
                // The VAT line is omitted when the value is empty or equal to the eleven-zero
                // string.
                if (!string.IsNullOrEmpty(doc.Fornitore.PartitaIVA) && doc.Fornitore.PartitaIVA != "00000000000")
                    paragraph.Inlines.Add(new Run { Text = $"\rP.IVA {doc.Fornitore.PartitaIVA.ToUpper()}", FontSize = 12 });

                // Prefers the fiscal code carried on the document's supplier; otherwise it falls
                // back to the stored supplier record.
                if (!string.IsNullOrEmpty(doc.Fornitore.CodiceFiscale))
                {
                    paragraph.Inlines.Add(new Run { Text = $"\rC.F. {doc.Fornitore.CodiceFiscale.ToUpper()}", FontSize = 12 });
                }
                else
                {
                    // Looks up the supplier by Id; a null result or an empty code on the record
                    // means no C.F. line is printed.
                    var f = AppManager.Fornitori.GetItem(doc.Fornitore.Id);

                    if (f != null && !string.IsNullOrEmpty(f.CodiceFiscale))
                        paragraph.Inlines.Add(new Run { Text = $"\rC.F. {f.CodiceFiscale.ToUpper()}", FontSize = 12 });
                }

                // A RichTextBlock is used here because a single paragraph mixes bold and regular
                // runs across several lines.
                var richTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                richTextBlock.Blocks.Add(paragraph);
                grid.Children.Add(richTextBlock);
                Grid.SetColumn(richTextBlock, 3);
                Grid.SetRow(richTextBlock, 2);
            }

            // linea separatrice
            b = new Border()
            {
                BorderBrush = null,
                BorderThickness = new Thickness(0),
                Background = colorbold1,
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            // The bottom bar mirrors the top one, so each header printed by this method is
            // enclosed between two bars of the same colour.
            grid.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, 3);
            Grid.SetColumnSpan(b, COLUMN_SPAN);
            // The grid is returned unattached; the caller decides where it sits on the printed
            // page.
            return grid;
        }

        #endregion

    }
}
