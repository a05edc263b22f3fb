/*
 * Builds, as a standalone XAML Grid, the totals block printed for an incoming document
 * (DocumentoIngresso). When doc.Causale is CLDAcquisto it lays out three equal columns of
 * bordered, labelled cells: Colli, Peso and Totale on row 0, a ruled separator on row 1, then
 * supplier name, date and Totale again on row 2. Any other causale gets a 2:2:1 column split, an
 * optional rule plus sconto/acconto row, and a final row filled with the grids from GetImballi,
 * GetIVA and GetTot. A row counter keeps those helper grids below the optional rows. The grid is
 * returned without a parent.
 */
using MelleZo.Models.Documenti;
using Windows.UI.Text;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using TextAlignment = Windows.UI.Xaml.TextAlignment;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Windows.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// colorebold paints every cell outline and rule; sfondo is used only as an argument to the
        /// three helper builders in the non-CLDAcquisto branch.
        /// </summary>
        internal static Grid GetTotali(DocumentoIngresso doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid gridTot = new global::Windows.UI.Xaml.Controls.Grid();
            // Only this causale gets the fixed three-row table; every other causale goes through
            // the helper-grid layout in the else branch.
            if (doc.Causale == CausaleDocumentoIngresso.CLDAcquisto)
            {
                // Three columns of 1* each, so each takes a third of the available width.
                gridTot.ColumnDefinitions.Add(new global::Windows.UI.Xaml.Controls.ColumnDefinition()
                {
                    Width = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Star)
                });

                gridTot.ColumnDefinitions.Add(new global::Windows.UI.Xaml.Controls.ColumnDefinition()
                {
                    Width = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Star)
                });

                gridTot.ColumnDefinitions.Add(new global::Windows.UI.Xaml.Controls.ColumnDefinition()
                {
                    Width = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Star)
                });

                // Auto height makes row 0 as tall as its tallest cell, here the 16-point value
                // line.
                gridTot.RowDefinitions.Add(new global::Windows.UI.Xaml.Controls.RowDefinition()
                {
                    Height = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Auto)
                });

                // Margins are zero, so the 1-unit outlines of neighbouring cells touch and their
                // shared edges look twice as thick as the outer edges.
                var bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(1.0, 1.0, 1.0, 1.0)
                };

                // The 8-point label ends with a carriage return, so the label and the 16-point
                // value run that follows are separated by a line break inside one paragraph.
                Paragraph par = new Paragraph();
                par.Inlines.Add(new Run()
                {
                    Text = $"Colli:\r",
                    FontSize = 8,
                    FontWeight = FontWeights.Normal
                });
                par.Inlines.Add(new Run()
                {
                    Text = string.Empty,
                    FontSize = 16,
                    FontWeight = FontWeights.Bold
                });

                // Right alignment lines labels and values up against the right edge of each cell.
                bo.Child = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Right,
                    Blocks = { par }
                };

                // Add and SetColumn/SetRow can run in either order, because Grid.Column and
                // Grid.Row are attached properties read at layout time.
                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, 0);

                bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(1.0, 1.0, 1.0, 1.0)
                };

                par = new Paragraph();
                par.Inlines.Add(new Run()
                {
                    Text = $"Peso:\r",
                    FontSize = 8,
                    FontWeight = FontWeights.Normal
                });
                par.Inlines.Add(new Run()
                {
                    Text = string.Empty,
                    FontSize = 16,
                    FontWeight = FontWeights.Bold
                });

                bo.Child = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Right,
                    Blocks = { par }
                };

                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 1);
                Grid.SetRow(bo, 0);

                bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(1.0, 1.0, 1.0, 1.0)
                };

                par = new Paragraph();
                par.Inlines.Add(new Run()
                {
                    Text = $"Totale:\r",
                    FontSize = 8,
                    FontWeight = FontWeights.Normal
                });
                // The :c format uses the current culture's currency symbol and decimals.
                par.Inlines.Add(new Run()
                {
                    Text = $"{doc.Totale:c}",
                    FontSize = 16,
                    FontWeight = FontWeights.Bold
                });

                bo.Child = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Right,
                    Blocks = { par }
                };

                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 2);
                Grid.SetRow(bo, 0);

                // This row must exist before the separator is placed at row 1; if it is missing,
                // the Grid clamps the index to the last row and the rule would overlap row 0.
                gridTot.RowDefinitions.Add(new global::Windows.UI.Xaml.Controls.RowDefinition()
                {
                    Height = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Auto)
                });

                // The border has no child and only a 2-unit bottom edge, so with 30 above and 30
                // below the Auto row comes to about 62 units and shows as one horizontal rule.
                bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 30, 0, 30),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 2),
                };

                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, 1);
                // Spanning all three columns makes the rule run the full width of the block.
                Grid.SetColumnSpan(bo, 3);

                // Row 2 holds the supplier, date and total cells.
                gridTot.RowDefinitions.Add(new global::Windows.UI.Xaml.Controls.RowDefinition()
                {
                    Height = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Auto)
                });

                bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(1.0, 1.0, 1.0, 1.0)
                };

                par = new Paragraph();
                par.Inlines.Add(new Run()
                {
                    Text = $"Cliente:\r",
                    FontSize = 8,
                    FontWeight = FontWeights.Normal
                });
                // doc.Fornitore is dereferenced with no check, so a null Fornitore throws a
                // NullReferenceException here.
                par.Inlines.Add(new Run()
                {
                    Text = $"{doc.Fornitore.Nome}",
                    FontSize = 16,
                    FontWeight = FontWeights.Bold
                });

                bo.Child = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Right,
                    Blocks = { par }
                };

                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 0);
                Grid.SetRow(bo, 2);

                bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(1.0, 1.0, 1.0, 1.0)
                };

                par = new Paragraph();
                par.Inlines.Add(new Run()
                {
                    Text = $"Data:\r",
                    FontSize = 8,
                    FontWeight = FontWeights.Normal
                });
                // The :d format prints the current culture's short date pattern, without a time.
                par.Inlines.Add(new Run()
                {
                    Text = $"{doc.Data:d}",
                    FontSize = 16,
                    FontWeight = FontWeights.Bold
                });

                bo.Child = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Right,
                    Blocks = { par }
                };

                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 1);
                Grid.SetRow(bo, 2);

                bo = new global::Windows.UI.Xaml.Controls.Border()
                {
                    Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                    BorderBrush = colorebold,
                    BorderThickness = new global::Windows.UI.Xaml.Thickness(1.0, 1.0, 1.0, 1.0)
                };

                par = new Paragraph();
                par.Inlines.Add(new Run()
                {
                    Text = $"Totale:\r",
                    FontSize = 8,
                    FontWeight = FontWeights.Normal
                });
                // Same currency text as the Totale cell in row 0, now in column 2 of row 2.
                par.Inlines.Add(new Run()
                {
                    Text = $"{doc.Totale:c}",
                    FontSize = 16,
                    FontWeight = FontWeights.Bold
                });

                bo.Child = new RichTextBlock()
                {
                    HorizontalTextAlignment = TextAlignment.Right,
                    Blocks = { par }
                };

                gridTot.Children.Add(bo);
                Grid.SetColumn(bo, 2);
                Grid.SetRow(bo, 2);
            }
            else
            {
                // Star weights 2, 2 and 1 give 40%, 40% and 20%; on a 500-unit width that is 200,
                // 200 and 100.
                gridTot.ColumnDefinitions.Add(new global::Windows.UI.Xaml.Controls.ColumnDefinition()
                {
                    Width = new global::Windows.UI.Xaml.GridLength(2.0, global::Windows.UI.Xaml.GridUnitType.Star)
                });

                gridTot.ColumnDefinitions.Add(new global::Windows.UI.Xaml.Controls.ColumnDefinition()
                {
                    Width = new global::Windows.UI.Xaml.GridLength(2.0, global::Windows.UI.Xaml.GridUnitType.Star)
                });

                gridTot.ColumnDefinitions.Add(new global::Windows.UI.Xaml.Controls.ColumnDefinition()
                {
                    Width = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Star)
                });

                // r is the index of the next free row: it stays 0 when there is no sconto/acconto
                // row, and becomes 2 when there is one.
                int r = 0;
                // The extra rows appear when at least one of the two values is positive; zero or
                // negative values for both skip them.
                if (doc.Acconto > 0 || doc.Sconto > 0)
                {
                    // RowDefinitions is still empty at this point, so Insert at 0 acts like Add
                    // and creates row 0 for the rule.
                    gridTot.RowDefinitions.Insert(0, new global::Windows.UI.Xaml.Controls.RowDefinition()
                    {
                        Height = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Auto)
                    });

                    // A 1-unit-high border filled with colorebold acts as a thin line. The
                    // post-increment in SetRow puts it in row 0 and leaves r at 1.
                    global::Windows.UI.Xaml.Controls.Border bo = new global::Windows.UI.Xaml.Controls.Border()
                    {
                        Margin = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                        Padding = new global::Windows.UI.Xaml.Thickness(0, 0, 0, 0),
                        Height = 1,
                        Background = colorebold
                    };
                    gridTot.Children.Add(bo);
                    Grid.SetColumn(bo, 0);
                    Grid.SetRow(bo, r++);
                    Grid.SetColumnSpan(bo, 3);

                    // Row 1 holds the sconto and acconto text.
                    gridTot.RowDefinitions.Insert(1, new global::Windows.UI.Xaml.Controls.RowDefinition()
                    {
                        Height = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Auto)
                    });

                    Paragraph par = new Paragraph();
                    par.Inlines.Add(new Run()
                    {
                        Text = $"sconto:\r",
                        FontSize = 8,
                        FontWeight = FontWeights.Normal
                    });
                    // Sconto prints as a bare number plus a percent sign, and it prints even when
                    // only Acconto triggered the row; for example, Acconto 50 with Sconto 0 gives
                    // "0%" next to the acconto amount.
                    par.Inlines.Add(new Run()
                    {
                        Text = $"{doc.Sconto}%",
                        FontSize = 10,
                        FontWeight = FontWeights.Bold
                    });

                    RichTextBlock richTextBlock = new RichTextBlock()
                    {
                        HorizontalTextAlignment = TextAlignment.Left,
                        Blocks = { par }
                    };
                    gridTot.Children.Add(richTextBlock);
                    Grid.SetColumn(richTextBlock, 0);
                    Grid.SetRow(richTextBlock, r);

                    // Acconto gets its own cell in column 1 only when it is positive; otherwise
                    // that cell stays empty.
                    if (doc.Acconto > 0)
                    {
                        par = new Paragraph();
                        par.Inlines.Add(new Run()
                        {
                            Text = $"acconto: ",
                            FontSize = 8,
                            FontWeight = FontWeights.Normal
                        });
                        par.Inlines.Add(new Run()
                        {
                            Text = $"{doc.Acconto:c}",
                            FontSize = 10,
                            FontWeight = FontWeights.Bold
                        });

                        richTextBlock = new RichTextBlock()
                        {
                            HorizontalTextAlignment = TextAlignment.Left,
                            Blocks = { par }
                        };
                        gridTot.Children.Add(richTextBlock);
                        Grid.SetColumn(richTextBlock, 1);
                        Grid.SetRow(richTextBlock, r);
                    }
                    // Moves r to 2 so the helper grids go below both the rule and the text row.
                    r++;
                }

                // The row count equals r here (0 or 2), so this appended row is exactly the index
                // the helper grids are assigned to.
                gridTot.RowDefinitions.Add(new global::Windows.UI.Xaml.Controls.RowDefinition()
                {
                    Height = new global::Windows.UI.Xaml.GridLength(1.0, global::Windows.UI.Xaml.GridUnitType.Auto)
                });

                // All three helper grids are built whichever branch follows, even though the
                // service layout does not place the packaging grid.
                Grid imballi = GetImballi(doc, colorebold, sfondo);
                Grid iva = GetIVA(doc, colorebold, sfondo);
                Grid tot = GetTot(doc, colorebold, sfondo);

                // IsServizio selects a two-part layout, with no packaging grid.
                if (doc.IsServizio)
                {
                    // The VAT grid spans columns 0 and 1, so it gets 80% of the width, and the
                    // total keeps the 20% column.
                    gridTot.Children.Add(iva);
                    Grid.SetColumn(iva, 0);
                    Grid.SetRow(iva, r);
                    Grid.SetColumnSpan(iva, 2);

                    gridTot.Children.Add(tot);
                    Grid.SetColumn(tot, 2);
                    Grid.SetRow(tot, r);
                }
                else
                {
                    // Non-service documents put packaging, VAT and total in the 40%, 40% and 20%
                    // columns, all in row r.
                    gridTot.Children.Add(imballi);
                    Grid.SetColumn(imballi, 0);
                    Grid.SetRow(imballi, r);

                    gridTot.Children.Add(iva);
                    Grid.SetColumn(iva, 1);
                    Grid.SetRow(iva, r);

                    gridTot.Children.Add(tot);
                    Grid.SetColumn(tot, 2);
                    Grid.SetRow(tot, r);
                }
            }
            // Both branches fall through here; the caller gets a grid with three columns and a
            // branch-dependent number of rows.
            return gridTot;
        }
    }
}
