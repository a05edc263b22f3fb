/*
 * Builds a bordered four-column XAML Grid that summarises the VAT of a list of outgoing documents.
 * It has a shaded header row, one row per entry that GetDettaglioIVAContabile returns for the
 * list, a thin separator line, and a totals row. The single static method holds no shared state.
 * It only creates and returns the Grid, and the caller places it on the page.
 */
using MelleZo.Models.Documenti;
using MelleZo.Util;
using System.Collections.Generic;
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
using Windows.UI.Xaml.Navigation;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Both brushes are used in several places: colorebold for the outer border, the header
        /// underlines and the separator line, and sfondo only as the header background.
        /// </summary>
        public static Grid GetDocsIVA(List<DocumentoUscita> docs, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid grd = new Grid()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            // The four star columns share the available width equally, so each column gets a
            // quarter whatever its content.
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            double fontsize = 14;
            TextBlock riga = new TextBlock() { FontSize = fontsize, Text = "Cod. IVA", HorizontalTextAlignment = TextAlignment.Center };
            // Each header TextBlock is wrapped in a Border because a TextBlock has no background
            // or border of its own. The bottom-only thickness draws the underline beneath the
            // headings.
            Border br = new Border() { Child = riga, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grd.Children.Add(br);
            Grid.SetColumn(br, 0);
            Grid.SetRow(br, 0);

            riga = new TextBlock() { FontSize = fontsize, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
            br = new Border() { Child = riga, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grd.Children.Add(br);
            Grid.SetColumn(br, 1);
            Grid.SetRow(br, 0);

            riga = new TextBlock() { FontSize = fontsize, Text = "% IVA", HorizontalTextAlignment = TextAlignment.Center };
            br = new Border() { Child = riga, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grd.Children.Add(br);
            Grid.SetColumn(br, 2);
            Grid.SetRow(br, 0);

            riga = new TextBlock() { FontSize = fontsize, Text = "Imposta", HorizontalTextAlignment = TextAlignment.Center };
            br = new Border() { Child = riga, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grd.Children.Add(br);
            Grid.SetColumn(br, 3);
            Grid.SetRow(br, 0);

            // j is the next free row index. Row 0 is the header, so data starts at 1.
            int j = 1;
            // The breakdown is enumerated here and again by both Sum calls below. All three passes
            // work on the same result object.
            var res = docs.GetDettaglioIVAContabile();
            foreach (var doc in res)
            {
                grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                riga = new TextBlock() { FontSize = fontsize, Text = doc.Codice, HorizontalTextAlignment = TextAlignment.Center, Padding = new Thickness(5, 3, 5, 3) };
                grd.Children.Add(riga);
                Grid.SetColumn(riga, 0);
                Grid.SetRow(riga, j);

                // The "c" format renders amounts as currency using the current culture.
                riga = new TextBlock() { FontSize = fontsize, Text = $"{doc.Imponibile:c}", HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                grd.Children.Add(riga);
                Grid.SetColumn(riga, 1);
                Grid.SetRow(riga, j);

                // Percentuale is written with default formatting and no percent sign. The "% IVA"
                // header supplies the unit.
                riga = new TextBlock() { FontSize = fontsize, Text = $"{doc.Percentuale}", HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                grd.Children.Add(riga);
                Grid.SetColumn(riga, 2);
                Grid.SetRow(riga, j);

                riga = new TextBlock() { FontSize = fontsize, Text = $"{doc.IVA:c}", HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                grd.Children.Add(riga);
                Grid.SetColumn(riga, 3);
                // j advances only after the fourth cell, so all four cells of one entry share a
                // row. With two entries, data fills rows 1 and 2 and j ends at 3. With an empty
                // list the loop adds nothing and j stays 1.
                Grid.SetRow(riga, j++);
            }

            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // The separator is a Border with no child whose height is fixed at 1 so that it draws
            // as a line. Its column span of 4 and the horizontal margins make it run across the
            // table, inset from the edges.
            Border line = new Border() { Background = colorebold, MinHeight = 1, MaxHeight = 1, Margin = new Thickness(10,0,10,0) };
            grd.Children.Add(line);
            Grid.SetColumn(line, 0);
            // The separator takes row j and the post-increment moves the totals onto the next row.
            // In the two-entry example that puts the separator at row 3 and the totals at row 4.
            Grid.SetRow(line, j++);
            Grid.SetColumnSpan(line, 4);

            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            riga = new TextBlock() { FontSize = fontsize, Text = "Totale imposte", HorizontalTextAlignment = TextAlignment.Center };
            grd.Children.Add(riga);
            Grid.SetColumn(riga, 0);
            Grid.SetRow(riga, j);

            riga = new TextBlock() { FontSize = fontsize, Text = " ", HorizontalTextAlignment = TextAlignment.Center };
            grd.Children.Add(riga);
            Grid.SetColumn(riga, 0);
            Grid.SetRow(riga, j);

            // These sums repeat the per-row amounts over the whole breakdown. An empty breakdown
            // sums to zero, so the totals still print.
            riga = new TextBlock() { FontSize = fontsize, Text = $"{res.Sum(o => o.Imponibile):c}", HorizontalTextAlignment = TextAlignment.Right };
            grd.Children.Add(riga);
            Grid.SetColumn(riga, 1);
            Grid.SetRow(riga, j);

            riga = new TextBlock() { FontSize = fontsize, Text = " ", HorizontalTextAlignment = TextAlignment.Right };
            grd.Children.Add(riga);
            Grid.SetColumn(riga, 2);
            Grid.SetRow(riga, j);

            riga = new TextBlock() { FontSize = fontsize, Text = $"{res.Sum(o => o.IVA):c}", HorizontalTextAlignment = TextAlignment.Right };
            grd.Children.Add(riga);
            Grid.SetColumn(riga, 3);
            Grid.SetRow(riga, j);

            // This star-sized row gets whatever height is left after the auto rows, so the content
            // rows stay at their natural height.
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            riga = new TextBlock() { FontSize = fontsize, Text = " ", HorizontalTextAlignment = TextAlignment.Right };
            grd.Children.Add(riga);
            Grid.SetColumn(riga, 0);
            Grid.SetRow(riga, j);

            return grd;
        }
    }
}
