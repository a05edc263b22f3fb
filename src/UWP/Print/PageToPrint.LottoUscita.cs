/*
 * Builds one printed table row for a line of an outgoing document, adding bordered text cells to a
 * Grid the caller supplies. AddLotto chooses between three layouts. A lot whose Id is "ddt"
 * becomes one bold cell spanning every column. A service document gets seven cells in columns 0 to
 * 6. Any other line gets fourteen product cells in columns 0 to 13, and its unit of measure comes
 * from the shared product list in AppManager. The caller owns the grid and its column definitions;
 * each call appends one Auto row and places its cells at row riga.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Linq;
using Windows.UI.Popups;
using Windows.ApplicationModel.Contacts;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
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
        /// Appends one row for lotto to gridlotti. colorebold paints the cell borders, sfondo
        /// paints every cell background, and piccolo shrinks the text. Cells are laid out left to
        /// right, one Border per column. Each Border has only a left edge, and the last cell also
        /// has a right edge, so the vertical lines form a continuous grid. The method returns
        /// nothing; its result is the Grid.SetRow/SetColumn values stored on the borders it adds.
        /// </summary>
        internal static void AddLotto(DocumentoUscita doc, LottoOrdinato lotto, Grid gridlotti, int riga,
            SolidColorBrush colorebold, SolidColorBrush sfondo, bool piccolo = false)
        {
            // Every branch starts by adding exactly one Auto-height row, so the row grows to fit
            // wrapped descriptions. The cells only land in this new row when riga equals its
            // index, for example riga 3 after three earlier rows 0 to 2.
            gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Font size is 10, or 8 when piccolo is true; every cell in the row uses the same
            // size.
            double fontSize = 10;
            if (piccolo)
                fontSize = 8;

            // Uniform 3-pixel inner spacing, applied to all four sides of every cell.
            int padding = 3;

            // tb and bordo are reused for each cell in turn. Each assignment creates new objects,
            // so earlier cells already added to the grid are not affected.
            TextBlock tb;
            Border bordo;

            // An Id of "ddt" marks a heading line rather than a goods line. Only its Description
            // is shown, in bold, inside a border with left and right edges. This branch runs
            // before the font family is chosen, so the heading always uses the default font, even
            // for CLD documents.
            if (lotto.Id == "ddt")
            {
                tb = new TextBlock
                {
                    FontSize = fontSize,
                    Text = lotto.Description,
                    HorizontalTextAlignment = TextAlignment.Left,
                    FontWeight = FontWeights.Bold,
                };
                bordo = new Border
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 1, 0),
                    Padding = new Thickness(padding, padding, padding, padding),
                    Background = sfondo
                };
                gridlotti.Children.Add(bordo);
                Grid.SetColumn(bordo, 0);
                Grid.SetRow(bordo, riga);
                // The span is read from the grid's column count at call time, so the caller must
                // define all columns before adding this row. The early return keeps any other cell
                // from being placed on this row.
                Grid.SetColumnSpan(bordo, gridlotti.ColumnDefinitions.Count);
                return;
            }

            // CLD documents print in Arial; every other causale keeps the automatic XAML font
            // family.
            var fontFamily = FontFamily.XamlAutoFontFamily;
            if (doc.Causale == CausaleDocumentoUscita.CLD)
            {
                fontFamily = new FontFamily("Arial");
            }

            // Service documents use a seven-column layout: Text, Description, Id and NumeroColli,
            // then three columns whose content depends on the causale. The branch ends with its
            // own return, so the product lookup below never runs for service lines.
            if (doc.IsServizio)
            {
                tb = new TextBlock
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    Text = lotto.Text,
                    HorizontalTextAlignment = TextAlignment.Left
                };
                bordo = new Border
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 0, 0),
                    Padding = new Thickness(padding, padding, padding, padding),
                    Background = sfondo
                };
                gridlotti.Children.Add(bordo);
                Grid.SetColumn(bordo, 0);
                Grid.SetRow(bordo, riga);

                // Description is the only column in this layout that wraps, at whole words. A long
                // description makes the Auto row taller, and the other cells in the row stretch
                // with it.
                tb = new TextBlock
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    Text = lotto.Description,
                    HorizontalTextAlignment = TextAlignment.Left,
                    TextWrapping = TextWrapping.WrapWholeWords
                };
                bordo = new Border
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 0, 0),
                    Padding = new Thickness(padding, padding, padding, padding),
                    Background = sfondo
                };
                gridlotti.Children.Add(bordo);
                Grid.SetColumn(bordo, 1);
                Grid.SetRow(bordo, riga);

                // A null Id prints as an empty cell instead of leaving the column without text.
                tb = new TextBlock
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    Text = lotto.Id ?? "",
                    HorizontalTextAlignment = TextAlignment.Center
                };
                bordo = new Border
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 0, 0),
                    Padding = new Thickness(padding, padding, padding, padding),
                    Background = sfondo
                };
                gridlotti.Children.Add(bordo);
                Grid.SetColumn(bordo, 2);
                Grid.SetRow(bordo, riga);

                // NumeroColli is printed with its default ToString, with no number format,
                // centred.
                tb = new TextBlock
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    Text = lotto.NumeroColli.ToString(),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                bordo = new Border
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 0, 0),
                    Padding = new Thickness(padding, padding, padding, padding),
                    Background = sfondo
                };
                gridlotti.Children.Add(bordo);
                Grid.SetColumn(bordo, 3);
                Grid.SetRow(bordo, riga);

                // For any causale other than DDT, columns 4 to 6 show Prezzo, Netto and
                // IdOperazione. For DDT the same three columns are still created but left blank.
                // This keeps the borders and background continuous, and column 6 still closes the
                // row with a right edge.
                if (doc.Causale != CausaleDocumentoUscita.DDT)
                {
                    // The "c" format uses the current culture's currency symbol and decimals. For
                    // example, 12.5 prints as "€ 12,50" under an Italian culture.
                    tb = new TextBlock
                    {
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        Text = lotto.Prezzo.ToString("c"),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    bordo = new Border
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(padding, padding, padding, padding),
                        Background = sfondo
                    };
                    gridlotti.Children.Add(bordo);
                    Grid.SetColumn(bordo, 4);
                    Grid.SetRow(bordo, riga);

                    tb = new TextBlock
                    {
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        Text = lotto.Netto.ToString("c"),
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    bordo = new Border
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(padding, padding, padding, padding),
                        Background = sfondo
                    };
                    gridlotti.Children.Add(bordo);
                    Grid.SetColumn(bordo, 5);
                    Grid.SetRow(bordo, riga);

                    tb = new TextBlock
                    {
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        Text = lotto.IdOperazione,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    // IdOperazione is the last service column, so its border also draws the right
                    // edge that closes the table.
                    bordo = new Border
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 1, 0),
                        Padding = new Thickness(padding, padding, padding, padding),
                        Background = sfondo
                    };
                    gridlotti.Children.Add(bordo);
                    Grid.SetColumn(bordo, 6);
                    Grid.SetRow(bordo, riga);
                }
                else
                {
                    // Blank placeholder for the price column in DDT service rows. It keeps the
                    // same border and background as a filled cell, so the printed grid has no
                    // gaps.
                    tb = new TextBlock
                    {
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        Text = "",
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    bordo = new Border
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(padding, padding, padding, padding),
                        Background = sfondo
                    };
                    gridlotti.Children.Add(bordo);
                    Grid.SetColumn(bordo, 4);
                    Grid.SetRow(bordo, riga);

                    tb = new TextBlock
                    {
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        Text = "",
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    bordo = new Border
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(padding, padding, padding, padding),
                        Background = sfondo
                    };
                    gridlotti.Children.Add(bordo);
                    Grid.SetColumn(bordo, 5);
                    Grid.SetRow(bordo, riga);

                    tb = new TextBlock
                    {
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        Text = "",
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    // The last blank placeholder keeps the right edge, matching the closing cell
                    // of the non-DDT branch.
                    bordo = new Border
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 1, 0),
                        Padding = new Thickness(padding, padding, padding, padding),
                        Background = sfondo
                    };
                    gridlotti.Children.Add(bordo);
                    Grid.SetColumn(bordo, 6);
                    Grid.SetRow(bordo, riga);
                }

                // The service layout is finished; the product layout below applies only when the
                // document is not a service.
                return;
            }

            // Finds the catalogue product whose Codice matches the lot's CodiceArticolo.
            // FirstOrDefault yields null when no product matches, and the UM cell then falls back
            // to an empty string. lotto.Lotto is read without a null check from here on, so
            // product rows need it set.
            var art = AppManager.Prodotti.Items.FirstOrDefault(prod => prod.Codice == lotto.Lotto.CodiceArticolo);

            // The product layout fills fourteen columns, 0 to 13, in a fixed order. The caller's
            // column definitions and header must follow the same order.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.CodiceArticolo,
                HorizontalTextAlignment = TextAlignment.Left
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 0);
            Grid.SetRow(bordo, riga);

            // The article description is the only wrapping column in this layout. It has the same
            // effect on row height as in the service layout.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.DescArticolo,
                HorizontalTextAlignment = TextAlignment.Left,
                TextWrapping = TextWrapping.WrapWholeWords
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 1);
            Grid.SetRow(bordo, riga);

            // Calibro, Categoria and Origine each fall back to an empty string when null, so the
            // cell still appears with its border.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.Calibro ?? "",
                HorizontalTextAlignment = TextAlignment.Center
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 2);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.Categoria ?? "",
                HorizontalTextAlignment = TextAlignment.Center
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 3);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.Origine ?? "",
                HorizontalTextAlignment = TextAlignment.Center
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 4);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.BarCode,
                HorizontalTextAlignment = TextAlignment.Center
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 5);
            Grid.SetRow(bordo, riga);

            // The unit of measure comes from the catalogue product, not from the lot. It is empty
            // when the lookup above found nothing or when the product has no UM.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = art ?.UM ?? "",
                HorizontalTextAlignment = TextAlignment.Center
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 6);
            Grid.SetRow(bordo, riga);

            // Lordo, Tara and Netto are right-aligned so their digits line up down the column.
            // They use the default ToString with no fixed decimals, so 10 and 10.25 print as "10"
            // and "10.25" under an English culture. Lordo and Netto come from lotto, while Tara
            // comes from lotto.Lotto.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lordo.ToString(),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 7);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.Tara.ToString(),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 8);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Netto.ToString(),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 9);
            Grid.SetRow(bordo, riga);

            // Prezzo and Imponibile use the culture's currency format, like the service price
            // column.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Prezzo.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 10);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Imponibile.ToString("c"),
                HorizontalTextAlignment = TextAlignment.Right
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 11);
            Grid.SetRow(bordo, riga);

            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.NumeroColli.ToString(),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // For CLD documents the NumeroColli cell also draws a right edge, so column 12 closes
            // the row. Column 13 is still added after it with its own right edge. For every other
            // causale, column 13 alone closes the row.
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = doc.Causale == CausaleDocumentoUscita.CLD ? new Thickness(1, 0, 1, 0) : new Thickness(1, 0, 0, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 12);
            Grid.SetRow(bordo, riga);

            // CodiceIVA is dereferenced without a null check, so every product lot needs a VAT
            // code. Its Codice is printed centred in the final column, which carries the closing
            // right border.
            tb = new TextBlock
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = lotto.Lotto.CodiceIVA.Codice,
                HorizontalTextAlignment = TextAlignment.Center
            };
            bordo = new Border
            {
                Child = tb,
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, 1, 0),
                Padding = new Thickness(padding, padding, padding, padding),
                Background = sfondo
            };
            gridlotti.Children.Add(bordo);
            Grid.SetColumn(bordo, 13);
            Grid.SetRow(bordo, riga);
        }
    }
}
