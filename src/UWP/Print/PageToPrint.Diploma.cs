/*
 * Builds one participant's printable course certificate as a single XAML Grid drawn over a
 * stretched background image. The grid has three star columns in a 2:1:1 ratio, and rows are
 * appended top to bottom: the logos, the participant sentence, the course title, total hours, a
 * fixed legal paragraph, one row per module, a closing clause and the place-and-date line. A final
 * star-height row takes the remaining height and holds a bottom-aligned horizontal panel of
 * signature blocks. Each child's row index must match the RowDefinition added just before it, so
 * rows and children have to stay in the same order.
 */
using MelleZo.Models;
using System;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {

        /// <summary>
        /// Returns a new Grid that is not attached to any visual tree. It reads the participant's
        /// name and birth data and the class dates, venue, course description and topics, and it
        /// looks up teachers through AppManager.Collaboratori; colorbold1 colors only the course
        /// title.
        /// </summary>
        internal static Grid GetDiploma(Corsista alunno, Aula doc, Windows.UI.Xaml.Media.SolidColorBrush colorbold1)
        {

            Run run;

            var gr = new Grid { Margin = new Thickness(0, 0, 0, 0) };

            // Image URIs are resolved against the BaseUri of a freshly built PageToPrint, because
            // this static method has no instance of its own.
            gr.Background = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri(new PageToPrint().BaseUri, "attestato.png")),
                Stretch = Stretch.Fill
            };


            // Column 0 gets half the width, and the two logos take columns 1 and 2, so row 0's
            // left half stays empty.
            gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Row 0 is Auto-sized, so its height follows the logos, each capped at 80 plus a 30
            // top margin.
            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var logo = new BitmapImage(new Uri(new PageToPrint().BaseUri, "gruppo_norroria.png"));
            var image = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = logo,
                Margin = new Thickness(0, 30, 0, 0),
                MaxHeight = 80,
            };
            gr.Children.Add(image);
            Grid.SetRow(image, 0);
            Grid.SetColumn(image, 1);

            var logoca = new BitmapImage(new Uri(new PageToPrint().BaseUri, "logo_telbedex.png"));
            var imageca = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = logoca,
                Margin = new Thickness(0, 30, 0, 0),
                MaxHeight = 80,
            };
            gr.Children.Add(imageca);

            Grid.SetRow(imageca, 0);
            Grid.SetColumn(imageca, 2);


            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            var par = new Paragraph { Margin = new Thickness(40, 20, 40, 20) };
            run = new Run() { FontSize = 20, Text = alunno.Nome, FontWeight = FontWeights.Bold };
            par.Inlines.Add(run);
            // Dates use ToShortDateString, so their format follows the current culture.
            run = new Run() { FontSize = 20, Text = $" nato a {alunno.LuogoDiNascita} il {alunno.DataNascita.ToShortDateString()} ha frequentato dal {doc.DataInizioCorso.ToShortDateString()} al {doc.DataFine.ToShortDateString()} presso la {doc.Sede} a {doc.Localita}, il corso per:" };
            par.Inlines.Add(run);
            // The 140 top margin adds space above the participant sentence inside row 1.
            var rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(0, 140, 0, 20) };
            rtb.Blocks.Add(par);
            gr.Children.Add(rtb);
            Grid.SetRow(rtb, 1);
            Grid.SetColumn(rtb, 0);
            Grid.SetColumnSpan(rtb, 3);




            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            par = new Paragraph { Margin = new Thickness(40, 0, 40, 10) };
            int font = 42;
            // The title shrinks only when the description is longer than 140 characters: 150
            // characters prints at 36, while exactly 140 stays at 42.
            if (doc.Corso.Descrizione.Length > 140) font = 36;
            run = new Run() { Text = doc.Corso.Descrizione, FontSize = font, FontWeight = FontWeights.Bold, Foreground = colorbold1 };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Center };
            rtb.Blocks.Add(par);
            gr.Children.Add(rtb);
            Grid.SetRow(rtb, 2);
            Grid.SetColumn(rtb, 0);
            Grid.SetColumnSpan(rtb, 3);

            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            par = new Paragraph();
            // Total hours sums NumeroOre over every topic, and the int cast drops any fractional
            // part, so a sum of 15.5 prints as 15.
            run = new Run() { FontSize = 16, Text = $"DURATA {(int)doc.Corso.Argomenti.Sum(o => o.NumeroOre)} ORE", FontWeight = FontWeights.Bold };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(40, 30, 40, 10) };
            rtb.Blocks.Add(par);
            gr.Children.Add(rtb);
            Grid.SetRow(rtb, 3);
            Grid.SetColumn(rtb, 0);
            Grid.SetColumnSpan(rtb, 3);

            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // The double "\r" leaves a blank line before the sentence that introduces the module
            // list.
            string text = "organizzato ai sensi del Decreto Legislativo n. 81/2008 art.73, comma 5-Accordo Stato Regioni n. 53 / CSR del 22 / 02 / 2012 dall’Associazione Provinciale Telbedex di Teramo in collaborazione con la propria Agenzia Formativa accreditata Norroria Soc.Cons.a r. l.\r\rIl corso ha previsto lo sviluppo del seguente programma didattico:";
            par = new Paragraph();
            run = new Run() { FontSize = 16, Text = text };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(40, 30, 40, 10) };
            rtb.Blocks.Add(par);
            gr.Children.Add(rtb);
            Grid.SetRow(rtb, 4);
            Grid.SetColumn(rtb, 0);
            Grid.SetColumnSpan(rtb, 3);

            // NRow starts at 5 because rows 0 to 4 were assigned explicitly above, and each later
            // child takes NRow++ so it lands on the row just added.
            int NRow = 5;
            // GroupBy keeps modules in the order their first topic appears. A module with topics
            // of 4 and 4 hours prints "MODULO <key> (8 ore)", with the sum shown uncast.
            foreach (var moduli in doc.Corso.Argomenti.GroupBy(o => o.Modulo))
            {
                gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                par = new Paragraph { Margin = new Thickness(40, 0, 40, 10) };
                run = new Run() { FontSize = 20, Text = $"MODULO {moduli.Key} ({moduli.Sum(o => o.NumeroOre)} ore)", FontWeight = FontWeights.Bold };
                par.Inlines.Add(run);
                rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
                rtb.Blocks.Add(par);
                gr.Children.Add(rtb);
                Grid.SetRow(rtb, NRow++);
                Grid.SetColumn(rtb, 0);
                Grid.SetColumnSpan(rtb, 3);
            }

            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            text = @"Il presente certificato si rilascia ai sensi dell’art. 73 del Decreto Legislativo n. 81 / 2008, per le finalità previste dal decreto stesso e per gli usi consentiti dalla legge.";
            par = new Paragraph { Margin = new Thickness(40, 0, 40, 10) };
            run = new Run() { FontSize = 16, Text = text };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
            rtb.Blocks.Add(par);
            gr.Children.Add(rtb);
            Grid.SetRow(rtb, NRow++);
            Grid.SetColumn(rtb, 0);
            Grid.SetColumnSpan(rtb, 3);


            // The place-and-date line has no column span, so it stays inside the wider column 0.
            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            par = new Paragraph { Margin = new Thickness(40, 0, 40, 10) };
            run = new Run() { FontSize = 16, Text = "Teramo, " + doc.DataFine.ToShortDateString(), FontWeight = FontWeights.Bold };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
            rtb.Blocks.Add(par);
            gr.Children.Add(rtb);
            Grid.SetRow(rtb, NRow++);
            Grid.SetColumn(rtb, 0);




            

            // After the last NRow++, NRow already equals the index of this star row, which later
            // receives the signature panel.
            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var sp = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom };
            double Promo = 14;
            Thickness promoBoder = new Thickness(10, 0, 10, 20);

            // Topics are grouped by teacher name, so all topics with no teacher fall into a single
            // null-keyed group. With more than one group, the font drops to 12 and the side
            // margins to 4, so the extra blocks fit side by side.
            var docenti = doc.Corso.Argomenti.GroupBy(o => o.Docente?.Nome);
            if (docenti.Count() > 1)
            {
                Promo = 12;
                promoBoder = new Thickness(4, 0, 4, 20);
            }

            foreach (var moduli in docenti)
            {
                par = new Paragraph { Margin = new Thickness(10, 0, 10, 10) };
                // Only the first topic of each group supplies the Tipo suffix and the teacher; the
                // group's other topics do not affect the block.
                if (string.IsNullOrEmpty(moduli.ToList()[0].Tipo))
                {
                    run = new Run() { FontSize = Promo, Text = "_______________________________\r\nIl Docente\r\n" };
                    par.Inlines.Add(run);
                }
                else
                {
                    run = new Run() { FontSize = Promo, Text = "_______________________________\r\nIl Docente " + moduli.ToList()[0].Tipo + "\r\n" };
                    par.Inlines.Add(run);
                }

                var argo = moduli.ToList()[0];
                if (argo.Docente != null)
                {
                    // The displayed name comes from looking up the first topic's teacher Id in the
                    // collaborator collection, and a null Text prints as an empty string.
                    var doce = AppManager.Collaboratori.GetItem(argo.Docente.Id);
                    run = new Run() { FontSize = Promo, Text = doce.Text ?? "", FontWeight = FontWeights.Bold };
                    par.Inlines.Add(run);
                }
                else
                {
                    // With no teacher, the block still shows the signature line and title but no
                    // name.
                    run = new Run() { FontSize = Promo, Text = "", FontWeight = FontWeights.Bold };
                    par.Inlines.Add(run);
                }


                rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Center, Margin = promoBoder };
                rtb.Blocks.Add(par);
                sp.Children.Add(rtb);
            }


            // The two fixed signature blocks always follow the teacher blocks and use the same
            // font size and margins, so they shrink with them.
            par = new Paragraph { Margin = new Thickness(10, 0, 10, 10) };
            run = new Run() { FontSize = Promo, Text = "_______________________________\r\nTelribex Soc. Cons. a.r.l.\r\nIl Presidente\r\n" };
            par.Inlines.Add(run);
            run = new Run() { FontSize = Promo, Text = "Dott. Mario Rossi", FontWeight = FontWeights.Bold };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Center, Margin = promoBoder };
            rtb.Blocks.Add(par);
            sp.Children.Add(rtb);

            // Unlike the other signature paragraphs, this one has no paragraph margin.
            par = new Paragraph();
            run = new Run() { FontSize = Promo, Text = "_______________________________\r\nAssociazione Provinciale\r\nTelbedex di Teramo\r\nIl Presidente\r\n" };
            par.Inlines.Add(run);
            run = new Run() { FontSize = Promo, Text = "Paolo Bianchi", FontWeight = FontWeights.Bold };
            par.Inlines.Add(run);
            rtb = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Center, Margin = promoBoder };
            rtb.Blocks.Add(par);
            sp.Children.Add(rtb);

            gr.Children.Add(sp);
            // The panel sits in the final star row, and its Bottom alignment pushes the signatures
            // to the lower edge of that row.
            Grid.SetRow(sp, NRow);
            Grid.SetColumn(sp, 0);
            Grid.SetColumnSpan(sp, 3);



            return gr;
        }




    }


}
