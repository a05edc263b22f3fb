/*
 * Builds one printable attendance sheet as a XAML Grid for a group of Argomento items that share a
 * DateTime key. The outer grid has an auto-width numbering column and three equal star columns.
 * Two header rows come first, then 22 numbered rows with blank entry and exit cells. Beside those
 * rows, the fourth column holds a nested grid that lists each item by start time with its module,
 * topics, hours and a teacher signature line. A three-row footer follows for notes, counts, tutor
 * signature and hour totals. Every cell is a TextBlock inside a Border drawn with the caller's
 * brush.
 */
using MelleZo.Models;
using System.Linq;
using Windows.UI;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Returns a new, unparented Grid built entirely from fresh elements, so each call yields a
        /// tree the caller can attach once, for example to a print page. Rows are appended in order
        /// and several cells find their row through RowDefinitions.Count - 1, so the order of the
        /// Add calls below fixes the layout.
        /// </summary>
        internal static Grid GetPaginaPresenzaGrid(IGrouping<System.DateTime, Argomento> pagina, int numeropagina, SolidColorBrush colorbold)
        {
            var gridfont = FontFamily.XamlAutoFontFamily;
            // Shared size for the header and the numbered rows; it is lowered to 8 before the
            // nested list and raised to 14 before the footer, so each section takes the value
            // current when its TextBlocks are created.
            double fontsize = 12;
            // Uniform inner padding in pixels for every bordered cell.
            int bordo = 5;

            Grid g = new Grid();
            // Column 0 is Auto, so it sizes to its widest content, such as "N°" or "22". Columns
            // 1–3 each get an equal share of the remaining width.
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            // Rows 0 and 1 form a two-level header. Cells that belong to both levels use RowSpan
            // 2.
            g.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            TextBlock n = new TextBlock()
            {
                FontSize = fontsize,
                Text = "N°",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
            };
            // Thickness is left, top, right, bottom. Only the leftmost cells draw a left edge and
            // only the top-row cells draw a top edge; every cell draws its right and bottom edges.
            // Neighbouring borders therefore meet as one line instead of doubling.
            Border border = new Border
            {
                Child = n,
                BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 0);
            // Spans both header rows, because the number column has no second-level heading.
            Grid.SetRowSpan(border, 2);

            TextBlock f = new TextBlock()
            {
                FontSize = fontsize,
                Text = "FORMA ALLIEVI",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
            };
            // Left edge is 0 because the "N°" cell to its left already draws that line.
            border = new Border
            {
                Child = f,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 1, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 0);
            // Spans columns 1 and 2, sitting above the "Entrata" and "Uscita" sub-headings placed
            // in row 1.
            Grid.SetColumnSpan(border, 2);

            TextBlock tbentrata = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Entrata",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
            };
            // Row 1 cells draw no top edge, since the row-0 cell above already drew its bottom
            // edge.
            border = new Border
            {
                Child = tbentrata,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 1);

            TextBlock tusc = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Uscita",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
            };
            border = new Border
            {
                Child = tusc,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, 1);

            // The "\r" inside the text splits the heading over two lines in the cell.
            TextBlock p = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Programma svolto\r(Indicare T o P)",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
            };
            border = new Border
            {
                Child = p,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 1, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, 0);
            // Like "N°", this heading spans both header rows, so column 3 has a single tall header
            // cell.
            Grid.SetRowSpan(border, 2);

            // Adds exactly 22 body rows at grid rows 2 through 23. Column 3 is left empty here
            // because the nested list below covers all of these rows.
            for (int i = 0; i < 22; i++)
            {
                // Each iteration appends its own Auto row before placing cells in it, so row i + 2
                // exists when Grid.SetRow is called.
                g.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                TextBlock tnumeroriga = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = (i + 1).ToString(),
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
                };
                // Leftmost body cell, so it draws a left edge; it has no top edge because the row
                // above draws its bottom.
                border = new Border
                {
                    Child = tnumeroriga,
                    BorderThickness = new Windows.UI.Xaml.Thickness(1, 0, 1, 1),
                    BorderBrush = colorbold,
                    Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
                };
                g.Children.Add(border);
                Grid.SetColumn(border, 0);
                // Offset by 2 to skip the header rows: i = 0 lands in row 2 and shows "1", and i =
                // 21 lands in row 23 and shows "22".
                Grid.SetRow(border, i + 2);

                // Entry and exit cells are created with empty text so the bordered boxes print
                // blank.
                TextBlock texterigaentrat = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = "",
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
                };
                border = new Border
                {
                    Child = texterigaentrat,
                    BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                    BorderBrush = colorbold,
                    Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
                };
                g.Children.Add(border);
                Grid.SetColumn(border, 1);
                Grid.SetRow(border, i + 2);

                TextBlock texterigauscit = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = "",
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center
                };
                border = new Border
                {
                    Child = texterigauscit,
                    BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                    BorderBrush = colorbold,
                    Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
                };
                g.Children.Add(border);
                Grid.SetColumn(border, 2);
                Grid.SetRow(border, i + 2);
            }
            // Single-column nested grid that lists the group's items; it becomes the content of
            // the column-3 cell spanning the 22 body rows.
            Grid sp = new Grid();
            sp.ColumnDefinitions.Add(new ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            // Smaller size so several items fit beside the 22 numbered rows.
            fontsize = 8;
            // Running row index in the nested grid, advanced with c++ each time an element is
            // placed.
            var c = 0;
            // Sorted by Orario. OrderBy is stable, so items with equal Orario keep their order
            // within the group. An empty group skips the loop and leaves only the trailing star
            // row, so the column prints blank.
            foreach (var a in pagina.OrderBy(o => o.Orario))
            {
                // Every item adds exactly six Auto rows: module, topics, hours, signature label,
                // underline and spacer. Item k therefore occupies nested rows 6k to 6k + 5; with
                // three items, rows 0–17 are used and the star row becomes row 18.
                sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                var a4 = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = "Modulo: " + a.Modulo,
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Left,
                    TextWrapping = Windows.UI.Xaml.TextWrapping.Wrap,
                };
                sp.Children.Add(a4);
                Grid.SetColumn(a4, 0);
                Grid.SetRow(a4, c++);

                sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                var a5 = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = "Argomenti: " + a.Argomenti + "\r",
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Left,
                    TextWrapping = Windows.UI.Xaml.TextWrapping.Wrap,
                };
                sp.Children.Add(a5);
                Grid.SetColumn(a5, 0);
                Grid.SetRow(a5, c++);
                // The row definition comes before the block that fills it. This keeps
                // RowDefinitions in step with c when each element is placed.
                sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                var ore = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = $"dalle ore {a.Orario:h\\:mm} alle {a.OrarioFine:h\\:mm}\r",
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Left,
                };
                sp.Children.Add(ore);
                Grid.SetColumn(ore, 0);
                Grid.SetRow(ore, c++);
                // Added before the Docente check so that both branches place their TextBlock in a
                // row that already exists. This keeps the count at six rows per item.
                sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                // With a Docente, the teacher's Nome is printed in parentheses under the label.
                // Without one, only the label is printed; both branches still use one row and
                // advance c once.
                if (a.Docente != null)
                {
                    var d = new TextBlock()
                    {
                        FontSize = fontsize,
                        Text = $"Firma Docente\r({a.Docente.Nome})\r",
                        HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
                    };
                    sp.Children.Add(d);
                    Grid.SetColumn(d, 0);
                    Grid.SetRow(d, c++);
                }
                else
                {
                    var d = new TextBlock()
                    {
                        FontSize = fontsize,
                        Text = $"Firma Docente\r",
                        HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
                    };
                    sp.Children.Add(d);
                    Grid.SetColumn(d, 0);
                    Grid.SetRow(d, c++);
                }
                sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                // A line of underscores gives a place for the handwritten signature under the
                // label.
                var a6 = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = "_______________________________",
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
                };
                sp.Children.Add(a6);
                Grid.SetColumn(a6, 0);
                Grid.SetRow(a6, c++);
                sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
                // A TextBlock holding only "\r" acts as vertical spacing between consecutive
                // items.
                var a3 = new TextBlock()
                {
                    FontSize = fontsize,
                    Text = "\r",
                    HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
                };
                sp.Children.Add(a3);
                Grid.SetColumn(a3, 0);
                Grid.SetRow(a3, c++);
            }
            // A final star row takes whatever height the nested grid is given beyond its Auto
            // rows, keeping the item rows packed at the top.
            sp.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            // Left and top edges are 0 because the column-2 cells and the header above already
            // draw those lines.
            border = new Border
            {
                Child = sp,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, 2);
            // Starts at row 2 and spans 22 rows, covering exactly the body rows 2–23 built by the
            // loop. If the loop count changes, this span must change with it.
            Grid.SetRowSpan(border, 22);
            // Larger size for every footer cell created from here on.
            fontsize = 14;
            // Star row at index 24, after 2 header rows and 22 body rows. It takes the remaining
            // page height, so the notes and signature area grows to fill the sheet.
            g.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            var note = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Note:\r",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            // Leftmost cell of the footer, so it draws a left edge.
            border = new Border
            {
                Child = note,
                BorderThickness = new Windows.UI.Xaml.Thickness(1, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 0);
            // Spans columns 0 and 1, leaving column 2 for the counts box and column 3 for the
            // tutor box.
            Grid.SetColumnSpan(border, 2);
            // Count - 1 is the row just added (24 here). The two cells that follow reuse it
            // because no row is added between them.
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            // Fill-in text for counts and approval; each "\r" starts a new printed line.
            TextBlock pren = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Presenti n°.......\rAssenti n°.......\rVisto:\rIL DIRETTORE",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = pren,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            // Tutor block with blank time slots for filling in by hand.
            TextBlock t = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Il Tutor\rdalle ore ....... alle ore .......\rFirma del Tutor",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = t,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            // Row 25 holds the labels for the hour totals, using the same 0–1 / 2 / 3 column split
            // as the notes row above.
            g.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            TextBlock oeff = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Ore effettuate",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            // Starts a new row at column 0, so it draws the left edge again.
            border = new Border
            {
                Child = oeff,
                BorderThickness = new Windows.UI.Xaml.Thickness(1, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            TextBlock dadettuare = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Ore da effettuare",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = dadettuare,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            TextBlock docorso = new TextBlock()
            {
                FontSize = fontsize,
                Text = "Ore corso",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = docorso,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            // Row 26 holds the blank value cells under the three hour labels, the last row of the
            // sheet.
            g.RowDefinitions.Add(new RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Auto) });
            // A single space instead of empty text gives each TextBlock a line of text height, so
            // the value boxes keep a visible height in this Auto row.
            TextBlock oeff1 = new TextBlock()
            {
                FontSize = fontsize,
                Text = " ",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = oeff1,
                BorderThickness = new Windows.UI.Xaml.Thickness(1, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            TextBlock dadettuare1 = new TextBlock()
            {
                FontSize = fontsize,
                Text = " ",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = dadettuare1,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);

            TextBlock docorso1 = new TextBlock()
            {
                FontSize = fontsize,
                Text = " ",
                HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center,
            };
            border = new Border
            {
                Child = docorso1,
                BorderThickness = new Windows.UI.Xaml.Thickness(0, 0, 1, 1),
                BorderBrush = colorbold,
                Padding = new Windows.UI.Xaml.Thickness(bordo, bordo, bordo, bordo)
            };
            g.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, g.RowDefinitions.Count - 1);
            // The returned grid has 27 rows: 2 header rows, 22 body rows, 1 star footer row and 2
            // hour rows.
            return g;
        }
    }
}
