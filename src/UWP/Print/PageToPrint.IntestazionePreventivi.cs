using System;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Printing;
using Windows.UI.Xaml.Navigation;

using MelleZo.Models;
using MelleZo.Models.Documenti;
using Xamarin.Essentials;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Builds the header for quotes and contracts. The title is tipo_doc when given. Otherwise
        /// it is "CONTRATTO" if doc is a Contratto (including types derived from it) and
        /// "PREVENTIVO" for anything else. An empty, non-null tipo_doc is still used and gives a
        /// blank title.
        /// </summary>
        internal static Grid GetIntestazionePreventivi(PreventivoServizi doc, SolidColorBrush colorebold, string tipo_doc = null)
        {
            // The 20-pixel top and bottom padding spaces this header from the content above and
            // below.
            Grid Intestazione = new Grid() { Padding = new Thickness(0, 20, 0, 20) };
            Intestazione.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Intestazione.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Intestazione.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The 2.46-star customer column takes 2.46 of 5.46 stars, about 45% of the width:
            // roughly 225 of 500 pixels.
            Intestazione.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2.46, GridUnitType.Star) });
            Intestazione.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Intestazione.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Intestazione.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Intestazione.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            TextBlock t;
            t = new TextBlock() { Text = "tipo di documento", FontSize = 9 };
            Intestazione.Children.Add(t);
            Grid.SetRow(t, 0); Grid.SetColumn(t, 0);
            t = new TextBlock() { Text = "numero", FontSize = 9, TextAlignment = TextAlignment.Center};
            Intestazione.Children.Add(t);
            Grid.SetRow(t, 0); Grid.SetColumn(t, 1);
            t = new TextBlock() { Text = "data", FontSize = 9, TextAlignment = TextAlignment.Center };
            Intestazione.Children.Add(t);
            Grid.SetRow(t, 0); Grid.SetColumn(t, 2);
            t = new TextBlock() { Text = "cliente", FontSize = 9, TextAlignment = TextAlignment.Left };
            Intestazione.Children.Add(t);
            Grid.SetRow(t, 0); Grid.SetColumn(t, 3);

            int cs = 4;
            // This header has a single separator, 1 pixel high, spanning all four columns.
            Border separator = new Border() { Background = colorebold, Height = 1, HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Stretch };
            Intestazione.Children.Add(separator);
            Grid.SetColumn(separator, 0);
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, cs);

            Paragraph p = new Paragraph();
            Contratto cont = doc as Contratto;
            Run r;
            if (tipo_doc!=null)
            {
                r = new Run { FontSize = 16, Text = tipo_doc, FontWeight = Windows.UI.Text.FontWeights.Bold };
            } else if(cont!=null)
            {
                r = new Run { FontSize = 16, Text = "CONTRATTO", FontWeight = Windows.UI.Text.FontWeights.Bold };
            }
            else
            {
                r = new Run { FontSize = 16, Text = "PREVENTIVO", FontWeight = Windows.UI.Text.FontWeights.Bold };
            }
            p.Inlines.Add(r);
            r = new Run { FontSize = 9, Text = "" };
            p.Inlines.Add(r);
            r = new Run { FontSize = 12, Text = "", FontWeight = Windows.UI.Text.FontWeights.Bold };
            p.Inlines.Add(r);
            RichTextBlock rtbtit = new RichTextBlock() { HorizontalTextAlignment=TextAlignment.Left };
            rtbtit.Blocks.Add(p);
            Intestazione.Children.Add(rtbtit);
            Grid.SetColumn(rtbtit, 0); Grid.SetRow(rtbtit, 2);

            t = new TextBlock() { Text = doc.NumeroDocumento, TextAlignment = TextAlignment.Center, FontSize = 12, FontWeight = Windows.UI.Text.FontWeights.Bold };
            Intestazione.Children.Add(t);
            Grid.SetColumn(t, 1); Grid.SetRow(t, 2);
            t = new TextBlock() { Text = string.Format("{0:d}", doc.Data), TextAlignment = TextAlignment.Center, FontSize = 12, FontWeight = Windows.UI.Text.FontWeights.Bold };
            Intestazione.Children.Add(t);
            Grid.SetColumn(t, 2); Grid.SetRow(t, 2);
            // Without a customer the column 3 cell stays empty, while the title, number and date
            // are still shown.
            if (doc.Cliente != null)
            {
                p = new Paragraph();
                // ToUpper uses the current culture, and a null Nome throws.
                r = new Run { Text = string.Format("{0}", doc.Cliente.Nome.ToUpper()), FontSize = 12, FontWeight = Windows.UI.Text.FontWeights.Bold };
                p.Inlines.Add(r);
                r = new Run { Text = string.Format("\r{0}",  doc.Cliente.Indirizzo), FontSize = 12 };
                p.Inlines.Add(r);
                r = new Run { Text = string.Format("\r{0} {1} ({2})- {3}", doc.Cliente.CAP, doc.Cliente.Citta, doc.Cliente.Provincia, doc.Cliente.Paese), FontSize = 12 };
                p.Inlines.Add(r);
                // The VAT line is omitted when PartitaIVA is null, empty or exactly eleven zeros.
                if (!string.IsNullOrEmpty(doc.Cliente.PartitaIVA) && doc.Cliente.PartitaIVA!= "00000000000")
                {
                    r = new Run { Text = string.Format("\rP.IVA {0}", doc.Cliente.PartitaIVA.ToUpper()), FontSize = 12 };
                    p.Inlines.Add(r);
                }
                // The document's own customer value wins. Only when it is null or empty is the
                // customer reloaded by Id from AppManager.Clienti, and no C.F. line appears if
                // that lookup gives nothing usable.
                if (!string.IsNullOrEmpty(doc.Cliente.CodiceFiscale))
                {
                    r = new Run { Text = string.Format("\rC.F. {0}", doc.Cliente.CodiceFiscale.ToUpper()), FontSize = 12 };
                    p.Inlines.Add(r);
                }
                else
                {
                    Cliente cli = AppManager.Clienti.GetItem(doc.Cliente.Id);
                    if (cli != null && !string.IsNullOrEmpty(cli.CodiceFiscale))
                    {
                        r = new Run { Text = string.Format("\rC.F. {0}", cli.CodiceFiscale.ToUpper()), FontSize = 12 };
                        p.Inlines.Add(r);
                    }
                }
                rtbtit = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
                rtbtit.Blocks.Add(p);
                Intestazione.Children.Add(rtbtit);
                Grid.SetColumn(rtbtit, 3); Grid.SetRow(rtbtit, 2);
            }

            return Intestazione;
        }

        /// <summary>
        /// Builds a single-column block: a "Pagamenti:" heading, one line per scheduled payment,
        /// then the bank coordinates. Every element first adds a row definition and then takes row
        /// righe++, so rows and children stay aligned. Two payments give row 0 (heading), rows 1–2
        /// (payments) and row 3 (bank details).
        /// </summary>
        internal static Grid GetSottointestazione(DocumentoUscita doc, SolidColorBrush colorebold)
        {
            Grid PiePagina = new Grid();
            PiePagina.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            Paragraph p = new Paragraph();
            int righe = 0;
            // The heading is added only when at least one payment exists; with none, the bank
            // coordinates go in row 0. A null PagamentiPrevisti throws.
            if (doc.PagamentiPrevisti.Count > 0)
            {
                PiePagina.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                p = new Paragraph();
                Run r = new Run { Text = string.Format("Pagamenti:"), FontSize = 10 };
                p.Inlines.Add(r);
                RichTextBlock rt = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
                rt.Blocks.Add(p);
                PiePagina.Children.Add(rt);
                Grid.SetColumn(rt, 0); Grid.SetRow(rt, righe++);
            }
            foreach (VocePagamento vp in doc.PagamentiPrevisti)
            {
                PiePagina.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                p = new Paragraph();
                // {0:c} uses the current culture's currency format and {1:d} its short date
                // pattern.
                Run r = new Run { Text = string.Format("{0:c} + IVA scadenza {1:d}", vp.Importo, vp.Scadenza), FontSize = 12 };
                p.Inlines.Add(r);
                RichTextBlock rt = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
                rt.Blocks.Add(p);
                PiePagina.Children.Add(rt);
                Grid.SetColumn(rt, 0); Grid.SetRow(rt, righe++);
            }
            // The company record is read from settings under "AZIENDA". If it or its IBANS is
            // null, the Replace call below throws.
            Fornitore az = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");

            PiePagina.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            p = new Paragraph();
            Run r2 = new Run { Text = "\rcoordinate bancarie:\r", FontSize = 12, FontWeight = Windows.UI.Text.FontWeights.Normal};
            p.Inlines.Add(r2);
            // IBANs stored separated by ";" are printed on one line, so "A;B" becomes "A - B".
            r2 = new Run { Text = az.IBANS.Replace(";", " - "), FontWeight = Windows.UI.Text.FontWeights.Bold, FontSize = 9 };
            p.Inlines.Add(r2);
            RichTextBlock rt2 = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rt2.Blocks.Add(p);
            PiePagina.Children.Add(rt2);
            Grid.SetColumn(rt2, 0); Grid.SetRow(rt2, righe++);
            return PiePagina;
        }
    }
}
