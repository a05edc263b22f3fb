/*
 * Builds printable XAML grids for two documents: a contract preamble from a Contratto and a course
 * programme from an Aula. Each method makes a grid with a single star-width column. For each block
 * it appends an Auto-height row, fills a new RichTextBlock with one Paragraph of styled Runs, and
 * pins that block to the new row's index. Every row definition is added before the child that uses
 * it, so the index passed to Grid.SetRow always equals the number of rows added so far minus one.
 * GetPreContratto reads marginicontratto for its horizontal padding; neither method keeps any
 * other state.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Lays out four Auto rows in a fixed order: the supplier paragraph, a centred "ACCORDA"
        /// heading, the client paragraph with the service list, and the duration paragraph with
        /// activities. Activity text is gathered in sb while row 2 is built but emitted only in row
        /// 3, so the loop over Servizi must run before the last paragraph is created. Fornitore,
        /// Cliente and Servizi are dereferenced without checks; only Sede is tested for null.
        /// </summary>
        internal static Grid GetPreContratto(Contratto doc)
        {
            RichTextBlock docieleRichTextBlock;
            StringBuilder sb;
            var grid = new Grid();
            // Horizontal padding comes from the shared marginicontratto; top and bottom are zero
            // so the rows stack without extra gaps.
            grid.Padding = new Thickness(marginicontratto, 0, marginicontratto, 0);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var p = new Paragraph();
            p.Margin = new Thickness(0, 20, 0, 20);
            p.Inlines.Add(new Run { Text = "\rLa ", FontSize = 12 });
            p.Inlines.Add(new Run { Text = doc.Fornitore.Nome, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold });
            p.Inlines.Add(new Run { Text = " sede legale ed amministrativa in ", FontSize = 14 });
            p.Inlines.Add(new Run { Text = doc.Fornitore.Indirizzo, FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format(", {0} {1} ({2}) - {3}, ", doc.Fornitore.CAP, doc.Fornitore.Citta, doc.Fornitore.Provincia, doc.Fornitore.Paese), FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format("Tel. {0} e Fax {1}, ", doc.Fornitore.Telefono, doc.Fornitore.Fax), FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format("e-mail {0} - ", doc.Fornitore.Email), FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format("{0}, ", doc.Fornitore.Web), FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format("Codice Fiscale e Partita IVA {0}", doc.Fornitore.PartitaIVA), FontSize = 14 });
            // The site clause is added only when the contract is tied to a specific Sede;
            // otherwise the paragraph ends after the VAT number.
            if (doc.Sede != null)
            {
                p.Inlines.Add(new Run { Text = "Contratto applicabile alla sepcifca sede denominata '" + doc.Sede.Nome + "' sita in", FontSize = 12 });
                p.Inlines.Add(new Run { Text = doc.Sede.Indirizzo, FontSize = 12 });
                p.Inlines.Add(new Run { Text = string.Format(", {0} {1} ({2}) - {3}, ", doc.Sede.CAP, doc.Sede.Citta, doc.Sede.Provincia, doc.Sede.Paese), FontSize = 12 });
            }
            // The docieleRichTextBlock variable is reused, but each row gets a fresh instance,
            // since a XAML element can have only one parent.
            docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Justify, LineHeight = 24 };
            docieleRichTextBlock.Blocks.Add(p);
            grid.Children.Add(docieleRichTextBlock);
            Grid.SetColumn(docieleRichTextBlock, 0);
            Grid.SetRow(docieleRichTextBlock, 0);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            p = new Paragraph { Margin = new Thickness(0, 10, 0, 10), TextAlignment = TextAlignment.Center };

            p.Inlines.Add(new Run { Text = "ACCORDA", FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold });
            docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Justify, LineHeight = 24 };
            docieleRichTextBlock.Blocks.Add(p);
            grid.Children.Add(docieleRichTextBlock);
            Grid.SetColumn(docieleRichTextBlock, 0);
            Grid.SetRow(docieleRichTextBlock, 1);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            p = new Paragraph();
            p.Margin = new Thickness(0, 20, 0, 20);
            p.Inlines.Add(new Run { Text = "\rLa ditta ", FontSize = 14 });
            p.Inlines.Add(new Run { Text = doc.Cliente.Nome, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold });
            p.Inlines.Add(new Run { Text = " sede legale ed amministrativa in ", FontSize = 14 });
            p.Inlines.Add(new Run { Text = doc.Cliente.Indirizzo, FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format(", {0} {1} ({2}) - {3}, ", doc.Cliente.CAP, doc.Cliente.Citta, doc.Cliente.Provincia, doc.Cliente.Paese), FontSize = 14 });
            p.Inlines.Add(new Run { Text = string.Format("Partita IVA {0}", doc.Cliente.PartitaIVA), FontSize = 14 });
            // The tax code is printed only when it is present and differs from the VAT number, so
            // the same identifier never appears twice; when both hold the same value, only the
            // Partita IVA line is shown.
            if (!string.IsNullOrEmpty(doc.Cliente.CodiceFiscale) && doc.Cliente.CodiceFiscale != doc.Cliente.PartitaIVA)
                p.Inlines.Add(new Run { Text = string.Format(" Codice Fiscale {0}", doc.Cliente.CodiceFiscale), FontSize = 14 });
            p.Inlines.Add(new Run { Text = ", un rapporto di:\r\n", FontSize = 14 });
            sb = new StringBuilder();
            // Service descriptions are joined with ", " and the last one is followed by "."; for
            // example, services A and B give "A, B.". With zero services nothing follows "un
            // rapporto di:" and sb stays empty, so the requisites paragraph ends at its colon.
            for (int i = 0; i < doc.Servizi.Count; i++)
            {
                p.Inlines.Add(new Run { Text = doc.Servizi[i].Descrizione, FontSize = 14 });
                if (i < doc.Servizi.Count - 1)
                    p.Inlines.Add(new Run { Text = ", ", FontSize = 14 });
                else
                    p.Inlines.Add(new Run { Text = ".", FontSize = 14 });
                // Each activity of every service becomes its own indented dash line in service
                // order, collected for the requisites paragraph below rather than this one.
                foreach (var item in doc.Servizi[i].Attivita)
                    sb.Append("\r\n    - " + item);
            }

            docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Justify, LineHeight = 24 };
            docieleRichTextBlock.Blocks.Add(p);
            grid.Children.Add(docieleRichTextBlock);
            Grid.SetColumn(docieleRichTextBlock, 0);
            Grid.SetRow(docieleRichTextBlock, 2);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            p = new Paragraph();
            // The {0:d} specifier formats DataScadenza as a short date using the current culture.
            p.Inlines.Add(new Run { Text = string.Format("Il presente contratto ha durata fino al {0:d} e si svolge nell’osservanza dei seguenti requisiti:", doc.DataScadenza), FontSize = 14 });
            p.Inlines.Add(new Run { Text = sb.ToString(), FontSize = 14 });

            docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Justify, LineHeight = 24 };
            docieleRichTextBlock.Blocks.Add(p);
            grid.Children.Add(docieleRichTextBlock);
            Grid.SetColumn(docieleRichTextBlock, 0);
            Grid.SetRow(docieleRichTextBlock, 3);

            return grid;
        }

        /// <summary>
        /// Builds a title row, then two rows per module: a bold header and a body listing its
        /// topics. Modules come from GroupBy on Modulo, which keeps the order in which each module
        /// key first appears in Argomenti, so topics of one module that are scattered in the list
        /// are still printed together.
        /// </summary>
        internal static Grid GetProgramma(Aula doc, SolidColorBrush colorbold1)
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            var p = new Paragraph();
            p.Inlines.Add(new Run { Text = "Programma del Corso", FontSize = 20, FontWeight = Windows.UI.Text.FontWeights.Bold });
            RichTextBlock docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(60, 60, 60, 10) };
            docieleRichTextBlock.Blocks.Add(p);
            grid.Children.Add(docieleRichTextBlock);
            Grid.SetColumn(docieleRichTextBlock, 0);
            Grid.SetRow(docieleRichTextBlock, 0);
            // i is the next free row index. Row 0 holds the title, so module rows start at 1 and
            // each group uses two rows; for example, the second module occupies rows 3 and 4.
            int i = 1;
            foreach (var g in doc.Corso.Argomenti.GroupBy(o => o.Modulo))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                p = new Paragraph();
                // The header shows the module key and the sum of NumeroOre across its topics; for
                // example, topics of 2 and 3 hours yield "(5 ore)".
                p.Inlines.Add(new Run { Text = $"MODULO {g.Key} ({g.Sum(o => o.NumeroOre)} ore)", FontSize = 14, FontWeight = Windows.UI.Text.FontWeights.Bold });
                docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(60, 20, 60, 10) };
                docieleRichTextBlock.Blocks.Add(p);
                grid.Children.Add(docieleRichTextBlock);
                Grid.SetColumn(docieleRichTextBlock, 0);
                Grid.SetRow(docieleRichTextBlock, i++);
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                p = new Paragraph();
                StringBuilder sb = new StringBuilder();
                // Each topic's Argomenti text is followed by a carriage return, so all topics of a
                // module render on separate lines inside a single Run.
                foreach (var r in g)
                    sb.Append(r.Argomenti + "\r");
                p.Inlines.Add(new Run { Text = sb.ToString(), FontSize = 12 });
                docieleRichTextBlock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Justify, Margin = new Thickness(60, 0, 60, 0) };
                docieleRichTextBlock.Blocks.Add(p);
                grid.Children.Add(docieleRichTextBlock);
                Grid.SetColumn(docieleRichTextBlock, 0);
                // The post-increment leaves i pointing at the next unused row, matching the row
                // definition added at the start of the next iteration.
                Grid.SetRow(docieleRichTextBlock, i++);
            }
            return grid;
        }
    }
}
