/*
 * Builds printable XAML layouts in code and returns each as a new Grid. GetElencoAlunni turns a
 * list of Corsista items into a bordered four-column table with a header and one numbered row per
 * item. GetPostContratto lays out the pricing section of a PreventivoServizi as stacked rows of
 * rich text. Each element is added as a child first and then placed with the Grid.SetRow and
 * Grid.SetColumn attached properties. A running row counter is advanced only once per logical row,
 * so every cell of that row lands in the same grid row.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.ViewModels;
using System;
using Windows.ApplicationModel.Core;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// The header is row 0 and each Corsista takes the next row, so three items give rows 0 to
        /// 3 numbered 1, 2 and 3, and an empty list gives a grid with only the header. The star
        /// widths 0.5:3:2:3 give the number column one seventeenth of the width.
        /// </summary>
        internal static Grid GetElencoAlunni(System.Collections.Generic.List<Corsista>corsisti, SolidColorBrush colorebold)
        {
            Grid ss;
            ss = new Grid
            {
                Padding = new Thickness(40, 40, 40, 10),
                Margin = new Thickness(0, 50, 0, 0)
            };
            ss.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
            ss.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            ss.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            ss.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            // DOC is both the grid row index and the number printed in column 0. It starts at 1
            // because row 0 holds the header.
            var DOC = 1;
            // Only the data rows set this font; the header TextBlocks keep their default family.
            var font = FontFamily.XamlAutoFontFamily;
            var size = 16;
            var margin = 5;
            ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            var t = new TextBlock()
            {
                FontSize = size,
                Text = "Nominativi degli allievi",
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Header cells after the first leave out the left border because the cell to their
            // left already draws that line. Only the cell in column 0 draws all four sides.
            var b = new Border()
            {
                Child = t,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(0, 1, 1, 1),
                Padding = new Thickness(margin),
            };
            ss.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, 0);
            t = new TextBlock()
            {
                FontSize = size,
                Text = "N°",
                HorizontalTextAlignment = TextAlignment.Center
            };
            b = new Border()
            {
                Child = t,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1),
                Padding = new Thickness(margin),
            };
            ss.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, 0);
            t = new TextBlock()
            {
                FontSize = size,
                Text = "Data di nascita",
                HorizontalTextAlignment = TextAlignment.Center
            };
            b = new Border()
            {
                Child = t,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(0, 1, 1, 1),
                Padding = new Thickness(margin),
            };
            ss.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, 0);
            t = new TextBlock()
            {
                FontSize = size,
                Text = "Luogo di Nascita",
                HorizontalTextAlignment = TextAlignment.Center
            };
            b = new Border()
            {
                Child = t,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(0, 1, 1, 1),
                Padding = new Thickness(margin),
            };
            ss.Children.Add(b);
            Grid.SetColumn(b, 3);
            Grid.SetRow(b, 0);
            // Data rows use 14, smaller than the 16 used by the header.
            size = 14;
            foreach (var dd in corsisti)
            {
                ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                t = new TextBlock()
                {
                    FontFamily = font,
                    FontSize = size,
                    Text = DOC.ToString(),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Data cells leave out the top border because the row above supplies that line.
                // The column 0 cell also keeps a left edge to close the outer side of the table.
                var doc = new Border()
                {
                    Child = t,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 1, 1),
                    Padding = new Thickness(margin),
                };
                ss.Children.Add(doc);
                Grid.SetColumn(doc, 0);
                Grid.SetRow(doc, DOC);
                t = new TextBlock()
                {
                    FontFamily = font,
                    FontSize = size,
                    Text = dd.Nome,
                    HorizontalTextAlignment = TextAlignment.Left,
                    TextWrapping = TextWrapping.WrapWholeWords
                };
                doc = new Border()
                {
                    Child = t,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Padding = new Thickness(margin),
                };
                ss.Children.Add(doc);
                Grid.SetColumn(doc, 1);
                Grid.SetRow(doc, DOC);
                // Any date in or before 1920 leaves the cell blank. Later dates print in the
                // current culture's short date format.
                if (dd.DataNascita.Year > 1920)
                {
                    t = new TextBlock()
                    {
                        FontFamily = font,
                        FontSize = size,
                        Text = dd.DataNascita.ToShortDateString(),
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.WrapWholeWords
                    };
                }
                else
                {
                    // The blank cell is still created so its border keeps the table grid unbroken.
                    t = new TextBlock()
                    {
                        FontFamily = font,
                        FontSize = size,
                        Text = "",
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.WrapWholeWords
                    };
                }
                doc = new Border()
                {
                    Child = t,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Padding = new Thickness(margin),
                };
                ss.Children.Add(doc);
                Grid.SetColumn(doc, 2);
                Grid.SetRow(doc, DOC);
                // A null LuogoDiNascita becomes an empty string, so the bordered cell still
                // renders.
                t = new TextBlock()
                {
                    FontFamily = font,
                    FontSize = size,
                    Text = dd.LuogoDiNascita ?? "",
                    HorizontalTextAlignment = TextAlignment.Left,
                    TextWrapping = TextWrapping.WrapWholeWords
                };
                doc = new Border()
                {
                    Child = t,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Padding = new Thickness(margin),
                };
                ss.Children.Add(doc);
                Grid.SetColumn(doc, 3);
                // The post-increment happens only on the fourth cell, so all four cells of this
                // Corsista share one row. The next Corsista then starts on the following row.
                Grid.SetRow(doc, DOC++);
            }

            return ss;
        }
        /// <summary>
        /// Lays out the total, an optional list of planned payments under a heading, and an
        /// optional note, each in its own auto-height row of a single star column. doc.Servizi must
        /// have at least one element because the VAT percentage is read only from the first
        /// service.
        /// </summary>
        internal static Grid GetPostContratto(PreventivoServizi doc, SolidColorBrush colorbold1,
            SolidColorBrush sfondo1)
        {
            // Only left and right padding are set, both from marginicontratto, so the rows stack
            // without extra vertical space.
            var ss = new Grid
            {
                Padding = new Thickness(marginicontratto, 0, marginicontratto, 0)
            };
            ss.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            var para1 = new Paragraph();
            var run1 = new Run() { FontSize = 14, Text = "Come compenso dei servizi suddetti ed a fronte del presente contratto, il cliente si impegna nella corresponsione della somma di " };
            para1.Inlines.Add(run1);
            // The amount is formatted as currency in the current culture and set larger and bold,
            // so it stands out inside the surrounding 14-point sentence.
            run1 = new Run() { FontSize = 16, Text = String.Format("{0:c} + IVA({1}%)", doc.Imponibile, doc.Servizi[0].CodiceIVA.PercentualeIVA), FontWeight = FontWeights.Bold };
            para1.Inlines.Add(run1);
            run1 = new Run() { FontSize = 14, Text = " corrispondenti all’intera durata del rapporto." };
            para1.Inlines.Add(run1);
            var r1 = new RichTextBlock()
            {
                HorizontalTextAlignment = TextAlignment.Justify,
                LineHeight = 24
            };
            r1.Blocks.Add(para1);
            ss.Children.Add(r1);
            Grid.SetRow(r1, 0);
            Grid.SetColumn(r1, 0);
            // Payment rows start at index 2 because row 0 holds the amount paragraph and row 1 the
            // heading. With two payments they fill rows 2 and 3, and DOC ends at 4 for the note.
            var DOC = 2;
            // With no planned payments, both the heading and its row are skipped entirely.
            if (doc.PagamentiPrevisti.Count > 0)
            {
                ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                // The leading carriage return puts a blank line above the heading.
                var t = new TextBlock()
                {
                    FontSize = 16,
                    Text = "\rModalità di pagamento",
                    FontWeight = FontWeights.Bold,
                    HorizontalTextAlignment = TextAlignment.Left
                };
                ss.Children.Add(t);
                Grid.SetColumn(t, 0);
                Grid.SetRow(t, 1);
                foreach (var i in doc.PagamentiPrevisti)
                {
                    ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    // Each payment paragraph gets 20 units of space above and below, which keeps
                    // the entries apart.
                    para1 = new Paragraph() { Margin = new Thickness(0, 20, 0, 20) };
                    run1 = new Run()
                    {
                        FontSize = 14,
                        Text = String.Format(" - {0}: {1:c} + IVA  {2:d}", i.Cosa, i.Importo, i.Scadenza)
                    };
                    para1.Inlines.Add(run1);
                    r1 = new RichTextBlock()
                    {
                        HorizontalTextAlignment = TextAlignment.Justify,
                        LineHeight = 24
                    };
                    r1.Blocks.Add(para1);
                    ss.Children.Add(r1);
                    // DOC++ places this payment and advances the counter for the next payment or
                    // the note.
                    Grid.SetRow(r1, DOC++);
                    Grid.SetColumn(r1, 0);
                }
            }
            // Null or empty notes are skipped, but a note made only of whitespace still prints.
            if (!String.IsNullOrEmpty(doc.Note))
            {
                ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                para1 = new Paragraph();
                // The bold label and the note text are separate runs in one paragraph, so they
                // share a line.
                run1 = new Run() { FontSize = 14, Text = "Note: ", FontWeight = FontWeights.Bold };
                para1.Inlines.Add(run1);
                run1 = new Run() { FontSize = 14, Text = doc.Note };
                para1.Inlines.Add(run1);
                r1 = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Justify,
                    LineHeight = 24
                };
                r1.Blocks.Add(para1);
                // This branch adds a second Auto row that receives no child, so it takes no
                // height. Without payments DOC is still 2, so the note goes to row 2 and the
                // unused row 1 also collapses to zero height.
                ss.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                ss.Children.Add(r1);
                Grid.SetRow(r1, DOC++);
                Grid.SetColumn(r1, 0);
            }
            return ss;
        }
    }
}
