/*
 * Builds, in code, two printable XAML layouts for the print page: a compact product label for a
 * lot, and a supplier header for a document. Each static method creates a Grid with fixed rows and
 * columns and loads a logo from the app package. It fills RichTextBlocks with Paragraph runs and
 * separates areas with Borders painted in the brush the caller passes in. The label also renders
 * the lot code as a CODE_128 barcode bitmap through ZXing. Neither method attaches its Grid to a
 * visual tree, so the caller must place the returned Grid before it can be measured or printed.
 */
using System;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Windows.ApplicationModel;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using ZXing;
using ZXing.Mobile;


namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {

        /// <summary>
        /// Lays out five rows: a 50 px header with the logo and company details, a 5 px separator,
        /// a 30 px lot row with the code text and barcode, another 5 px separator, and a 90 px
        /// block with the product details. The grid is 180 px tall in total.
        /// </summary>
        internal static Grid GetEtichetta(Lotto lotto, Brush colorebold)
        {
            // Caps the label width, so at full width the 1* and 3* columns split 318 into 79.5 px
            // and 238.5 px.
            var root = new Grid { MaxWidth = 318 };
            root.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            root.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(3, GridUnitType.Star)});
            root.RowDefinitions.Add(new RowDefinition{Height = new GridLength(50, GridUnitType.Pixel) });
            root.RowDefinitions.Add(new RowDefinition{Height = new GridLength(5, GridUnitType.Pixel) });
            root.RowDefinitions.Add(new RowDefinition{Height = new GridLength(30, GridUnitType.Pixel) });
            root.RowDefinitions.Add(new RowDefinition{Height = new GridLength(5, GridUnitType.Pixel) });
            root.RowDefinitions.Add(new RowDefinition{Height = new GridLength(90, GridUnitType.Pixel) });

            // A PageToPrint instance is created only to supply its BaseUri, so the relative file
            // name resolves against the page's location.
            var image = new BitmapImage(new Uri(new PageToPrint().BaseUri, "logo_azienda.png"));

            var img = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                Source = image,
                Margin = new Thickness(10, 0, 0, 0)
            };

            // Matches the 50 px height of the first row, so a tall logo cannot stretch that row.
            img.MaxHeight = 50;


            // The company setting may be missing, so the null-conditional reads leave the run text
            // null instead of throwing.
            var azienda = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");
            var p = new Paragraph { Margin = new Thickness(20, 0, 0, 0) };
            //info fornitore
            var run = new Run();
            run.FontSize = 12;
            run.Text = azienda?.Dettaglio1;
            p.Inlines.Add(run);
            run = new Run();
            run.FontSize = 8;
            // "\r" breaks the line inside the same paragraph, so the second detail appears under
            // the first at a smaller size.
            run.Text = "\r" + azienda?.Dettaglio2;
            p.Inlines.Add(run);
            var docInfo = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Center };
            docInfo.Blocks.Add(p);
            root.Children.Add(docInfo);
            Grid.SetRow(docInfo, 0);
            Grid.SetColumn(docInfo, 1);

            root.Children.Add(img);
            Grid.SetRow(img, 0);
            Grid.SetColumn(img, 0);

            //riga 1
            Border linea;
            // A 2 px bar centred vertically in the 5 px row, spanning both columns to draw a
            // full-width rule.
            linea = new Border
            {
                Background = colorebold,
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            root.Children.Add(linea);
            Grid.SetRow(linea, 1);
            Grid.SetColumn(linea, 0);
            Grid.SetColumnSpan(linea, 2);

            p = new Paragraph { Margin = new Thickness(20, 0, 0, 0) };
            run = new Run { FontSize = 8, Text = "Lotto:\r" };
            p.Inlines.Add(run);
            // The printed code uses an empty string when BarCode is null, while the barcode below
            // encodes a fallback value instead.
            run = new Run()
            {
                FontSize = 10,
                Text = lotto.BarCode ?? "",
                FontWeight = FontWeights.Bold
            };
            p.Inlines.Add(run);
            docInfo = new RichTextBlock();
            docInfo.Blocks.Add(p);
            root.Children.Add(docInfo);
            Grid.SetRow(docInfo, 2);
            Grid.SetColumn(docInfo, 0);

            // The height matches the 30 px row. UniformToFill keeps the 180x80 bitmap's aspect
            // ratio and crops whatever overflows the cell.
            var imgcd = new Image { Height = 30, Stretch = Stretch.UniformToFill };

            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options =
                {
                    Height = 80,
                    Width = 180,
                    Margin = 0,
                },
            };

            // Only null is replaced by the ten-zero fallback. An empty BarCode string is passed to
            // the writer unchanged.
            var bitmap = barcodeWriter.Write(lotto.BarCode ?? "0000000000");

            // The ZXing.Mobile writer returns a bitmap that can be assigned directly as an Image
            // source.
            imgcd.Source = bitmap;

            root.Children.Add(imgcd);
            Grid.SetRow(imgcd, 2);
            Grid.SetColumn(imgcd, 1);

            linea = new Border
            {
                Background = colorebold,
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            root.Children.Add(linea);
            Grid.SetRow(linea, 3);
            Grid.SetColumn(linea, 0);
            Grid.SetColumnSpan(linea, 2);

            //riga 2

            p = new Paragraph { Margin = new Thickness(20, 0, 0, 0) };
            // Each field pairs an 8 pt label with a 12 pt value. Every pair after the first begins
            // with "\r", so each field starts on its own line.
            run = new Run { FontSize = 8, Text = "Prodotto:  " };
            p.Inlines.Add(run);
            run = new Run { FontSize = 12, Text = lotto.Descrizione ?? "" };
            p.Inlines.Add(run);
            run = new Run { FontSize = 8, Text = "\rVarietà:  " };
            p.Inlines.Add(run);
            run = new Run { FontSize = 12, Text = lotto.Varieta ?? "" };
            p.Inlines.Add(run);
            run = new Run { FontSize = 8, Text = "\rPro.Orig.  :" };
            p.Inlines.Add(run);
            run = new Run { FontSize = 12, Text = lotto.Origine ?? "" };
            p.Inlines.Add(run);
            run = new Run { FontSize = 8, Text = "\rCalibro:  " };
            p.Inlines.Add(run);
            run = new Run { FontSize = 12, Text = lotto.Calibro ?? "" };
            p.Inlines.Add(run);
            run = new Run { FontSize = 8, Text = "\rCategoria  :" };
            p.Inlines.Add(run);
            run = new Run { FontSize = 12, Text = lotto.Categoria ?? "" };
            p.Inlines.Add(run);
            docInfo = new RichTextBlock();
            docInfo.Blocks.Add(p);
            root.Children.Add(docInfo);
            Grid.SetRow(docInfo, 4);
            Grid.SetColumn(docInfo, 0);
            // Spans both columns so the detail text can use the full label width.
            Grid.SetColumnSpan(docInfo, 2);

            return root;
        }

        /// <summary>
        /// Builds the document header on one auto-height row with four columns: the logo at 1.2*, a
        /// 5 px gap, a 3 px vertical rule and the supplier text at 1*. With 880 px available, the
        /// star columns share 872 px, about 475.6 px for the logo and 396.4 px for the text.
        /// </summary>
        internal static Grid GetIntestazione(DocumentoBase doc, Brush colorebold)
        {
            PreventivoServizi pres = doc as PreventivoServizi;
            Grid tableInfo = new Grid();
            // Keeps the header at least 80 px tall even when there is no supplier text.
            tableInfo.MinHeight = 80;
            tableInfo.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = new GridLength(1.2, GridUnitType.Star) });
            tableInfo.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = new GridLength(5) });
            tableInfo.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = new GridLength(3, GridUnitType.Pixel) });
            tableInfo.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = new GridLength(1, GridUnitType.Star) });
            tableInfo.RowDefinitions.Add(
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            var img = new Image();
            BitmapImage image = new BitmapImage(new Uri(new PageToPrint().BaseUri, "logo_documenti.png"));
            img.VerticalAlignment = VerticalAlignment.Top;
            img.HorizontalAlignment = HorizontalAlignment.Left;
            img.Source = image;
            img.Margin = new Thickness(0, 0, 0, 0);
            tableInfo.Children.Add(img);
            Grid.SetRow(img, 0);
            Grid.SetColumn(img, 0);

            var p = new Paragraph { Margin = new Thickness(20, 0, 0, 0) };
            var run = new Run();
            run.FontSize = 10;
            // This first run has no text, so the leading "\r" of the name run puts the supplier
            // name after a line break.
            p.Inlines.Add(run);

            // With no supplier, the paragraph holds only the empty run, yet the logo and the
            // divider still render.
            if (doc.Fornitore != null)
            {
                run = new Run();
                run.FontSize = 16;
                run.Text = "\r" + doc.Fornitore.Nome;
                run.FontWeight = FontWeights.Bold;
                p.Inlines.Add(run);
                run = new Run();
                run.FontSize = 12;
                run.Text = "\r" + doc.Fornitore.Indirizzo;
                p.Inlines.Add(run);
                run = new Run();
                run.FontSize = 12;
                // Null fields interpolate as empty text, so the punctuation stays. For example,
                // 20100, Milano, MI and Italia give ", 20100 Milano (MI) - Italia" followed by a
                // line break.
                run.Text = $", {doc.Fornitore.CAP} {doc.Fornitore.Citta} ({doc.Fornitore.Provincia}) - {doc.Fornitore.Paese}\r";
                p.Inlines.Add(run);
                run = new Run();
                run.FontSize = 12;
                run.Text = $"Tel. {doc.Fornitore.Telefono}, Fax {doc.Fornitore.Fax}\r";
                p.Inlines.Add(run);
                run = new Run();
                run.FontSize = 12;
                // Email and website share one line, separated by the trailing space.
                run.Text = $"{doc.Fornitore.Email} ";
                p.Inlines.Add(run);
                run = new Run();
                run.FontSize = 12;
                run.Text = $"{doc.Fornitore.Web}\r";
                p.Inlines.Add(run);
                run = new Run();
                run.FontSize = 12;
                run.Text = $"P.IVA {doc.Fornitore.PartitaIVA}";
                p.Inlines.Add(run);
                // The fiscal code is appended after the VAT number only when present, so no
                // dangling " - " appears.
                if (!string.IsNullOrEmpty(doc.Fornitore.CodiceFiscale))
                {
                    run = new Run();
                    run.FontSize = 12;
                    run.Text = " - " + doc.Fornitore.CodiceFiscale;
                    p.Inlines.Add(run);
                }

                if (!string.IsNullOrEmpty(doc.Fornitore.Nota))
                {
                    run = new Run();
                    run.FontSize = 10;
                    run.Text = "\r" + doc.Fornitore.Nota;
                    p.Inlines.Add(run);
                }
            }

            var docInfo = new RichTextBlock(){FontSize = 12};
            docInfo.Blocks.Add(p);
            tableInfo.Children.Add(docInfo);
            Grid.SetRow(docInfo, 0);
            Grid.SetColumn(docInfo, 3);

            // No size is set, so the Border stretches to fill the 3 px column and the row height,
            // drawing a vertical divider between logo and text.
            Border linea = new Border
            {
                Background = colorebold,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            tableInfo.Children.Add(linea);
            Grid.SetColumn(linea, 2);
            Grid.SetRow(linea, 0);
            // The grid is returned detached, and the caller decides where it goes in the printed
            // page.
            return tableInfo;
        }
    }
}
