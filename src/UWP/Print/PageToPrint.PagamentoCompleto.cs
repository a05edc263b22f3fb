/*
 * Builds rows of a printable payment table by adding bordered TextBlocks to a caller-supplied XAML
 * Grid, one cell per column. AddHeaderReportGiornaliero defines eight columns and fills row 0 with
 * titles. AddPagamentoCompleto appends an auto-height row holding one payment across columns 0 to
 * 5. AddFooterPagamentoCompleto appends a star-height row of empty bordered cells that carries the
 * vertical lines down and draws the bottom line. The row methods add only RowDefinitions, so the
 * columns must already exist and riga must be the index of the row each call adds.
 */
using Microsoft.Data.Sqlite;
using MelleZo.Converters;
using MelleZo.Models;
using MelleZo.ViewModels;
using System.Dynamic;
using System.Runtime.InteropServices.WindowsRuntime;
using Syncfusion.Pdf;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.ViewManagement;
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
        #region UI
        /// <summary>
        /// Appends one row with six cells: date, supplier code, supplier name, document text,
        /// payment method and amount. Pass riga as RowDefinitions.Count before the call; any other
        /// value puts the cells in a different row and leaves the new auto row empty. A null
        /// Fornitore throws NullReferenceException once the first cell has already been added.
        /// </summary>
        internal static void AddPagamentoCompleto(Pagamento pagamento, Grid gridpag, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Auto height sizes the row to its tallest cell, so a wrapped cheque entry makes the
            // whole row taller.
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            double fontsize = 10;
            int padding = 3;

            // col goes up by one after each cell, so the order of the blocks fixes the column
            // order; moving a block shifts every later column index.
            int col = 0;
            TextBlock txt = new TextBlock() { FontSize = fontsize, Text = pagamento.Data.ToShortDateString(), HorizontalTextAlignment = TextAlignment.Center };
            // Only the left edge is drawn, so the next cell's left line becomes this cell's right
            // line and no doubled lines appear. sfondo fills the whole cell, letting a caller
            // shade rows by passing a different brush for each row.
            Border border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, col);
            Grid.SetRow(border, riga);

            col += 1;

            txt = new TextBlock() { FontSize = fontsize, Text = pagamento.Fornitore.Codice, HorizontalTextAlignment = TextAlignment.Center };
            border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, col);
            Grid.SetRow(border, riga);

            col += 1;

            txt = new TextBlock() { FontSize = fontsize, Text = pagamento.Fornitore.Nome, HorizontalTextAlignment = TextAlignment.Left };
            border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, col);
            Grid.SetRow(border, riga);

            col += 1;

            txt = new TextBlock() { FontSize = fontsize, Text = pagamento.DocumentiString, HorizontalTextAlignment = TextAlignment.Left };
            border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, col);
            Grid.SetRow(border, riga);

            col += 1;

            // Cheques show the method name with the cheque number below it after "\r", and
            // wrapping is turned on so the second line stays inside the cell. Other methods show
            // the enum name passed through SplitCamelCase, on a single line.
            if (pagamento.Metodo == MetodiPagamento.Assegno)
            {
                txt = new TextBlock() { FontSize = fontsize, Text = pagamento.Metodo.ToString() + "\r" + pagamento.NumeroAssegno, TextWrapping = TextWrapping.Wrap, HorizontalTextAlignment = TextAlignment.Left };
            }
            else
            {
                txt = new TextBlock() { FontSize = fontsize, Text = pagamento.Metodo.ToString().SplitCamelCase(), HorizontalTextAlignment = TextAlignment.Left };
            }
            border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, col);
            Grid.SetRow(border, riga);

            col += 1;

            // The "c" format uses the current culture's currency symbol and decimals. Right
            // alignment lines the amounts up on the decimal side.
            txt = new TextBlock() { FontSize = fontsize, Text = pagamento.Importo.ToString("c"), HorizontalTextAlignment = TextAlignment.Right };
            // Only the last column also draws a right edge, which closes the table on that side.
            border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(padding, padding, padding, padding), Background = sfondo };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, col);
            Grid.SetRow(border, riga);
        }

        /// <summary>
        /// Closes the table with a row of six empty cells. With star height, the row takes whatever
        /// height the grid has left after the auto rows, so the column lines run down to the grid's
        /// bottom edge. Each cell draws a left and bottom line, and the last also draws a right
        /// line.
        /// </summary>
        internal static void AddFooterPagamentoCompleto(Grid gridlotti, int riga, SolidColorBrush colorebold)
        {
            gridlotti.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // These borders have no child, so they draw only lines; their position comes entirely
            // from SetColumn and SetRow.
            var border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, riga);
            border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, riga);
            border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, riga);
            border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, riga);
            border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, riga);
            border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 1), };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, riga);


        }

        /// <summary>
        /// Defines the eight columns and the title row, and must be called on a grid with no column
        /// or row definitions, because the title cells are fixed to row 0. Star widths share the
        /// available width by weight: the weights total 10.9, so 1090 px gives 140, 200, 350, 0,
        /// 300, 100, 0 and 0. The zero-pixel columns 3, 6 and 7 keep their indexes but show
        /// nothing.
        /// </summary>
        internal static void AddHeaderReportGiornaliero(Grid gridpag, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.4, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3.5, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Pixel) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Pixel) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Pixel) });
            // This row becomes index 0 only on an empty grid; the first data row then takes index
            // 1.
            gridpag.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            double fontsize = 10;

            var txt = new TextBlock() { FontSize = fontsize, Text = "Data", HorizontalTextAlignment = TextAlignment.Center };
            // Title cells draw top and bottom lines as well as the left one, which boxes the
            // header row.
            var border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 0);
            txt = new TextBlock() { FontSize = fontsize, Text = "Causale", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 0);
            txt = new TextBlock() { FontSize = fontsize, Text = "Documento", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, 0);
            // This empty title sits in zero-width column 3, so it takes no space.
            txt = new TextBlock() { FontSize = fontsize, Text = "", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, 0);
            txt = new TextBlock() { FontSize = fontsize, Text = "Fornitore/Cliente", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, 0);
            txt = new TextBlock() { FontSize = fontsize, Text = "Importo", HorizontalTextAlignment = TextAlignment.Center };
            // Like the last data cell, the Importo title draws its right edge and closes the
            // visible table.
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, 0);
            txt = new TextBlock() { FontSize = fontsize, Text = "", HorizontalTextAlignment = TextAlignment.Center };
            // Columns 6 and 7 are zero pixels wide, so these right-edge borders add nothing
            // visible beyond the line Importo already draws.
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 1, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, 0);
            txt = new TextBlock() { FontSize = fontsize, Text = "", HorizontalTextAlignment = TextAlignment.Center };
            border = new Border() { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 1, 1, 1), };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetRow(border, 0);

        }


        #endregion

    }
}
