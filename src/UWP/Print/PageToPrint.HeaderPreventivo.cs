/*
 * Builds the header row of a quote table inside the grid passed in, which the caller then fills
 * with its own rows. It first appends the column definitions, then one auto-height row, then one
 * bordered label cell per column in row 0. The showq flag adds a quantity column and shifts the
 * later cells one column to the right. Because cells are placed from column 0 and row 0, the grid
 * should arrive with no columns or rows of its own.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Windows.UI.Xaml.Controls.Page
    {
        internal static void AddHeaderPreventivo(Windows.UI.Xaml.Controls.Grid gridlotti, SolidColorBrush colorebold, SolidColorBrush sfondo, bool piccolo = false, bool showq = false)
        {
            var footerFont = FontFamily.XamlAutoFontFamily;
            // Star widths 1:6:1(:1):1 give the description column six times the width of each
            // other column.
            gridlotti.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            gridlotti.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(6, Windows.UI.Xaml.GridUnitType.Star) });
            gridlotti.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            if (showq)
                gridlotti.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });
            gridlotti.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition { Width = new Windows.UI.Xaml.GridLength(1, Windows.UI.Xaml.GridUnitType.Star) });

            // Auto height lets the row size itself to the label text, whichever font size is
            // chosen.
            gridlotti.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            double fontsize = 10;
            if (piccolo)
                fontsize = 8;
            TextBlock descrizione = new TextBlock { FontFamily = footerFont, FontSize = fontsize, Text = "Codice", HorizontalTextAlignment = TextAlignment.Left};

            // The right edge is left out so that neighbouring cells share a single vertical line
            // instead of drawing a double one.
            Border border = new Border { Child = descrizione, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridlotti.Children.Add(border);
            Windows.UI.Xaml.Controls.Grid.SetColumn(border, 0);
            Windows.UI.Xaml.Controls.Grid.SetRow(border, 0);
            descrizione = new TextBlock { FontFamily = footerFont, FontSize = fontsize, Text = "Descrizione dei servizi inclusi", HorizontalTextAlignment = TextAlignment.Left };
            border = new Border { Child = descrizione, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridlotti.Children.Add(border);
            Windows.UI.Xaml.Controls.Grid.SetColumn(border, 1);
            Windows.UI.Xaml.Controls.Grid.SetRow(border, 0);
            // With showq false, Prezzo lands in column 2 and %IVA in column 3, matching four
            // columns; with showq true they land in 3 and 4, matching five.
            int col = 2;
            if (showq)
            {
                descrizione = new TextBlock { FontFamily = footerFont, FontSize = fontsize, Text = "Quantità", HorizontalTextAlignment = TextAlignment.Left };
                border = new Border { Child = descrizione, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(border);
                Windows.UI.Xaml.Controls.Grid.SetColumn(border, col++);
                Windows.UI.Xaml.Controls.Grid.SetRow(border, 0);
            }

            descrizione = new TextBlock { FontFamily = footerFont, FontSize = fontsize, Text = "Prezzo", HorizontalTextAlignment = TextAlignment.Left };
            border = new Border { Child = descrizione, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 0, 1) };
            gridlotti.Children.Add(border);
            Windows.UI.Xaml.Controls.Grid.SetColumn(border, col++);
            Windows.UI.Xaml.Controls.Grid.SetRow(border, 0);

            descrizione = new TextBlock { FontFamily = footerFont, FontSize = fontsize, Text = "%IVA", HorizontalTextAlignment = TextAlignment.Left };
            // Only this last cell draws a right edge, which closes the outline of the row.
            border = new Border { Child = descrizione, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness(1, 1, 1, 1) };
            gridlotti.Children.Add(border);
            Windows.UI.Xaml.Controls.Grid.SetColumn(border, col);
            Windows.UI.Xaml.Controls.Grid.SetRow(border, 0);
        }
    }
}
