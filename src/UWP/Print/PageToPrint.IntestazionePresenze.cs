/*
 * Builds the cover header of an attendance register printout as a three-column Grid. The top row
 * holds two logos in the outer columns. Below them a centred RichTextBlock shows the course title,
 * an optional normative reference, the code, the location, a heading and the total hours. A
 * star-height filler row follows, then a bottom row with the venue. All text comes from the given
 * Aula and its Corso, and colorbold1 colours only the venue text. The returned Grid has no parent,
 * so the caller must place it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using MelleZo.Models;
using Windows.UI.Xaml.Documents;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// doc.Corso, its Descrizione and its Argomenti must be non-null, because ToUpper and Sum
        /// are called on them directly.
        /// </summary>
        internal static Grid GetIntestazionePresenze(Aula doc, SolidColorBrush colorbold1)
        {
            // Creazione della griglia esterna
            Grid gridOut = new Grid();
            // Three equal star columns each take a third of the width. In the logo row the middle
            // column stays empty, so the two logos sit at the edges.
            gridOut.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOut.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOut.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOut.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            #region Immagini logo
            // A new PageToPrint instance is created only to read its BaseUri, so the relative
            // image name resolves against the page's location.
            var foto = new BitmapImage(new Uri((new PageToPrint()).BaseUri, "gruppo_norroria.jpg"));

            var iconImage = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = foto,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Row 0 is Auto-sized, so this cap also limits that row to about 80 pixels of image
            // height.
            iconImage.MaxHeight = 80;
            gridOut.Children.Add(iconImage);
            Grid.SetRow(iconImage, 0);
            Grid.SetColumn(iconImage, 0);

            // Reusing foto and iconImage does not remove the first logo, which is already in
            // Children at column 0.
            foto = new BitmapImage(new Uri((new PageToPrint()).BaseUri, "logo_telbedex.jpg"));

            iconImage = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = foto,
                Margin = new Thickness(0, 0, 0, 0)
            };
            iconImage.MaxHeight = 80;

            gridOut.Children.Add(iconImage);
            Grid.SetRow(iconImage, 0);
            Grid.SetColumn(iconImage, 2);
            #endregion

            gridOut.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            RichTextBlock tb = new RichTextBlock();
            // The 200 top margin pushes the title block well below the logo row.
            tb.Margin = new Thickness() { Top = 200 };
            Paragraph p = new Paragraph();
            p.TextAlignment = TextAlignment.Center;
            Run r = new Run();
            r.FontSize = 24;
            r.FontWeight = Windows.UI.Text.FontWeights.Bold;
            r.Text = doc.Corso.Descrizione.ToUpper();
            p.Inlines.Add(r);
            tb.Blocks.Add(p);

            // The reference line is added only when it is non-empty, so a null or "" value never
            // prints an empty "()" line.
            if (!string.IsNullOrEmpty(doc.Corso.RiferimentoNormativo))
            {
                p = new Paragraph();
                p.TextAlignment = TextAlignment.Center;
                r = new Run();
                r.FontSize = 12;
                r.FontWeight = Windows.UI.Text.FontWeights.Bold;
                r.Text = "(" + doc.Corso.RiferimentoNormativo + ")";
                p.Inlines.Add(r);
                tb.Blocks.Add(p);
            }

            p = new Paragraph();
            p.Margin = new Thickness(0, 80, 0, 0);
            p.TextAlignment = TextAlignment.Center;
            r = new Run();
            r.FontSize = 16;
            r.FontWeight = Windows.UI.Text.FontWeights.Bold;
            r.Text = doc.CodiceUnivoco;
            p.Inlines.Add(r);
            tb.Blocks.Add(p);

            p = new Paragraph();
            p.Margin = new Thickness(0, 20, 0, 0);
            p.TextAlignment = TextAlignment.Center;
            r = new Run();
            r.FontSize = 14;
            r.FontWeight = Windows.UI.Text.FontWeights.Bold;
            // Only null gets the placeholder text, because ?? does not check for an empty string.
            r.Text = doc.Localita ?? "[indicare la località]";
            p.Inlines.Add(r);
            tb.Blocks.Add(p);

            p = new Paragraph();
            p.Margin = new Thickness(0, 150, 0, 150);
            p.TextAlignment = TextAlignment.Center;
            r = new Run();
            r.FontSize = 24;
            r.FontWeight = Windows.UI.Text.FontWeights.Bold;
            r.Text = "REGISTRO DELLE PRESENZE";
            p.Inlines.Add(r);
            tb.Blocks.Add(p);

            p = new Paragraph();
            p.TextAlignment = TextAlignment.Center;
            r = new Run();
            r.FontSize = 16;
            r.FontWeight = Windows.UI.Text.FontWeights.Bold;
            // The hours of all topics are summed. For example, topics of 4, 8 and 4 hours give
            // "Durata: 16 ore.", and an empty list gives 0.
            r.Text = "Durata: " + doc.Corso.Argomenti.Sum(o => o.NumeroOre).ToString() + " ore.";
            p.Inlines.Add(r);
            tb.Blocks.Add(p);

            gridOut.Children.Add(tb);
            Grid.SetRow(tb, 1);
            Grid.SetColumn(tb, 0);
            Grid.SetColumnSpan(tb, 3);

            // This star row takes whatever vertical space is left when the grid has a fixed
            // height. That pushes the venue row to the bottom, and the single-space TextBlock
            // occupies it.
            gridOut.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            TextBlock tbtmp = new TextBlock();
            tbtmp.Text = " ";

            gridOut.Children.Add(tbtmp);
            Grid.SetRow(tbtmp, 2);
            Grid.SetColumn(tbtmp, 0);
            Grid.SetColumnSpan(tbtmp, 3);

            gridOut.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            p = new Paragraph();
            // The 20 left margin shifts the centred venue text slightly to the right.
            p.Margin = new Thickness(20, 0, 0, 0);
            p.TextAlignment = TextAlignment.Center;
            p.Foreground = colorbold1;
            r = new Run();
            r.FontSize = 10;
            r.FontWeight = Windows.UI.Text.FontWeights.Bold;
            // "\r\n" puts the venue value on its own line under the label.
            r.Text = "Sede di svolgimento\r\n" + doc.Sede;
            p.Inlines.Add(r);

            // tb now points to a new RichTextBlock. The first one stays in row 1.
            tb = new RichTextBlock();
            tb.Blocks.Add(p);
            gridOut.Children.Add(tb);

            Grid.SetRow(tb, 3);
            Grid.SetColumn(tb, 0);
            Grid.SetColumnSpan(tb, 3);
            return gridOut;
        }
    }
}
