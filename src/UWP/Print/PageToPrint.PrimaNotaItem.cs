/*
 * Builds the printed table of prima nota entries as an eight-column grid of bordered text cells.
 * AddHeaderPrimaNotaItem creates the column and row definitions and fills row 0 with labels.
 * AddPrimaNotaItem then adds one row per entry, in the same column order. The header method has to
 * run first, because the entry method adds rows but never columns and places its cells by column
 * index 0 to 7. The border thicknesses are chosen so that neighbouring cells share one vertical
 * line instead of drawing two.
 */
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using Microsoft.Data.Sqlite;
using Windows.Graphics.Printing;
using Windows.Graphics.Printing.OptionDetails;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Printing;
using Windows.UI.Xaml.Media;
using MelleZo.Models;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint: Page
    {
        /// <summary>
        /// Adds eight columns and one Auto-height row to gridpag and fills row 0 with the heading
        /// cells. Call it once per grid, before any AddPrimaNotaItem call. A second call would
        /// append eight more columns and stack another set of labels in row 0.
        /// </summary>
        internal static void AddHeaderPrimaNotaItem(Grid gridpag, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Star widths are shares of the grid width, and the eight values sum to 16.2. For
            // example, "Documento" gets 5/16.2, about 31% of the width, while each of the last
            // three amount columns gets 1/16.2, about 6%.
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });

            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2.2, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Auto height sizes the header row to its tallest label, so the row grows with the
            // font size set below.
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // The header uses size 10, one point larger than the size-9 data rows.
            var larghezzafont = 10;
            TextBlock textblock1 = new TextBlock() { FontSize = larghezzafont, Text = "Data", HorizontalTextAlignment = TextAlignment.Center };
            // Create a Border for the TextBlock and set row and column
            var totalBorder1 = new Border()
            {
                Child = textblock1,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            // Thickness(1,1,0,1) draws the left, top and bottom edges but no right edge. The next
            // cell's left edge serves as the divider, so the line between two cells is one pixel
            // rather than two.
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 0);
            Grid.SetRow(totalBorder1, 0);

            TextBlock textblock11 = new TextBlock() { FontSize = larghezzafont, Text = "Causale", HorizontalTextAlignment = TextAlignment.Center };
            // Create a Border for the TextBlock and set row and column
            totalBorder1 = new Border()
            {
                Child = textblock11,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 1);
            Grid.SetRow(totalBorder1, 0);

            // Reuses totalBorder1 for every cell. Each assignment creates a new Border, so earlier
            // cells already added to the grid are not affected.
            TextBlock textblock111 = new TextBlock() { FontSize = larghezzafont, Text = "Documento", HorizontalTextAlignment = TextAlignment.Center };
            totalBorder1 = new Border()
            {
                Child = textblock111,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 2);
            Grid.SetRow(totalBorder1, 0);

            TextBlock textblock1111 = new TextBlock() { FontSize = larghezzafont, Text = "Metodo", HorizontalTextAlignment = TextAlignment.Center };
            totalBorder1 = new Border()
            {
                Child = textblock1111,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 3);
            Grid.SetRow(totalBorder1, 0);


            TextBlock textblock11111 = new TextBlock() { FontSize = larghezzafont, Text = "Fornitore/Cliente", HorizontalTextAlignment = TextAlignment.Center };
            totalBorder1 = new Border()
            {
                Child = textblock11111,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 4);
            Grid.SetRow(totalBorder1, 0);

            TextBlock textblock111111 = new TextBlock() { FontSize = larghezzafont, Text = "Dare", HorizontalTextAlignment = TextAlignment.Center };
            totalBorder1 = new Border()
            {
                Child = textblock111111,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 5);
            Grid.SetRow(totalBorder1, 0);

            TextBlock textblock1111111 = new TextBlock() { FontSize = larghezzafont, Text = "Avere", HorizontalTextAlignment = TextAlignment.Center };
            totalBorder1 = new Border()
            {
                Child = textblock1111111,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 6);
            Grid.SetRow(totalBorder1, 0);

            // The last heading cell is the only one with a right edge, which closes the table's
            // outline on that side.
            TextBlock textblock11111111 = new TextBlock() { FontSize = larghezzafont, Text = "Saldo", HorizontalTextAlignment = TextAlignment.Center };

            // Create a Border for the TextBlock and set row and column
            totalBorder1 = new Border()
            {
                Child = textblock11111111,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 7);
            Grid.SetRow(totalBorder1, 0);
        }
        /// <summary>
        /// Appends one Auto-height row and fills its eight cells from nota, in the same column
        /// order as the header. Every cell is placed at row riga. With the header in row 0, the
        /// first entry normally uses 1. Passing the row count from before the call puts the cells
        /// in the row this call just added.
        /// </summary>
        internal static void AddPrimaNotaItem(PrimaNotaItem nota, Grid gridpag,int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // Data text is one point smaller than the header. spazio is the padding applied on all
            // four sides of each data cell.
            double larghezzafont = 9;
            int spazio = 3;

            // Data is read through .Value, so an entry whose Data is null throws
            // InvalidOperationException. Format "d" is the short date pattern of the current
            // culture.
            TextBlock textblock1 = new TextBlock() { FontSize = larghezzafont, Text = nota.Data.Value.ToString("d"), HorizontalTextAlignment = TextAlignment.Center };
            // Create a Border for the TextBlock and set row and column
            var totalBorder1 = new Border()
            {
                Child = textblock1,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),//Thickness(left ,top ,right ,bottom)
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 0);
            Grid.SetRow(totalBorder1, riga);

            // A null Causale becomes an empty string. The cell is still created, so the column's
            // left border continues through the row.
            TextBlock textblock11 = new TextBlock() { FontSize = larghezzafont, Text = nota.Causale ?? "", HorizontalTextAlignment = TextAlignment.Left };
            // Create a Border for the TextBlock and set row and column
            totalBorder1 = new Border()
            {
                Child = textblock11,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 1);
            Grid.SetRow(totalBorder1, riga);

            // Text columns are left-aligned, while the date and method columns are centred.
            TextBlock textblock111 = new TextBlock() { FontSize = larghezzafont, Text = nota.Documento ?? "", HorizontalTextAlignment = TextAlignment.Left };
            totalBorder1 = new Border()
            {
                Child = textblock111,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 2);
            Grid.SetRow(totalBorder1, riga);

            // The cell shows MetodoPrint, and a null value gives an empty cell.
            TextBlock textblock1111 = new TextBlock() { FontSize = larghezzafont, Text = nota.MetodoPrint ?? "", HorizontalTextAlignment = TextAlignment.Center };
            totalBorder1 = new Border()
            {
                Child = textblock1111,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 3);
            Grid.SetRow(totalBorder1, riga);


            // The null-conditional operator covers both a missing Fornitore and a missing Nome,
            // and either case yields an empty cell.
            TextBlock textblock11111 = new TextBlock() { FontSize = larghezzafont, Text = nota.Fornitore?.Nome ?? "", HorizontalTextAlignment = TextAlignment.Left };
            totalBorder1 = new Border()
            {
                Child = textblock11111,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 4);
            Grid.SetRow(totalBorder1, riga);

            // Format "c" renders the amount as currency in the current culture. For example,
            // 1234.5 under it-IT gives "1.234,50 €". Right alignment keeps the decimal places
            // lined up down the column.
            TextBlock textblock111111 = new TextBlock() { FontSize = larghezzafont, Text = nota.Dare.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            totalBorder1 = new Border()
            {
                Child = textblock111111,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 5);
            Grid.SetRow(totalBorder1, riga);

            // Avere follows the same currency format and alignment as Dare.
            TextBlock textblock1111111 = new TextBlock() { FontSize = larghezzafont, Text = nota.Avere.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            totalBorder1 = new Border()
            {
                Child = textblock1111111,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 6);
            Grid.SetRow(totalBorder1, riga);

            // Saldo is printed as stored on the entry; this method does not compute it from Dare
            // and Avere.
            TextBlock textblock11111111 = new TextBlock() { FontSize = larghezzafont, Text = nota.Saldo.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };

            // Create a Border for the TextBlock and set row and column
            totalBorder1 = new Border()
            {
                Child = textblock11111111,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 1, 0),
                Padding = new Thickness(spazio, spazio, spazio, spazio),
                Background = sfondo
            };
            gridpag.Children.Add(totalBorder1);
            Grid.SetColumn(totalBorder1, 7);
            Grid.SetRow(totalBorder1, riga);
        }
    }
}
