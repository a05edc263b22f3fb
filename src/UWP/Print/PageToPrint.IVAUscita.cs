/*
 * Builds the VAT summary block for a printed outgoing document and returns it as a standalone
 * Grid. When AppManager.Forfettario is set, it returns a borderless one-cell grid that holds an
 * exemption notice, plus a stamp duty line when the document has a Marca. Otherwise it builds a
 * bordered four-column table with a shaded header row. Ordinario clients then get one row per VAT
 * summary entry, a divider and a totals row; NonImponibileArt41 clients get a single spanning
 * notice; other regimes get no body rows. A star-height filler row closes the table, and nothing
 * is shared beyond the AppManager flag it reads.
 */
using FatturaElettronica.Ordinaria;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using System.Collections.Generic;
using System.Linq;
using Windows.Graphics.Printing;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MTextAlignment = Windows.UI.Xaml.TextAlignment;
using MThickness = Windows.UI.Xaml.Thickness;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        /// <summary>
        /// colorebold draws the outer border, the header rules and the divider line, while sfondo
        /// is used only as the header background; the grid is returned unattached for the caller to
        /// place.
        /// </summary>
        private static Grid GetIVA(DocumentoUscita doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // Only the brush is set here; BorderThickness is assigned after the Forfettario
            // branch, so the Forfettario grid shows no visible border.
            Grid grdIVA = new Grid { BorderBrush = colorebold };
            double fontsize = 10;

#pragma warning disable CS0618 // Il tipo o il membro è obsoleto
            // Every later assignment creates a fresh TextBlock after the previous one has been
            // added to the grid, so this variable only holds the cell currently being built.
            TextBlock txt;
#pragma warning restore CS0618 // Il tipo o il membro è obsoleto
            Border brd;

            if (AppManager.Forfettario)
            {
                // The notice sentences are joined with carriage returns, and the TextBlock below
                // wraps them to the column width.
                string forfettario = "Operazione in franchigia da IVA ai sensi della Legge 190 del 23 dicembre 2014 art.1 commi da 54 a 89.\r" +
                    "Operazione effettuata ai sensi dell'art. 1, commi da 54 a 89 della Legge n. 190/2014 - Regime forfettario.\r" +
                    " il compenso non è soggetto a ritenute d'acconto ai sensi della legge 190 del 23 dicembre 2014 art. 1 comma 67.";
                // The stamp duty sentence is added only when Marca is neither null nor empty, and
                // the Marca value is printed as its ID.
                if (!string.IsNullOrEmpty(doc.Marca))
                    forfettario += string.Format("\rImposta di bollo assolta sull'originale. ID {0}.", doc.Marca);

                // One star column and one auto row, so the grid's height follows the wrapped
                // notice text.
                grdIVA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                TextBlock txtForfettario = new TextBlock
                {
                    FontSize = fontsize,
                    Text = forfettario,
                    HorizontalTextAlignment = MTextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
                grdIVA.Children.Add(txtForfettario);
                Grid.SetColumn(txtForfettario, 0);
                Grid.SetRow(txtForfettario, 0);

                // Returning here skips the border, the header and every regime-specific row.
                return grdIVA;
            }

            grdIVA.BorderThickness = new MThickness(1, 1, 1, 1);

            // Four equal star columns in header order: code, taxable amount, rate, tax.
            grdIVA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grdIVA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grdIVA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grdIVA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            txt = new TextBlock
            {
                FontSize = fontsize,
                Text = "Cod. IVA",
                HorizontalTextAlignment = MTextAlignment.Center
            };
            // Each header label is wrapped in a Border so it gets the sfondo background and a
            // 1-unit bottom rule that separates it from the body.
            brd = new Border
            {
                Child = txt,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new MThickness(0, 0, 0, 1),
            };
            grdIVA.Children.Add(brd);
            Grid.SetColumn(brd, 0);
            Grid.SetRow(brd, 0);

            txt = new TextBlock
            {
                FontSize = fontsize,
                Text = "Imponibile",
                HorizontalTextAlignment = MTextAlignment.Center
            };
            brd = new Border
            {
                Child = txt,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new MThickness(0, 0, 0, 1),
            };
            grdIVA.Children.Add(brd);
            Grid.SetColumn(brd, 1);
            Grid.SetRow(brd, 0);


            txt = new TextBlock
            {
                FontSize = fontsize,
                Text = "% iVA",
                HorizontalTextAlignment = MTextAlignment.Center
            };
            brd = new Border
            {
                Child = txt,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new MThickness(0, 0, 0, 1),
            };
            grdIVA.Children.Add(brd);
            Grid.SetColumn(brd, 2);
            Grid.SetRow(brd, 0);


            txt = new TextBlock
            {
                FontSize = fontsize,
                Text = "Imposta",
                HorizontalTextAlignment = MTextAlignment.Center
            };
            brd = new Border
            {
                Child = txt,
                Background = sfondo,
                BorderBrush = colorebold,
                BorderThickness = new MThickness(0, 0, 0, 1),
            };
            grdIVA.Children.Add(brd);
            Grid.SetColumn(brd, 3);
            Grid.SetRow(brd, 0);


            // rowcount is the next free row index, and row 0 is already the header; each branch
            // adds a RowDefinition before placing cells at rowcount.
            int rowcount = 1;
            // Reads doc.Cliente, so the document needs a client before this runs; regimes other
            // than the two tested here add no body rows.
            if (doc.Cliente.RegimeFiscale == RegimeFiscale.Ordinario)
            {
                // If the list is empty, no detail rows are added: the divider lands on row 1 and
                // the totals on row 2, both sums printing zero.
                List<RiepilogoIVA> lst = doc.GetDettaglioIVA();
                foreach (var item in lst)
                {


                    // One auto-height row per summary entry; the cells carry 5/3 padding, which
                    // the totals row does not.
                    grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    txt = new TextBlock
                    {
                        FontSize = fontsize,
                        Text = item.Codice,
                        HorizontalTextAlignment = MTextAlignment.Center,
                        Padding = new MThickness(5, 3, 5, 3)
                    };
                    grdIVA.Children.Add(txt);
                    Grid.SetColumn(txt, 0);
                    Grid.SetRow(txt, rowcount);


                    // The "c" format prints the amount in the current culture's currency style.
                    txt = new TextBlock
                    {
                        FontSize = fontsize,
                        Text = string.Format("{0:c}", item.Imponibile),
                        HorizontalTextAlignment = MTextAlignment.Right,
                        Padding = new MThickness(5, 3, 5, 3)
                    };
                    grdIVA.Children.Add(txt);
                    Grid.SetColumn(txt, 1);
                    Grid.SetRow(txt, rowcount);

                    // The rate is printed with default formatting and no percent sign; the header
                    // text carries the symbol.
                    txt = new TextBlock
                    {
                        FontSize = fontsize,
                        Text = string.Format("{0}", item.Percentuale),
                        HorizontalTextAlignment = MTextAlignment.Right,
                        Padding = new MThickness(5, 3, 5, 3)
                    };
                    grdIVA.Children.Add(txt);
                    Grid.SetColumn(txt, 2);
                    Grid.SetRow(txt, rowcount);


                    txt = new TextBlock
                    {
                        FontSize = fontsize,
                        Text = string.Format("{0:c}", item.IVA),
                        HorizontalTextAlignment = MTextAlignment.Right,
                        Padding = new MThickness(5, 3, 5, 3)
                    };
                    grdIVA.Children.Add(txt);
                    Grid.SetColumn(txt, 3);
                    Grid.SetRow(txt, rowcount);

                    // Example: two entries fill rows 1 and 2 and leave rowcount at 3, so the
                    // divider goes on row 3 and the totals on row 4.
                    rowcount += 1;

                }

                grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // The divider is a 1-unit-high Border filled with colorebold, spanning all four
                // columns and inset 10 units on each side.
                brd = new Border
                {
                    Background = colorebold,
                    MinHeight = 1,
                    MaxHeight = 1,
                    Margin = new MThickness(10, 0, 10, 0)
                };
                grdIVA.Children.Add(brd);
                Grid.SetColumn(brd, 0);
                Grid.SetRow(brd, rowcount);
                Grid.SetColumnSpan(brd, 4);

                rowcount += 1;

                grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                txt = new TextBlock
                {
                    FontSize = fontsize,
                    Text = "Totale imposte",
                    HorizontalTextAlignment = MTextAlignment.Center,
                };
                grdIVA.Children.Add(txt);
                Grid.SetColumn(txt, 0);
                Grid.SetRow(txt, rowcount);


                // The totals are recomputed from the same list, so they always match the detail
                // rows printed above.
                txt = new TextBlock
                {
                    FontSize = fontsize,
                    Text = string.Format("{0:c}", lst.Sum(o => o.Imponibile)),
                    HorizontalTextAlignment = MTextAlignment.Right
                };
                grdIVA.Children.Add(txt);
                Grid.SetColumn(txt, 1);
                Grid.SetRow(txt, rowcount);

                // A blank space fills the rate column, since a rate total has no meaning.
                txt = new TextBlock
                {
                    FontSize = fontsize,
                    Text = " ",
                    HorizontalTextAlignment = MTextAlignment.Right
                };
                grdIVA.Children.Add(txt);
                Grid.SetColumn(txt, 2);
                Grid.SetRow(txt, rowcount);


                txt = new TextBlock
                {
                    FontSize = fontsize,
                    Text = string.Format("{0:c}", lst.Sum(o => o.IVA)),
                    HorizontalTextAlignment = MTextAlignment.Right
                };
                grdIVA.Children.Add(txt);
                Grid.SetColumn(txt, 3);
                Grid.SetRow(txt, rowcount);
            }
            else if (doc.Cliente.RegimeFiscale == RegimeFiscale.NonImponibileArt41)
            {
                // A single row at index 1 replaces the whole detail table, with the notice
                // spanning all four columns.
                grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                txt = new TextBlock
                {
                    FontSize = fontsize,
                    Text = "NON IMPONIBILE ART.41 DL 331/93 C.1 L.A.",
                    HorizontalTextAlignment = MTextAlignment.Center,
                    Padding = new MThickness(5, 3, 5, 3)
                };
                grdIVA.Children.Add(txt);
                Grid.SetColumn(txt, 0);
                Grid.SetRow(txt, rowcount);
                Grid.SetColumnSpan(txt, 4);
            }


            // A trailing star-height row lets the table take up any extra height the caller gives
            // it; the blank filler is placed at the current rowcount.
            grdIVA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            txt = new TextBlock
            {
                FontSize = fontsize,
                Text = " ",
                HorizontalTextAlignment = MTextAlignment.Right
            };
            grdIVA.Children.Add(txt);
            Grid.SetColumn(txt, 0);
            Grid.SetRow(txt, rowcount);

            return grdIVA;
        }


    }
}
