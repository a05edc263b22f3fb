/*
 * Builds print-layout pieces for a page. One part is a small bordered grid with a bold heading
 * row, a one-pixel divider and a two-column text row. The other appends one summary row for a
 * document group into a grid the caller supplies. That row puts text cells in columns 0 to 3 and a
 * nested grid from GetDocIVA starting at column 4. The caller passes the row index, so it keeps
 * track of which rows are already in use.
 */
using MelleZo.Util;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Navigation;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {

        /// <summary>
        /// Returns a standalone grid with three auto-height rows: a heading across both columns, a
        /// divider line, and a row with two cells. Its text comes only from the local strings
        /// consegna, cliente and resa.
        /// </summary>
        internal static Grid GetDicitura(SolidColorBrush colorebold)
        {
            Grid gridpag = new Grid();
            // Star widths split the space left after the 1-pixel border, the 2-pixel padding and
            // the 5-pixel column spacing. For example, 300 pixels remaining gives column 0 100
            // pixels and column 1 200 pixels.
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            gridpag.BorderBrush = colorebold;
            gridpag.BorderThickness = new Thickness(1, 1, 1, 1);
            gridpag.Padding = new Thickness(2, 2, 2, 2);
            gridpag.ColumnSpacing = 5;
            string cliente = "", resa = "";

            string consegna = "";
            string str = consegna;
            // The heading is a bold 8-point run, centered and spanning both columns in row 0.
            Paragraph paragall0 = new Paragraph();
            Run runall = new Run();
            runall.FontSize = 8;
            runall.Text = str;
            runall.FontWeight = Windows.UI.Text.FontWeights.Bold;
            paragall0.Inlines.Add(runall);
            RichTextBlock rtbelem1 = new RichTextBlock();
            rtbelem1.HorizontalTextAlignment = TextAlignment.Center;
            rtbelem1.Blocks.Add(paragall0);
            gridpag.Children.Add(rtbelem1);
            Grid.SetColumn(rtbelem1, 0);
            Grid.SetRow(rtbelem1, 0);
            Grid.SetColumnSpan(rtbelem1, 2);
            // A 1-pixel-high Border filled with colorebold draws a horizontal rule across both
            // columns in row 1, in the same color as the outer border.
            Border border3 = new Border();
            border3.Background = colorebold;
            border3.Height = 1;
            gridpag.Children.Add(border3);
            Grid.SetColumn(border3, 0);
            Grid.SetRow(border3, 1);
            Grid.SetColumnSpan(border3, 2);
            Paragraph paragall = new Paragraph();
            Run runall1 = new Run();
            runall1.FontSize = 8;
            runall1.Text = cliente;
            runall1.FontWeight = Windows.UI.Text.FontWeights.Normal;
            runall = runall1;
            paragall.Inlines.Add(runall);
            RichTextBlock rtbelem = new RichTextBlock();
            rtbelem.HorizontalTextAlignment = TextAlignment.Center;
            // This only rebinds the variable. The first RichTextBlock stays in row 0 because it
            // was already added to gridpag before this line.
            rtbelem1 = rtbelem;
            rtbelem1.Blocks.Add(paragall);
            gridpag.Children.Add(rtbelem1);
            Grid.SetColumn(rtbelem1, 0);
            Grid.SetRow(rtbelem1, 2);
            paragall = new Paragraph();
            Run runall11 = new Run();
            runall11.FontSize = 8;
            runall11.Text = resa;
            runall11.FontWeight = Windows.UI.Text.FontWeights.Normal;
            runall1 = runall11;
            paragall.Inlines.Add(runall1);
            // The right-hand cell of row 2 is left-aligned, while the left-hand cell is centered.
            rtbelem = new RichTextBlock();
            rtbelem.HorizontalTextAlignment = TextAlignment.Left;
            rtbelem1 = rtbelem;
            rtbelem1.Blocks.Add(paragall);
            gridpag.Children.Add(rtbelem1);
            Grid.SetColumn(rtbelem1, 1);
            Grid.SetRow(rtbelem1, 2);
            return gridpag;
        }

        /// <summary>
        /// Fills row riga of gridpag with one group's data. Causale, Numero and Cliente show as
        /// empty text when null. Data is formatted with the current culture's short date pattern
        /// "d".
        /// </summary>
        internal static void AddRiepilogoIVA(GruppoIVA doc, Grid gridpag, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            double fontsize = 10;
            int margine = 3;
            var elem1 = new TextBlock() { FontSize = fontsize, Text = doc.Causale ?? "", HorizontalTextAlignment = TextAlignment.Left };
            // Each cell is wrapped in a Border drawing only its top edge. Stacked rows are
            // therefore separated by a single line. Every side gets margine (3) padding and the
            // sfondo background.
            var elem2 = new Border() { Child = elem1, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(margine, margine, margine, margine), Background = sfondo };
            gridpag.Children.Add(elem2);
            Grid.SetColumn(elem2, 0);
            Grid.SetRow(elem2, riga);

            elem1 = new TextBlock() { FontSize = fontsize, Text = doc.Numero ?? "", HorizontalTextAlignment = TextAlignment.Center };
            elem2 = new Border() { Child = elem1, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(margine, margine, margine, margine), Background = sfondo };
            gridpag.Children.Add(elem2);
            Grid.SetColumn(elem2, 1);
            Grid.SetRow(elem2, riga);

            elem1 = new TextBlock() { FontSize = fontsize, Text = doc.Data.ToString("d"), HorizontalTextAlignment = TextAlignment.Center };
            elem2 = new Border() { Child = elem1, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(margine, margine, margine, margine), Background = sfondo };
            gridpag.Children.Add(elem2);
            Grid.SetColumn(elem2, 2);
            Grid.SetRow(elem2, riga);

            elem1 = new TextBlock() { FontSize = fontsize, Text = doc.Cliente ?? "", HorizontalTextAlignment = TextAlignment.Left };
            elem2 = new Border() { Child = elem1, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(margine, margine, margine, margine), Background = sfondo };
            gridpag.Children.Add(elem2);
            Grid.SetColumn(elem2, 3);
            Grid.SetRow(elem2, riga);

            //Genera matrice IVA
            var gridIVA = GetDocIVA(doc, colorebold, sfondo);
            // The IVA grid gets the same top-edge border, padding and background as the text
            // cells, so it lines up with them.
            var elem3 = new Border() { Child = gridIVA, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(margine, margine, margine, margine), Background = sfondo };
            // This is the second auto-height row definition added in this call, although the cells
            // are placed only in row riga.
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            gridpag.Children.Add(elem3);
            Grid.SetColumn(elem3, 4);
            Grid.SetRow(elem3, riga);
            // Starting at column 4 with a span of 5, this cell covers columns 4 through 8.
            Grid.SetColumnSpan(elem3, 5);

        }
    }
}
