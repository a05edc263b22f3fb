/*
 * Builds the printed row for one lot of an incoming document by placing a bordered TextBlock in
 * each column of a caller-supplied Grid. AddLotto first appends an Auto-height row definition and
 * then places every cell at row index riga, so the caller must keep riga in step with the rows
 * already in the grid. The lot Id "ddt" gets a single bold cell across every column. Service
 * documents fill seven columns (0 to 6). All other documents fill fourteen columns (0 to 13) and
 * look up the lot's product in AppManager.Prodotti to print its unit of measure.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Linq;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// Appends one row to gridlotti and fills it from lotto, using doc only for its Causale and
        /// IsServizio flags. colorebold paints the vertical cell borders and sfondo the cell
        /// backgrounds. piccolo lowers the font from 10 to 8. Top and bottom border thickness is
        /// always 0, so no horizontal lines are drawn here. Nothing is returned; the effect is the
        /// new children added to gridlotti.Children.
        /// </summary>
        internal static void AddLotto(DocumentoIngresso doc, Lotto lotto, Grid gridlotti, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo, bool piccolo = false)
        {
            // Auto height lets the row grow to its tallest cell, which matters for the wrapping
            // description cells. Every call adds exactly one row, whichever branch runs.
            gridlotti.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // Font size shared by every TextBlock in the row: 10 normally, 8 when piccolo is true.
            double dimensione = 10;
            if (piccolo)
                dimensione = 8;

            // Padding applied on all four sides of every cell, so text sits 3 units away from the
            // vertical separator lines.
            var margindim = 3;
            // Exact, case-sensitive string comparison. A null or differently cased Id falls
            // through to the normal layouts below.
            if (lotto.Id == "ddt")
            {
                // In this branch only CodiceImballo is printed, in bold. No other lot field is
                // read.
                var testoart = new TextBlock()
                {
                    FontSize = dimensione,
                    Text = lotto.CodiceImballo,
                    HorizontalTextAlignment = TextAlignment.Left,
                    FontWeight = Windows.UI.Text.FontWeights.Bold,
                };

                // Because this is the only cell in the row, it draws both its left and right edge
                // to close the row on both sides.
                var border = new Border()
                {
                    Child = testoart,
                    BorderBrush = colorebold,
                    BorderThickness = new Thickness(1, 0, 1, 0),
                    Padding = new Thickness(margindim, margindim, margindim, margindim),
                    Background = sfondo
                };

                gridlotti.Children.Add(border);
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, riga);

                // The span equals the number of columns defined at the moment of the call, so the
                // caller must add the column definitions before adding lots. With 14 columns the
                // cell covers columns 0 to 13.
                Grid.SetColumnSpan(border, gridlotti.ColumnDefinitions.Count());

            }
            else
            {
                // The default font is used unless the causale is CLDAcquisto, which switches every
                // cell of the row to Arial. The choice is made once and shared by both layouts
                // below.
                var fontfamily = FontFamily.XamlAutoFontFamily;

                if (doc.Causale == CausaleDocumentoIngresso.CLDAcquisto)
                {
                    fontfamily = new FontFamily("Arial");
                }

                // Service layout uses seven columns, 0 to 6. Each cell draws only its left border,
                // so neighbouring cells share one separator line, and the last cell also draws the
                // right edge.
                if (doc.IsServizio)
                {
                    #region RIGA 1

                    //COD ARTICOLO
                    var testoart = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.CodiceArticolo,
                        HorizontalTextAlignment = TextAlignment.Left,
                    };

                    // Left border only. The separator between column 0 and column 1 comes from the
                    // next cell's left edge.
                    var border = new Border()
                    {
                        Child = testoart,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 0);
                    Grid.SetRow(border, riga);

                    //DESCRIZIONE ART
                    var testodesc = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Descrizione,
                        HorizontalTextAlignment = TextAlignment.Left,
                        TextWrapping = TextWrapping.WrapWholeWords
                    };

                    // The description wraps on whole words, which is what makes the Auto-height
                    // row taller for long texts.
                    border = new Border()
                    {
                        Child = testodesc,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 1);
                    Grid.SetRow(border, riga);

                    //ID
                    var testoid = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Id ?? "",
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // A null Id prints as an empty cell rather than passing null to Text.
                    border = new Border()
                    {
                        Child = testoid,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 2);
                    Grid.SetRow(border, riga);

                    //COLLI (IN TESTO E' CHIAMATO "EU")
                    var testocolli = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Colli.ToString(),
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // Colli is printed with its default ToString formatting.
                    border = new Border()
                    {
                        Child = testocolli,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 3);
                    Grid.SetRow(border, riga);

                    //Prezzo
                    var testoprezzo = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Prezzo.ToString("c"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // The "c" format prints Prezzo as currency in the current culture's format.
                    border = new Border()
                    {
                        Child = testoprezzo,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 4);
                    Grid.SetRow(border, riga);

                    //Importo da evadere
                    var testoimporto = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.QuantoDisponibile.ToString("c"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // In this layout QuantoDisponibile is printed as currency. The goods layout
                    // below prints the same value as a plain number.
                    border = new Border()
                    {
                        Child = testoimporto,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 5);
                    Grid.SetRow(border, riga);

                    //[IdOperazione]
                    var testoidoper = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.IdOperazione,
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // As the last service column, this cell draws both left and right borders,
                    // closing the row on the right.
                    border = new Border()
                    {
                        Child = testoidoper,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 1, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 6);
                    Grid.SetRow(border, riga);

                    #endregion
                }
                else
                {
                    // Linear search over the loaded products for the first whose Codice equals the
                    // lot's CodiceArticolo. If none matches, prodotto stays null and the
                    // unit-of-measure cell prints empty. The search runs once per lot printed.
                    var prodotto = AppManager.Prodotti.Items.FirstOrDefault(o => o.Codice == lotto.CodiceArticolo);

                    #region RIGA 1

                    //COD ARTICOLO
                    var testoart = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.CodiceArticolo,
                        HorizontalTextAlignment = TextAlignment.Left,
                    };

                    // Goods layout starts here with columns 0 to 13. All cells draw only a left
                    // border, except the Colli cell (column 12) under CLDAcquisto and the IVA cell
                    // (column 13).
                    var border = new Border()
                    {
                        Child = testoart,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 0);
                    Grid.SetRow(border, riga);

                    //DESCRIZIONE ARTICOLO
                    var testodesc = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.DescArticolo,
                        HorizontalTextAlignment = TextAlignment.Left,
                        TextWrapping = TextWrapping.WrapWholeWords
                    };

                    // Unlike the service layout, which shows lotto.Descrizione, this layout shows
                    // DescArticolo. The text wraps on whole words.
                    border = new Border()
                    {
                        Child = testodesc,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 1);
                    Grid.SetRow(border, riga);

                    //CALIBRO
                    var testocalibro = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Calibro ?? "",
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // A null Calibro prints as an empty cell. Categoria and Origine below use the
                    // same fallback.
                    border = new Border()
                    {
                        Child = testocalibro,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 2);
                    Grid.SetRow(border, riga);

                    //CATEGORIA
                    var testoimb = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Categoria ?? "",
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    border = new Border()
                    {
                        Child = testoimb,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 3);
                    Grid.SetRow(border, riga);

                    //PROVENIENZA 
                    var testoorigine = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Origine ?? "",
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    border = new Border()
                    {
                        Child = testoorigine,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 4);
                    Grid.SetRow(border, riga);

                    //CODICE LOTTO
                    var testolotto = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.BarCode,
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // The lot code column shows BarCode as it is, with no null fallback.
                    border = new Border()
                    {
                        Child = testolotto,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 5);
                    Grid.SetRow(border, riga);

                    //UNITA DI MISURA
                    var testoum = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = prodotto?.UM ?? "",
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // prodotto?.UM ?? "" covers both cases: no matching product, and a product
                    // whose UM is null.
                    border = new Border()
                    {
                        Child = testoum,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 6);
                    Grid.SetRow(border, riga);

                    //PESO IN KG
                    var testopesata = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Pesata.ToString(),
                        HorizontalTextAlignment = TextAlignment.Right,
                    };

                    // Weight values are right-aligned, like the other numeric columns up to
                    // Imponibile, so the digits line up.
                    border = new Border()
                    {
                        Child = testopesata,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 7);
                    Grid.SetRow(border, riga);

                    //TARA LORDA
                    var testotara = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = ((decimal)lotto.Colli * lotto.Tara).ToString(),
                        HorizontalTextAlignment = TextAlignment.Right,
                    };

                    // Gross tare is derived here rather than read from the lot: Colli converted to
                    // decimal and multiplied by the per-package Tara. For example, 12 colli with a
                    // Tara of 2 print 24. It is shown as a plain number, not currency.
                    border = new Border()
                    {
                        Child = testotara,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 8);
                    Grid.SetRow(border, riga);

                    //Importo da evadere
                    var testoimporto = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.QuantoDisponibile.ToString(),
                        HorizontalTextAlignment = TextAlignment.Right,
                    };

                    // The same QuantoDisponibile value that the service layout shows as currency
                    // is printed here with its default ToString.
                    border = new Border()
                    {
                        Child = testoimporto,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 9);
                    Grid.SetRow(border, riga);

                    //COSTO IN VALUTA
                    var testocosto = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Costo.ToString("c"),
                        HorizontalTextAlignment = TextAlignment.Right,
                    };

                    // Costo and Imponibile are formatted with "c", so they show the current
                    // culture's currency format.
                    border = new Border()
                    {
                        Child = testocosto,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 10);
                    Grid.SetRow(border, riga);

                    //IMPONIBILE
                    var testoimponibile = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Imponibile.ToString("c"),
                        HorizontalTextAlignment = TextAlignment.Right,
                    };

                    border = new Border()
                    {
                        Child = testoimponibile,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 11);
                    Grid.SetRow(border, riga);

                    //COLLI
                    var testocolli = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.Colli.ToString(),
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // Under CLDAcquisto the Colli cell also draws its right edge; for other
                    // causali it draws only the left edge like its neighbours. The font of the
                    // whole row is switched by the same causale check.
                    border = new Border()
                    {
                        Child = testocolli,
                        BorderBrush = colorebold,
                        BorderThickness = doc.Causale == CausaleDocumentoIngresso.CLDAcquisto ? new Thickness(1, 0, 1, 0) : new Thickness(1, 0, 0, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 12);
                    Grid.SetRow(border, riga);

                    //IVA
                    var testoiva = new TextBlock()
                    {
                        FontFamily = fontfamily,
                        FontSize = dimensione,
                        Text = lotto.CodiceIVA.Codice,
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // CodiceIVA is dereferenced without a null check, so every goods lot reaching
                    // this point needs a CodiceIVA. This cell always draws both edges and closes
                    // the row on the right.
                    border = new Border()
                    {
                        Child = testoiva,
                        BorderBrush = colorebold,
                        BorderThickness = new Thickness(1, 0, 1, 0),
                        Padding = new Thickness(margindim, margindim, margindim, margindim),
                        Background = sfondo
                    };

                    // Column 13 is the last index used, so a grid printing goods lots needs
                    // fourteen column definitions. The service layout needs seven.
                    gridlotti.Children.Add(border);
                    Grid.SetColumn(border, 13);
                    Grid.SetRow(border, riga);
                }
                #endregion
            }
        }
    }
}
