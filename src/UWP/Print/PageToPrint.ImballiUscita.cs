/*
 * Builds the bordered table of deposit packaging that is printed on an outgoing document.
 * GetImballi lays out a seven-column grid with three header rows. It then adds one row per
 * packaging line whose causale is ResoConCauzione, one row per returned packaging line whose code
 * none of those lines consumed, and a final filler row. For each data row it reads the packaging
 * balance history from AppManager.Saldi, narrowed by two values computed beforehand by ridocs and
 * ridoc, and shows the previous and current balance, the quantities and the deposit amounts. The
 * grid is returned unattached, and the caller places it on the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using MelleZo.Models.Prodotti;
using MelleZo.Models.Documenti;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Windows.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Returns a new Grid. colorebold is used for the outer frame and for every divider line,
        /// and sfondo only as the background of the header cells. The document's Imballi and
        /// ImballiResi are only read, because the list that items are later removed from is a
        /// ToList copy.
        /// </summary>
        static Grid GetImballi(DocumentoUscita doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            // The outer frame is one unit thick on every side. The inner dividers are drawn by the
            // left borders of individual cells.
            Grid impa = new Grid();
            impa.BorderBrush = colorebold;
            impa.BorderThickness = new Windows.UI.Xaml.Thickness() { Bottom = 1, Top = 1, Left = 1, Right = 1 };
            // The seven columns are weighted 2,1,1,1,1,1,1, so column 0 gets 2/8 of the width. At
            // 800 pixels it gets 200, and columns 1 to 6 get 100 each.
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(2, GridUnitType.Star) });
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            impa.ColumnDefinitions.Add(new Windows.UI.Xaml.Controls.ColumnDefinition() { Width = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            // Every text block in the table uses this size, so changing it here resizes the whole
            // table.
            double tfont = 8;
            // Row 0 holds the title, which spans all seven columns. Only a bottom rule separates
            // it from the column headings.
            impa.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, GridUnitType.Auto) });
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "SITUAZIONE IMBALLI A RENDERE CAUZIONATI", HorizontalTextAlignment =  Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness() { Bottom = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, 0);
                Grid.SetColumnSpan(bo, 7);
            }
            // Row 1 groups the six numeric columns in pairs: Saldo spans columns 1-2, Da rendere
            // spans 3-4 and Cauzione spans 5-6. Each pair opens with a left rule, and Descrizione
            // sits alone in column 0.
            impa.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, GridUnitType.Auto) });
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "Descrizione", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, 1);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "Saldo", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold, BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 1);
                Grid.SetRow(bo, 1);
                Grid.SetColumnSpan(bo, 2);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "Da rendere", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 3);
                Grid.SetRow(bo, 1);
                Grid.SetColumnSpan(bo, 2); ;
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "Cauzione", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 5);
                Grid.SetRow(bo, 1);
                Grid.SetColumnSpan(bo, 2); ;
            }
            // Row 2 holds one sub-heading per column. Only columns 1, 3 and 5 carry a left rule,
            // so the vertical lines match the pairing set up in row 1.
            impa.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, GridUnitType.Auto) });
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "imballo o cassa", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,               
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, 2);
            }
            {
                // In the data rows, prec. and attuale are filled from sal1 and sal0, the previous
                // and current balance.
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "prec.", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 1);
                Grid.SetRow(bo, 2);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "attuale", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 2);
                Grid.SetRow(bo, 2);
            }
            {
                // prelev. and resi receive the package count taken on this document and the count
                // returned for the same code.
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "prelev.", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 3);
                Grid.SetRow(bo, 2);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "resi", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 4);
                Grid.SetRow(bo, 2);
            }
            {
                // imp. shows the unit deposit and tot. shows the net deposit amount for the row.
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "imp.", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 5);
                Grid.SetRow(bo, 2);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = "tot.", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    Background = sfondo,
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 6);
                Grid.SetRow(bo, 2);
            }
            // Data rows start after the three header rows. Only the last cell of each data row
            // advances row, so all seven cells of a line land on the same row index.
            int row = 3;
            // accresi keeps only the document's packaging lines with causale ResoConCauzione.
            // condiz is a separate list built from the returned lines and is reduced during the
            // first loop.
            List<ImballoUsato> accresi = doc.Imballi.Where(o => o.Causale == CausaleImballaggio.ResoConCauzione).ToList();
            List<ImballoUsato> condiz = doc.ImballiResi.ToList();
            Task t;
            // Each filter is a one-element array holding a not-equal condition on Causale, built
            // from an enum member name. The first uses
            // CausaleDocumentoIngresso.FatturaDifferitaAcquisto and the second uses
            // CausaleDocumentoUscita.FatturaDifferita.
            string[] filterQuery = new string[] { "Causale <> '" + CausaleDocumentoIngresso.FatturaDifferitaAcquisto.ToString() + "'" };
            string[] filterQuery2 = new string[] { "Causale <> '" + CausaleDocumentoUscita.FatturaDifferita.ToString() + "'" };
            // ridocs and ridoc both receive this fixed start date along with the two filters.
            DateTime dateInitial = new DateTime(2015, 1, 1);
            int? destinatarioId = null;
            // The delegate runs on a started Task, and Task.WaitAll blocks this method until it
            // completes. This guarantees destinatarioId is assigned before ridoc runs and before
            // the loops read it. If the delegate throws, WaitAll rethrows the exception wrapped in
            // an AggregateException and no table is returned.
            t = new Task(() => destinatarioId = ridocs(filterQuery, filterQuery2, dateInitial));
            t.Start();
            Task.WaitAll(new Task[] { t });
            int? docIdRif = null;
            // ridoc runs only after ridocs has finished, and docIdRif is read only after this
            // second wait.
            t = new Task(() => docIdRif = ridoc(filterQuery, filterQuery2, dateInitial));
            t.Start();
            Task.WaitAll(new Task[] { t });
            // The first loop adds one row per deposit-return line. Each row shows the balance
            // pair, the count taken on this document, the count returned for the same code and the
            // net deposit.
            foreach (ImballoUsato imb in accresi)
            {
                if (imb.Causale == CausaleImballaggio.ResoConCauzione)
                {
                    // The balance history is queried by customer, packaging code and document
                    // date, narrowed by the two values computed above. The query is repeated for
                    // every line, even when two lines share a code.
                    List<SaldoImballoItem> li = AppManager.Saldi.GetSaldoDettaglioImballi(doc.Cliente.Id, imb.CodiceImballo, doc.Data, destinatarioId, docIdRif);
                    // The entry for this document is the one with the same number, the same date
                    // and causale Normale. Its balance becomes the current value, and the entry
                    // just before it becomes the previous value. With balances [10, 14, 9] and a
                    // match at index 2, attuale shows 9 and prec. shows 14. A match at index 0
                    // gives n = -1 and leaves prec. blank.
                    var first = li.FirstOrDefault(o => o.NumeroDocumento == doc.Numero && o.Data == doc.Data && o.TipoDocumento == CausaleDocumentoUscita.Normale);
                    string sal0 = string.Empty;
                    string sal1 = string.Empty;
                    if (first != null)
                    {
                        sal0 = first.Saldo.ToString("n");
                        var n = li.IndexOf(first) - 1;
                        if (n < li.Count && n >= 0) sal1 = li[n].Saldo.ToString("n");
                    }
                    else
                    {
                        // When the document has no entry in the history, both columns show the
                        // balance of the first entry. An empty history leaves both columns blank.
                        if (li.Count > 0)
                        {
                            sal0 = li[0].Saldo.ToString("n");
                            sal1 = li[0].Saldo.ToString("n");
                        }
                    }
                    impa.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, GridUnitType.Auto) });
                    {
                        // Data cells have no background, unlike the headings. Cells in columns 1,
                        // 3 and 5 draw a left rule, and the others use an empty Thickness, which
                        // is zero on every side.
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = imb.Imballo.Descrizione, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                                BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 0);
                        Grid.SetRow(bo, row);
                    }
                    {
                        // sal1, the previous balance, goes under prec., and sal0 in the next cell
                        // goes under attuale.
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = sal1, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                            BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 1);
                        Grid.SetRow(bo, row);
                    }
                    {
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = sal0, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                                BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 2);
                        Grid.SetRow(bo, row);
                    }
                    {
                        // The "n" format prints the count with group separators and two decimals
                        // in the current culture, so 12 appears as 12.00 in an English culture.
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = imb.NumeroColli.ToString("n"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                            BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 3);
                        Grid.SetRow(bo, row);
                    }
                    // All returned lines with the same packaging code are summed. Their package
                    // counts fill the resi column, and their deposits are subtracted from this
                    // line's deposit in the tot. column.
                    List<ImballoUsato> ricond = condiz.Where(o => o.CodiceImballo == imb.CodiceImballo).ToList();
                    decimal num = ricond.Sum(o => o.NumeroColli);
                    decimal cauz = ricond.Sum(o => o.Cauzione);
                    {
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = num.ToString("n"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        // Matched returned lines are removed from condiz, so the second loop
                        // prints only returned lines whose code no earlier line consumed. The loop
                        // enumerates ricond, not condiz, so removing items here does not disturb
                        // it. If two lines share a code, only the first one receives the returned
                        // quantities.
                        foreach (ImballoUsato ibu in ricond)
                            condiz.Remove(ibu);
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                                BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 4);
                        Grid.SetRow(bo, row);
                    }
                    {
                        // The unit deposit and the total use the "c" format, which is the currency
                        // format of the current culture.
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = imb.CauzioneUnitaria.ToString("c"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                            BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 5);
                        Grid.SetRow(bo, row);
                    }
                    {
                        // This is the net deposit for the code. A line deposit of 20 with returned
                        // lines totalling 8 prints 12, and returns that exceed the deposit print a
                        // negative amount.
                        TextBlock tb = new TextBlock() { FontSize = tfont, Text = (imb.Cauzione - cauz).ToString("c"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                        Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                        {
                            Child = tb,
                            BorderBrush = colorebold,
                                BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                        };
                        impa.Children.Add(bo);
                        Grid.SetColumn(bo, 6);
                        // The post-increment after placing this last cell moves the next line onto
                        // a fresh row.
                        Grid.SetRow(bo, row++);
                    }
                }
            }
            // The second loop gives each returned line left in condiz a row of its own. It uses
            // the same balance lookup, leaves prelev. empty, puts the package count under resi and
            // puts the negated deposit under tot.
            foreach (ImballoUsato imb in condiz)
            {
                // The lookup and the balance selection repeat the first loop's logic, so a change
                // to one needs the same change in the other.
                List<SaldoImballoItem> li = AppManager.Saldi.GetSaldoDettaglioImballi(doc.Cliente.Id, imb.CodiceImballo,doc.Data, destinatarioId, docIdRif);
                var first = li.FirstOrDefault(o => o.NumeroDocumento == doc.Numero && o.Data == doc.Data && o.TipoDocumento == CausaleDocumentoUscita.Normale);
                string sal0 = string.Empty;
                string sal1 = string.Empty;
                if (first != null)
                {
                    sal0 = first.Saldo.ToString("n");
                    var n = li.IndexOf(first) - 1;
                    if (n < li.Count && n >= 0) sal1 = li[n].Saldo.ToString("n");
                }
                else
                {
                    if (li.Count > 0)
                    {
                        sal0 = li[0].Saldo.ToString("n");
                        sal1 = li[0].Saldo.ToString("n");
                    }
                }
                impa.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, GridUnitType.Auto) });
                {
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = imb.Imballo.Descrizione, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 0);
                    Grid.SetRow(bo, row);
                }
                {
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = sal1, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 1);
                    Grid.SetRow(bo, row);
                }
                {
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = sal0, HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                            BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 2);
                    Grid.SetRow(bo, row);
                }
                {
                    // A line that appears only among the returned lines has no quantity taken on
                    // this document, so prelev. stays blank.
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = "", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 3);
                    Grid.SetRow(bo, row);
                }
                {
                    // The returned count goes under resi, column 4, as in the first loop.
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = imb.NumeroColli.ToString("n"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                            BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 4);
                    Grid.SetRow(bo, row);
                }
                {
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = imb.CauzioneUnitaria.ToString("c"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                        BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 5);
                    Grid.SetRow(bo, row);
                }
                {
                    // The whole deposit of a returned line is shown negated, so a deposit of 5
                    // prints as the culture's negative currency amount for 5.
                    TextBlock tb = new TextBlock() { FontSize = tfont, Text = (-imb.Cauzione).ToString("c"), HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                    Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                    {
                        Child = tb,
                        BorderBrush = colorebold,
                            BorderThickness = new Windows.UI.Xaml.Thickness() {  }
                    };
                    impa.Children.Add(bo);
                    Grid.SetColumn(bo, 6);
                    Grid.SetRow(bo, row++);
                }
            }
            // This filler row has Star height, so it takes any height the grid has left. Its cells
            // repeat the spans and left rules of row 1, so the three group dividers run down to
            // the bottom frame.
            impa.RowDefinitions.Add(new Windows.UI.Xaml.Controls.RowDefinition() { Height = new Windows.UI.Xaml.GridLength(1, GridUnitType.Star) });
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = " ", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,                   
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, row);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = " ", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 1);
                Grid.SetRow(bo, row);
                // The spans mirror row 1: columns 1-2, 3-4 and 5-6 each form one bordered cell.
                Grid.SetColumnSpan(bo, 2);
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = " ", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 3);
                Grid.SetRow(bo, row);
                Grid.SetColumnSpan(bo, 2); ;
            }
            {
                TextBlock tb = new TextBlock() { FontSize = tfont, Text = " ", HorizontalTextAlignment = Windows.UI.Xaml.TextAlignment.Center };
                Windows.UI.Xaml.Controls.Border bo = new Windows.UI.Xaml.Controls.Border()
                {
                    Child = tb,
                    BorderBrush = colorebold,
                    BorderThickness = new Windows.UI.Xaml.Thickness() { Left = 1 }
                };
                impa.Children.Add(bo);
                Grid.SetColumn(bo, 5);
                Grid.SetRow(bo, row);
                Grid.SetColumnSpan(bo, 2); ;
            }
            // The grid holds 3 header rows, one row per printed line and the filler row. Its
            // height depends on the container it is placed in.
            return impa;
        }
    }
}
