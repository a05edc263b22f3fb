/*
 * Builds the closing blocks of a printed quote as stand-alone XAML Grids: the validity terms, the
 * planned payments, and the acceptance and signature section with a privacy notice. Each static
 * method takes the quote document, lays it out as a single-column or two-column Grid, and returns
 * it for the caller to place on the page. Rows are added one at a time and each child gets its row
 * index set by hand, so the order of RowDefinitions and the indices have to stay in step.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Newtonsoft.Json;
using System.Xml.Serialization;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Windows.UI.Xaml.Controls.Primitives;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Lays out the quote's validity terms as one left-aligned line per row under a bold
        /// heading. Row 0 holds the heading, row 1 the validity days, and each entry of
        /// doc.Condizioni follows from row 2. With three conditions the Grid ends up with five Auto
        /// rows, indexed 0 to 4.
        /// </summary>
        internal static Grid CondizioniPreventivo(PreventivoServizi doc, Windows.UI.Xaml.Media.SolidColorBrush colorbold1, Windows.UI.Xaml.Media.SolidColorBrush sfondo1)
        {
            Windows.UI.Xaml.Media.FontFamily fam = Windows.UI.Xaml.Media.FontFamily.XamlAutoFontFamily;
            double fz = 12;
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            var tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = "Termini e condizioni di validità del presente preventivo:",
                FontWeight = Windows.UI.Text.FontWeights.Bold,
                HorizontalTextAlignment = TextAlignment.Left
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 0);
            // The heading has already taken 12 at construction, so this new size applies only to
            // the lines created after it.
            fz = 14;
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = $" - Il presente preventivo è valido per giorni {doc.GiorniValidi}.",
                HorizontalTextAlignment = TextAlignment.Left
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 1);
            // The counter starts at 2 because rows 0 and 1 are already taken. It is advanced once
            // per loop pass, right after that pass adds its RowDefinition, so every condition gets
            // its own row.
            var i = 2;
            foreach (var cond in doc.Condizioni)
            {
                g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                tbt = new TextBlock
                {
                    FontFamily = fam,
                    FontSize = fz,
                    Text = " - " + cond,
                    HorizontalTextAlignment = TextAlignment.Left
                };
                g.Children.Add(tbt);
                Grid.SetColumn(tbt, 0);
                Grid.SetRow(tbt, i++);
            }
            return g;
        }

        /// <summary>
        /// Lays out the planned payments under a bold heading, one row per VocePagamento, using the
        /// same row-per-line pattern as the conditions block.
        /// </summary>
        internal static Grid PagamentiPreventivo(PreventivoServizi doc, Windows.UI.Xaml.Media.SolidColorBrush colorbold1, Windows.UI.Xaml.Media.SolidColorBrush sfondo1)
        {
            Windows.UI.Xaml.Media.FontFamily fam = Windows.UI.Xaml.Media.FontFamily.XamlAutoFontFamily;
            double fz = 12;
            Grid g = new Grid();
            // With no payments the method returns a Grid with no rows, columns or children, so the
            // heading is left off the printout as well.
            if (doc.PagamentiPrevisti.Count == 0)
                return g;
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            TextBlock tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = "Condizioni economiche:",
                FontWeight = Windows.UI.Text.FontWeights.Bold,
                HorizontalTextAlignment = TextAlignment.Left
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 0);
            fz = 14;
            // Row 0 holds the heading, so payment lines start at row 1. Two payments land on rows
            // 1 and 2.
            var i = 1;
            foreach (VocePagamento vpag in doc.PagamentiPrevisti)
            {
                g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                tbt = new TextBlock
                {
                    FontFamily = fam,
                    FontSize = fz,
                    Text = $" - {vpag.Cosa}: {vpag.Importo:c} + IVA {vpag.Scadenza:d}",
                    HorizontalTextAlignment = TextAlignment.Left
                };
                g.Children.Add(tbt);
                Grid.SetColumn(tbt, 0);
                Grid.SetRow(tbt, i++);
            }
            return g;
        }
        /// <summary>
        /// Builds the acceptance section in two equal star columns. The left column holds the issue
        /// place and date, a stamp image and the privacy heading. The right column holds the
        /// acceptance caption, the signature line and its label. The privacy texts span both
        /// columns, and the last row pairs the client's city and date with a signature line. Row
        /// indices 0 to 8 are hard-coded, so inserting a row means renumbering every later SetRow
        /// call.
        /// </summary>
        internal static Grid AccettazionePreventivo(PreventivoServizi doc, Windows.UI.Xaml.Media.SolidColorBrush colorbold1, Windows.UI.Xaml.Media.SolidColorBrush sfondo1)
        {
            Windows.UI.Xaml.Media.FontFamily fam = Windows.UI.Xaml.Media.FontFamily.XamlAutoFontFamily;
            double fz = 12;
            Grid g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            TextBlock tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = doc.Fornitore.Citta + " lì " + doc.Data.ToShortDateString() + "\r" + "\r",
                HorizontalTextAlignment = TextAlignment.Left
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 0);
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = "Per accettazione",
                HorizontalTextAlignment = TextAlignment.Center
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 1);
            Grid.SetRow(tbt, 1);
            fz = 16;
            // A fixed 30-pixel gap between the caption in row 1 and the signature line in row 3.
            // It leaves the client room to sign and gives the stamp image some height to span.
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(30, Windows.UI.Xaml.GridUnitType.Pixel) });
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            // A PageToPrint instance is created only to borrow its BaseUri, so the image file name
            // is resolved relative to the page's location inside the app package.
            var bmp = new Windows.UI.Xaml.Media.Imaging.BitmapImage(new Uri(new PageToPrint().BaseUri, "timbro.jpg"));
            Image imgt = new Image
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = bmp,
                Margin = new Thickness(0, 0, 0, 0),
                MaxHeight = 100
            };
            g.Children.Add(imgt);
            Grid.SetRow(imgt, 1);
            // Spanning rows 1 to 3 sets the stamp beside the caption, the spacer and the signature
            // line in the left column, level with the area where the client signs.
            Grid.SetRowSpan(imgt, 3);
            Grid.SetColumn(imgt, 0);
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = "________________________________________________",
                HorizontalTextAlignment = TextAlignment.Center
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 1);
            Grid.SetRow(tbt, 3);
            // Drops back to 12 after the 16-point signature line, so the label under it matches
            // the other text.
            fz = 12;
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = fz,
                Text = "(firma del cliente)\r\n",
                HorizontalTextAlignment = TextAlignment.Center
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 1);
            Grid.SetRow(tbt, 4);
            // This and the following privacy rows are Auto, so each takes the height of its
            // wrapped 8-point text.
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(0, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = 8,
                FontWeight = Windows.UI.Text.FontWeights.Bold,
                Text = "Informativa sul Trattamento dei Dati Personali",
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 5);
            var txt = "Ai sensi dell'art.13 del Regolamento Europeo 679/2016 si informa che i dati saranno trattati per eseguire gli obblighi derivati dal contratto stipulato, per l'adempimento di obblighi di legge, nonché per le attività connesse e strumentali alla gestione del rapporto contrattuale. I dati potranno essere trattati con strumenti elettronici e cartacei nel rispetto delle misure di sicurezza imposte dal nuovo GDPR 679/2016. Il trattamento sarà svolto direttamente, tramite soggetti appartenenti alla propria organizzazione, o avvalendosi di soggetti esterni alla società stessa per la realizzazione delle finalità precedentemente indicate. Tali soggetti tratteranno i suoi dati conformemente alle istruzioni ricevute dalla Società Garante in qualità di responsabili o incaricati. I dati non saranno oggetto di diffusione, non saranno trasferiti a paesi terzi e saranno conservati per un periodo di 10 anni per poter ottemperare ad obblighi fiscali e contabili. Gli interessati hanno diritto in qualsiasi momento di accedere, rettificare, cancellare, limitare, opporsi al trattamento oltre alla possibilità di revocare il consenso in qualsiasi momento senza pregiudicare la liceità dello stesso e di proporre reclamo all'Autorità secondo quanto previsto dagli articoli dal 15 al 22 del GDPR 679/2016, o indirizzando la relativa richiesta Titolare del Trattamento STUDIO ESEMPIO SRL, che può contattare tramite la mail info@studio-esempio.example. L'informativa estesa è consultabile all'indirizzo https://www.studio-esempio.example/privacy-policy/.\r\n";
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(0, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = 8,
                Text = txt,
                TextWrapping = TextWrapping.Wrap
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 6);
            // Spanning both columns gives the long notice the full page width to wrap in; within
            // column 0 alone it would wrap at half width.
            Grid.SetColumnSpan(tbt, 2);
            var txt2 = "☒ Il/La sottoscritto/a dichiara di aver acquisito le informazioni fornite dal Titolare del Trattamento ai sensi dell'articolo 13 del  GDPR 679/2016 per il  trattamento dei propri dati personali per le finalità riportate nell’informativa\r\n";
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(0, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = 8,
                Text = txt2,
                TextWrapping = TextWrapping.Wrap
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            Grid.SetRow(tbt, 7);
            // Spans both columns like the notice above, so the declaration wraps across the full
            // width.
            Grid.SetColumnSpan(tbt, 2);
            g.RowDefinitions.Add(new RowDefinition { Height = new Windows.UI.Xaml.GridLength(0, Windows.UI.Xaml.GridUnitType.Auto) });
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = 10,
                Text = $"{doc.Cliente.Citta} {doc.Data.ToShortDateString()}",
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 0);
            // Row 8 has one RowDefinition shared by the client's city and date in column 0 and the
            // signature line in column 1, so the two sit side by side on the same line.
            Grid.SetRow(tbt, 8);
            tbt = new TextBlock
            {
                FontFamily = fam,
                FontSize = 10,
                Text = "Firma:_____________________________________________________________",
                HorizontalTextAlignment = TextAlignment.Center
            };
            g.Children.Add(tbt);
            Grid.SetColumn(tbt, 1);
            Grid.SetRow(tbt, 8);
            return g;


        }
    }
}
