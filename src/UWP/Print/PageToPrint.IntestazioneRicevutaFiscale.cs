/*
 * Builds the heading block of a fiscal receipt as a three-row, four-column XAML Grid for a printed
 * page. The first row holds small captions for document type, number and date. The second holds a
 * thin coloured rule, and the third holds the bold values under each caption. Only the number and
 * date come from the passed DocumentoUscita; the document type is fixed text.
 */
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using MelleZo.Models;
using MelleZo.Services;
using System.Net.Mail;
using MelleZo.Models.Documenti;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        #region Intestazione Ricevuta Fiscale
        /// <summary>
        /// The brush passed as colorebold paints only the separator rule. The grid is returned
        /// detached, so the caller must add it to a visual tree for it to show.
        /// </summary>
        internal static Grid GetIntestazioneRicevutaFiscale(DocumentoUscita doc, SolidColorBrush colorebold)
        {
            Grid grid1 = new Grid();

            //Imposto numero di colonne della griglia per la tabella iniziale
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            // Star widths split the available width 2:1:1:1, so at 500 px the columns get 200,
            // 100, 100 and 100 px.
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            //Imposto numero di righe della griglia per la tabella iniziale
            grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Auto rows size to their tallest child, so the middle row is as tall as the 2 px
            // border.
            grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


            TextBlock tipoDocumento = new TextBlock()
            {
                Text = "tipo di documento",
                FontSize = 9
            };

            grid1.Children.Add(tipoDocumento);
            // Row 0 holds the captions, and each caption's column matches the value placed under
            // it in row 2.
            Grid.SetRow(tipoDocumento, 0);
            Grid.SetColumn(tipoDocumento, 0);

            TextBlock numero = new TextBlock()
            {
                Text = "numero",
                FontSize = 9,
                TextAlignment = TextAlignment.Center
            };

            grid1.Children.Add(numero);
            Grid.SetRow(numero, 0);
            Grid.SetColumn(numero, 1);

            TextBlock data = new TextBlock()
            {
                Text = "data",
                FontSize = 9,
                TextAlignment = TextAlignment.Center
            };

            grid1.Children.Add(data);
            Grid.SetRow(data, 0);
            Grid.SetColumn(data, 2);

            Border border = new Border()
            {
                Background = colorebold,
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            grid1.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 1);
            // Spanning all four columns draws the rule across the full width, including the fourth
            // column, which holds nothing else.
            Grid.SetColumnSpan(border, 4);

            Paragraph par1 = new Paragraph();
            Run run1 = new Run()
            {
                FontSize = 12,
                Text = "Ricevuta Fiscale",
                FontWeight = FontWeights.Bold
            };

            par1.Inlines.Add(run1);

            RichTextBlock rich1 = new RichTextBlock()
            {
                HorizontalTextAlignment = TextAlignment.Left
            };

            rich1.Blocks.Add(par1);
            grid1.Children.Add(rich1);
            Grid.SetColumn(rich1, 0);
            Grid.SetRow(rich1, 2);

            TextBlock numerodoc = new TextBlock()
            {
                Text = doc.NumeroDocumento,
                TextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontWeight = FontWeights.Bold
            };

            grid1.Children.Add(numerodoc);
            Grid.SetColumn(numerodoc, 1);
            Grid.SetRow(numerodoc, 2);

            // With a date value, the d format gives the current culture's short date pattern.
            TextBlock datafattura = new TextBlock()
            {
                Text = string.Format("{0:d}", doc.Data),
                TextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontWeight = FontWeights.Bold
            };

            grid1.Children.Add(datafattura);
            Grid.SetColumn(datafattura, 2);
            Grid.SetRow(datafattura, 2);

            return grid1;
        }
        #endregion
    }
}
