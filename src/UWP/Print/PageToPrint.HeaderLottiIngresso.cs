/*
 * Builds the header row of the print grid that lists the lines of a DocumentoIngresso, plus an
 * optional note row beneath it. The passed Grid is changed in place: column definitions, an
 * Auto-height row and one bordered, centred TextBlock per column are added. Service documents get
 * a 7-column layout; all other documents get a 14-column layout, in which CLDAcquisto collapses
 * three columns to zero width. When the document has a note, a second row holding the note is
 * added and spans every column. The note's column span is read from the grid after the columns are
 * added, so the column setup must come first.
 */
using System;
using System.Linq;
using MelleZo.Models.Documenti;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Point = Windows.Foundation.Point;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Header cells are placed in row 0 and the note in row 1 whatever rows the grid already
        /// holds, so the method expects a grid without earlier rows or columns. colorebold is the
        /// border brush for every cell, sfondo is the header background, and piccolo lowers the
        /// font size from 10 to 8.
        /// </summary>
        internal static void AddHeaderLotti(DocumentoIngresso doc, Grid gridlotti, SolidColorBrush colorebold, SolidColorBrush sfondo, bool piccolo = false)
        {
            // This default font is kept for every header except the CLDAcquisto layout, which
            // swaps in Arial; the note TextBlock sets no font at all.
            var font = FontFamily.XamlAutoFontFamily;

            // Service documents use a 7-column layout whose headers name code, description, unit,
            // quantity, price, taxable amount and VAT code.
            if (doc.IsServizio)
            {
                // Star widths 2:6:1:1:1:1:1 sum to 13, so on a 650 px wide grid the description
                // column gets 300 px, the first column 100 px and each of the last five 50 px.
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // An Auto height lets the header row grow to fit its text, for example when a long
                // label such as "Unità di misura" wraps in its narrow column.
                gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                double fs = 10;
                if (piccolo)
                    fs = 8;

                // Each cell draws its left, top and bottom edges but no right edge, so
                // neighbouring cells share a single vertical line instead of doubling it; only the
                // last cell adds a right edge to close the table.
                var t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Codice", HorizontalTextAlignment = TextAlignment.Center };
                var b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                // The column index must match the order of the ColumnDefinitions added above; an
                // index past the last definition would put the cell in the last column.
                Grid.SetColumn(b, 0);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Descrizione merce o servizio", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 1);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Unità di misura", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 2);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Quantità", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 3);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Prezzo", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 4);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 5);
                Grid.SetRow(b, 0);

                // The last header of the service layout is the only one given a right border,
                // which closes the frame on the right side.
                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Codice IVA", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 1, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 6);
                Grid.SetRow(b, 0);
            }
            else
            {
                // The CLDAcquisto layout keeps all 14 columns so that every header keeps its
                // column index. It gives columns 5 (Lotto), 11 (Importo) and 13 (C.I.) a star
                // width of 0, which hides them.
                if (doc.Causale == CausaleDocumentoIngresso.CLDAcquisto)
                {
                    font =new FontFamily("Arial");
                    // The widths here sum to 29.5 stars, so the description column gets 7/29.5,
                    // about 24% of the width, against 7/40 (17.5%) in the other layout.
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });
                }
                else
                {

                    // The general layout shows all 14 columns; its widths sum to 40 stars, so on
                    // an 800 px grid one star is 20 px, giving 140 px for the description and 70
                    // px for Lotto.
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                }

                // One Auto-height row holds every header cell of the 14-column layout, for both
                // causali.
                gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The same 10/8 size choice as the service branch, repeated because each branch
                // declares its own local.
                double fs = 10;
                if (piccolo)
                    fs = 8;

                // These headers fill columns 0 to 13 in order. Adding or removing one means
                // changing both width lists above, because CLDAcquisto hides columns by position.
                var t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Articolo", HorizontalTextAlignment = TextAlignment.Center };
                var b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 0);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Descrizione merce o servizio", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 1);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Calibro", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 2);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Cat.", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 3);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Orig.", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 4);
                Grid.SetRow(b, 0);

                // In the CLDAcquisto layout this Lotto header sits in a zero-width column, so it
                // is created but takes no width on the page.
                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Lotto", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 5);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "U.M.", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 6);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Q.tà Lordo", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 7);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Tara", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 8);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Q.tà Netto", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 9);
                Grid.SetRow(b, 0);

                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Prezzo", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 10);
                Grid.SetRow(b, 0);

                // Column 11 has zero width under CLDAcquisto, so the Importo header is hidden
                // there.
                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "Importo", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 11);
                Grid.SetRow(b, 0);

                // Under CLDAcquisto, column 12 is the last visible column because column 13 is
                // collapsed, so it gets a full border to draw the table's right edge; in the other
                // layout it keeps the open right side.
                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "N. Col.", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = doc.Causale == CausaleDocumentoIngresso.CLDAcquisto ? new Thickness(1, 1, 1, 1) : new Thickness(1, 1, 0, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 12);
                Grid.SetRow(b, 0);

                // C.I. always draws its right edge, which closes the general layout. Under
                // CLDAcquisto it sits in the zero-width column 13, and the right edge comes from
                // N. Col. instead.
                t = new TextBlock { FontFamily = font, FontSize = fs, Text = "C.I.", HorizontalTextAlignment = TextAlignment.Center };
                b = new Border
                {
                    Child = t,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 1, 1, 1)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 13);
                Grid.SetRow(b, 0);
            }
            // The note row is added only when Note is neither null nor empty, so a document
            // without a note yields a one-row header.
            if (!string.IsNullOrEmpty(doc.Note))
            {
                // This size is a local int; it follows the same 10/8 rule as the header branches.
                var fs = 10;
                if (piccolo)
                    fs = 8;
                // A uniform padding of 3 separates the note text from the side borders.
                var th = 3;
                // This Auto row becomes row 1, directly under the header row.
                gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The note is bold, left-aligned and has no background, unlike the centred, filled
                // header cells.
                var t = new TextBlock { FontSize = fs, Text = doc.Note, HorizontalTextAlignment = TextAlignment.Left, FontWeight = Windows.UI.Text.FontWeights.Bold };
                // Only the left and right edges are drawn, so the note continues the table's side
                // lines. Its top edge comes from the header's bottom border, and no bottom edge is
                // drawn.
                var b = new Border
                {
                    Child = t,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 1, 0),
                    Padding = new Thickness(th, th, th, th)
                };
                gridlotti.Children.Add(b);
                Grid.SetColumn(b, 0);
                // Row 1 assumes the header row is row 0, which holds when the grid started with no
                // rows.
                Grid.SetRow(b, 1);
                // ColumnDefinitions.Count is read after the branch above has added the columns, so
                // the note spans 7 columns for service documents and 14 otherwise, including any
                // zero-width ones.
                Grid.SetColumnSpan(b, gridlotti.ColumnDefinitions.Count);
            }
        }
    }
}
