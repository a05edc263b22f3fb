/*
 * Draws two printable tables into caller-supplied UWP Grids: an eight-column list of documents,
 * closed by a footer row, and a three-column list of payments with a header row. Each method
 * appends one RowDefinition, then builds one Border per column, either wrapping a TextBlock or
 * empty, and places it with Grid.SetColumn and Grid.SetRow at the row index it was given. The
 * methods keep no state, so the caller owns the grid and the row counter. That counter must equal
 * RowDefinitions.Count before each call, so the cells land in the row just appended. The
 * colorebold brush draws every line and sfondo fills the cells, so the caller decides each row's
 * tint.
 */
using FatturaElettronica;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Xamarin.Essentials;
using Grid = Windows.UI.Xaml.Controls.Grid;
using Image = Windows.UI.Xaml.Controls.Image;
using TextAlignment = Windows.UI.Xaml.TextAlignment;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Fills row riga with eight cells: causale, number, date, supplier name, then four
        /// accounting amounts. It adds no ColumnDefinitions, so the grid must already have eight
        /// columns for indexes 0 to 7. Cells draw only a left edge, and the last one also draws a
        /// right edge. Rows therefore stack with vertical lines but no horizontal ones, and
        /// AddFooterDocs draws the closing bottom line.
        /// </summary>
        internal static void AddDocsUscitaItem(DocumentoIngresso doc, Grid gridpag, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // An Auto height lets the row grow to fit its tallest cell, for example a long
            // supplier name that wraps or a larger font.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Item text is 10 points here, while payment rows use 12 points.
            double fontsizetext = 10;
            // Padding is 3 on all four sides of every cell, so text never touches the column
            // lines.
            int paddingbordellipag = 3;
            // The causale value is turned into a string and passed through SplitCamelCase before
            // it is shown, left-aligned like other free text.
            TextBlock textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.Causale.ToString().SplitCamelCase(),
                HorizontalTextAlignment = TextAlignment.Left
            };
            // Thickness (1,0,0,0) draws only the left edge. Each column draws the line between
            // itself and the previous one, so no line is ever drawn twice.
            Border border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, riga);
            // The document number is centred, the same as the date, because both are short values
            // of similar width.
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.Numero.ToString(),
                HorizontalTextAlignment = TextAlignment.Center
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, riga);
            // The "d" format gives the current culture's short date pattern with no time, so the
            // output follows the culture the app runs in.
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.Data.ToString("d"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, riga);
            // If Fornitore is null, the cell shows an empty string instead of throwing. The other
            // fields are read directly.
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.Fornitore?.Nome ?? "",
                HorizontalTextAlignment = TextAlignment.Left
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, riga);
            // The "c" format uses the current culture's currency symbol, grouping and decimals.
            // Amounts are right-aligned so their digits line up down the column.
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.ImponibileContabile.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, riga);
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.CauzioneContabile.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, riga);
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.IVAContabile.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, riga);
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = doc.TotaleContabile.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            // Only the final column uses (1,0,1,0). Its extra right edge closes the table on the
            // right side.
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 1, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetRow(border, riga);
        }

        /// <summary>
        /// Appends one empty closing row under the document rows. Its eight borders carry the
        /// vertical column lines down and draw the bottom edge. Call it after the last item, with
        /// riga equal to that item's row index plus one.
        /// </summary>
        internal static void AddFooterDocs(Grid gridlotti, int riga, SolidColorBrush colorebold)
        {
            // A Star height makes this row take whatever height the Auto rows leave free. On a
            // grid of fixed height, the column lines then reach its bottom edge instead of
            // stopping under the last item.
            gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // (1,0,0,1) draws the left and bottom edges. Across all eight cells the bottom edges
            // join into one horizontal line under the table.
            Border border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, riga);
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, riga);
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, riga);
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRow(border, riga);
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, riga);
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, riga);
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, riga);
            // The last footer cell also draws its right edge, which meets the right edge drawn by
            // the last column of the item rows.
            border = new Border
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 1, 1),
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetRow(border, riga);
        }

        /// <summary>
        /// Prepares an empty grid for payments: three columns plus a header row. The header is
        /// always placed in row 0, so call this once, before any AddPagamentoItem, and start the
        /// item rows at riga 1. Calling it again would add three more columns and stack a second
        /// header on row 0.
        /// </summary>
        internal static void AddHeaderPagamento(Grid gridpag, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Star widths of 1:3:2 split the width into sixths. On a 600-unit grid that gives 100
            // for the code, 300 for the customer and 200 for the amount.
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            gridpag.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // The header font is 12 points, the same size as the payment item text below it.
            double fontsizetextheader = 12;
            TextBlock textblock = new TextBlock
            {
                FontSize = fontsizetextheader,
                Text = "Codice",
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Header cells draw their left, top and bottom edges. The bottom line separates the
            // header from the first item row.
            Border border = new Border
            {
                Child = textblock,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1),
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 0);
            textblock = new TextBlock
            {
                FontSize = fontsizetextheader,
                Text = "Cliente",
                HorizontalTextAlignment = TextAlignment.Center
            };
            border = new Border
            {
                Child = textblock,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1),
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 0);
            textblock = new TextBlock
            {
                FontSize = fontsizetextheader,
                Text = "Importo",
                HorizontalTextAlignment = TextAlignment.Center
            };
            border = new Border
            {
                Child = textblock,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 1, 0, 1),
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, 0);
        }

        /// <summary>
        /// Fills row riga of a grid prepared by AddHeaderPagamento with three cells: supplier code
        /// centred, supplier name left-aligned and amount as currency, right-aligned. The first two
        /// cells read pagamento.Fornitore with no null check, so a payment without a Fornitore
        /// throws a NullReferenceException.
        /// </summary>
        internal static void AddPagamentoItem(Pagamento pagamento, Grid gridpag, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Auto height again sizes the row to its text, so a wrapped name makes the whole row
            // taller.
            gridpag.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            double fontsizetext = 12;
            int paddingbordellipag = 3;
            TextBlock textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = pagamento.Fornitore.Codice,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Border border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, riga);
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = pagamento.Fornitore.Nome,
                HorizontalTextAlignment = TextAlignment.Left
            };
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, riga);
            // Importo uses the same culture-based currency format as the document amounts, so both
            // tables print money the same way.
            textblock = new TextBlock
            {
                FontSize = fontsizetext,
                Text = pagamento.Importo.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            // The last payment column draws its right edge as well, closing each item row on the
            // right side.
            border = new Border
            {
                Child = textblock,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 1, 0),
                Padding = new Thickness(paddingbordellipag, paddingbordellipag, paddingbordellipag, paddingbordellipag),
                Background = sfondo
            };
            gridpag.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRow(border, riga);
        }
    }
}
