/*
 * Builds VAT summary tables as XAML Grids for printing. GetDocsIVA merges the RiepilogoIVA entries
 * of several ItemGruppo documents by Codice. It then lays out a header row, one row per merged
 * code, a thin rule and a totals row. GetDocIVA lays out one GruppoIVA collection entry by entry,
 * without merging or totals, and adds a gross column. Both methods are static, share no state and
 * return a new Grid on every call; colorebold draws lines and borders, and sfondo fills the header
 * cells.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using MelleZo.Util;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Rows are filled top to bottom with a running row index. With an empty list the table
        /// still shows the header, the rule and totals of zero. A null list throws when the foreach
        /// starts.
        /// </summary>
        public static Grid GetDocsIVA(List<ItemGruppo> docs, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid _grid = new Grid();
            _grid.BorderBrush = colorebold;
            // A one-unit frame around the whole table; GetDocIVA sets the brush but not this
            // thickness.
            _grid.BorderThickness = new Thickness(1d, 1d, 1d, 1d);
            // Four equal star columns, in order: code, taxable amount, rate, tax.
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Row 0 holds the header; data rows therefore start at index 1.
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            double size = 14d;
            TextBlock textBlock;

            textBlock = new TextBlock { FontSize = size, Text = "Cod. IVA", HorizontalTextAlignment = TextAlignment.Center };
            // Each header text is wrapped in a Border so the sfondo background fills the whole
            // cell and a one-unit bottom edge separates the header from the data.
            Border border = new Border { Child = textBlock, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0d, 0d, 0d, 1d) };
            _grid.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 0);

            textBlock = new TextBlock { FontSize = size, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border { Child = textBlock, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0d, 0d, 0d, 1d) };
            _grid.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 0);

            textBlock = new TextBlock { FontSize = size, Text = "% IVA", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border { Child = textBlock, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0d, 0d, 0d, 1d) };
            _grid.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, 0);

            textBlock = new TextBlock { FontSize = size, Text = "Imposta", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border { Child = textBlock, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0d, 0d, 0d, 1d) };
            _grid.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, 0);

            // Despite its name this is the next free row index, not a column count; it advances
            // once per data row, on that row's last cell.
            int colonne = 1;
            // Holds one entry per distinct Codice, in order of first appearance across all
            // documents.
            List<RiepilogoIVA> listArticoli = new List<RiepilogoIVA>();
            RiepilogoIVA toMod;
            foreach (var doc in docs)
            {
                foreach (RiepilogoIVA riep in doc.GruppoIVA)
                {
                    // A linear search on Codice equality, so the merge costs grows with the number
                    // of distinct codes times the number of entries. Example: document A has code
                    // "22" with 100 taxable and 22 tax, document B has code "22" with 50 and 11,
                    // giving one entry of 150 and 33.
                    toMod = listArticoli.FirstOrDefault(o => o.Codice == riep.Codice);
                    // A first occurrence is copied into a new object, so the sums below never
                    // change the callers' entries. Percentuale comes from the first occurrence
                    // only; later entries with the same code add to it under that rate.
                    if (toMod == null)
                        listArticoli.Add(new MelleZo.Util.RiepilogoIVA { IVA = riep.IVA, Imponibile = riep.Imponibile, Codice = riep.Codice, Percentuale = riep.Percentuale });
                    else
                    {

                        // Only the two amounts accumulate; Codice and Percentuale stay as first
                        // seen.
                        toMod.Imponibile += riep.Imponibile;
                        toMod.IVA += riep.IVA;
                    }
                }
            }
            // Data cells are plain padded TextBlocks with no Border, so they get no background.
            foreach (var docRiga in listArticoli)
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                textBlock = new TextBlock { FontSize = size, Text = docRiga.Codice, HorizontalTextAlignment = TextAlignment.Center, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 0);
                Grid.SetRow(textBlock, colonne);

                // The "c" format prints the amount as currency for the current culture.
                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", docRiga.Imponibile), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 1);
                Grid.SetRow(textBlock, colonne);

                // The rate is printed with default formatting and no percent sign.
                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0}", docRiga.Percentuale), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 2);
                Grid.SetRow(textBlock, colonne);

                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", docRiga.IVA), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 3);
                // The post-increment places this cell in the current row and then moves on, so
                // after the loop colonne equals 1 plus the number of merged codes.
                Grid.SetRow(textBlock, colonne++);
            }

            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // A separator made of a filled Border fixed at one unit high, inset by 10 on each side
            // and spanning all four columns.
            border = new Border { Background = colorebold, MinHeight = 1d, MaxHeight = 1d, Margin = new Thickness(10d, 0d, 10d, 0d) };
            _grid.Children.Add(border);
            Grid.SetColumn(border, 0);
            // The index advances again so the totals row sits below the rule. Example: with two
            // codes, rows 1 and 2 hold data, row 3 holds the rule and row 4 holds the totals.
            Grid.SetRow(border, colonne++);
            Grid.SetColumnSpan(border, 4);

            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            textBlock = new TextBlock { FontSize = size, Text = "Totale imposte", HorizontalTextAlignment = TextAlignment.Center };
            _grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, colonne);

            textBlock = new TextBlock { FontSize = size, Text = " ", HorizontalTextAlignment = TextAlignment.Center };
            _grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, colonne);

            // The sum over the merged list equals the sum over every input entry, because merging
            // only adds amounts together.
            textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", listArticoli.Sum(o => o.Imponibile)), HorizontalTextAlignment = TextAlignment.Right };
            _grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);
            Grid.SetRow(textBlock, colonne);

            // A blank placeholder under the rate column, where a total rate would make no sense.
            textBlock = new TextBlock { FontSize = size, Text = " ", HorizontalTextAlignment = TextAlignment.Right };
            _grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 2);
            Grid.SetRow(textBlock, colonne);

            textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", listArticoli.Sum(o => o.IVA)), HorizontalTextAlignment = TextAlignment.Right };
            _grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 3);
            Grid.SetRow(textBlock, colonne);

            // The last row is star-sized, so any extra height given to the grid falls below the
            // totals.
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            textBlock = new TextBlock { FontSize = size, Text = " ", HorizontalTextAlignment = TextAlignment.Right };
            _grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, colonne);
            return _grid;
        }

        /// <summary>
        /// Shows a single group as it stands, one row per entry, at font size 10. With an empty
        /// group it returns a grid that holds only an empty row.
        /// </summary>
        public static Grid GetDocIVA(GruppoIVA docs, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid _grid = new Grid();
            // No BorderThickness is set, so the grid keeps its default zero thickness and this
            // brush draws nothing unless a thickness is set later.
            _grid.BorderBrush = colorebold;
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Five columns in a different order from GetDocsIVA: code, rate, taxable amount, tax,
            // gross.
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Row 0 is added but left empty, and with Auto height it collapses. Entries start at
            // row 1, as in GetDocsIVA.
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            double size = 10d;
            int colonne = 1;
            // Takes a snapshot of the group's RiepilogoIVA entries; their amounts are only read,
            // never changed.
            List<RiepilogoIVA> listArticoli = docs.ToList();

            TextBlock textBlock;
            foreach (var docRiga in listArticoli)
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                textBlock = new TextBlock { FontSize = size, Text = docRiga.Codice, HorizontalTextAlignment = TextAlignment.Center, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 0);
                Grid.SetRow(textBlock, colonne);

                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0}", docRiga.Percentuale), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 1);
                Grid.SetRow(textBlock, colonne);

                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", docRiga.Imponibile), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 2);
                Grid.SetRow(textBlock, colonne);

                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", docRiga.IVA), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 3);
                Grid.SetRow(textBlock, colonne);

                // The gross value is computed per row and not stored. Example: taxable 100 and tax
                // 22 print as 122 in currency format.
                textBlock = new TextBlock { FontSize = size, Text = string.Format("{0:c}", docRiga.IVA + docRiga.Imponibile), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5d, 3d, 5d, 3d) };
                _grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 4);
                // The post-increment moves the next entry to a fresh row, which is added at the
                // top of the loop.
                Grid.SetRow(textBlock, colonne++);
            }
            return _grid;
        }
    }
}
