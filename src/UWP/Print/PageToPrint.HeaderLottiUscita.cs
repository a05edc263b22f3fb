/*
 * Builds the header row of an outgoing document's line-item table inside a grid supplied by the
 * caller, and adds a bold note row under it when the document has a note. A service document gets
 * a seven-column header. Any other document gets a fourteen-column goods header, and for causale
 * CLD three of those columns are collapsed to zero width and the font switches to Arial. Cells are
 * placed at fixed row indices 0 and 1 rather than after the grid's current rows, so the grid is
 * assumed to start with no rows or columns.
 */
using FatturaElettronica;
using MelleZo.Models.Documenti;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.PointOfService;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Text;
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
        #region Metodi
        /// <summary>
        /// Fills gridlotti with column definitions, a header row of bordered text cells and an
        /// optional note row. sfondo is the background of every header cell, colorebold is the
        /// brush for every border, and piccolo shrinks all text from 10 to 8 points.
        /// </summary>
        internal static void AddHeaderLotti(DocumentoUscita doc, Grid gridlotti, SolidColorBrush colorebold, SolidColorBrush sfondo, bool piccolo = false)
        {
            // The platform's automatic font is the default for every header cell. Only the CLD
            // branch replaces it, and the note row never uses this variable.
            FontFamily fontfamily = FontFamily.XamlAutoFontFamily;
            if (doc.IsServizio)
            {
                // The service layout totals 13 stars (2+6+1+1+1+1+1), so the description takes
                // 6/13 of the width. For example, with 650 px available, Codice gets 100 px, the
                // description 300 px and each of the five remaining columns 50 px.
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // One Auto-height row, sized to the tallest header text, holds all seven header
                // cells at row 0.
                gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                double fontSize = 10;
                // A compact print uses 8-point text instead of 10. The goods branch and the note
                // row repeat the same rule.
                if (piccolo) fontSize = 8;
                TextBlock txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Codice", HorizontalTextAlignment = TextAlignment.Center };
                // The right edge is left at 0 so that neighbouring cells share a single 1-pixel
                // line instead of drawing a double border. Only the last column closes the row
                // with a right edge.
                Border bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 0);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Descrizione merce o servizio", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 1);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Unità di misura", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 2);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Quantità", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 3);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Prezzo", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 4);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 5);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Codice IVA", HorizontalTextAlignment = TextAlignment.Center };
                // Codice IVA is the rightmost service column, so it is the only one with all four
                // edges, which closes the header on the right.
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 6);
                Grid.SetRow(bord, 0);
            }
            else
            {
                // CLD keeps the same fourteen column indices as the other goods layout, so every
                // later Grid.SetColumn call works unchanged. Lotto, Importo and Cod. IVA get 0
                // stars, so their header cells are still added but take no width. The stars total
                // 31.5 instead of 40: the description grows from 7/40 (17.5%) to 7/31.5 (about
                // 22%) of the width.
                if (doc.Causale == CausaleDocumentoUscita.CLD)
                {
                    // Arial is used for every header cell in the CLD layout only. The note row
                    // below still uses the TextBlock default font.
                    fontfamily = new FontFamily("Arial");
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });  //0 codice
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });  //1 descrizione
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //2 calibro
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //3  Categoria
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //4 Origine
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });  //5 lotto
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //6 U.M.
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //7 Qtà
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //8 Tara
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //9 Qtà netto
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //10 Prezzo
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });  //11 Importo
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //12 N° colli
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });  //13 Cod. IVA
                }
                else
                {
                    // The full goods layout totals 40 stars. With 800 px available, one star is 20
                    // px: the description gets 140 px, Lotto 70 px and each 2-star column 40 px.
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });  //0 codice
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });  //1 descrizione
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //2 calibro
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //3  Categoria
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //4 Origine
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) });  //5 lotto
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //6 U.M.
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //7 Qtà
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //8 Tara
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //9 Qtà netto
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //10 Prezzo
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });  //11 Importo
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //12 N° colli
                    gridlotti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });  //13 Cod. IVA
                }
                // Both goods layouts share this single Auto row and fill all fourteen header cells
                // at row 0.
                gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                double fontSize = 10;
                if (piccolo) fontSize = 8;
                // The goods header labels column 0 "Articolo", where the service header uses
                // "Codice".
                TextBlock txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Articolo", HorizontalTextAlignment = TextAlignment.Center };
                Border bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 0);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Descrizione merce o servizio", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 1);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Calibro", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 2);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Cat.", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 3);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Orig.", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 4);
                Grid.SetRow(bord, 0);

                // Under CLD this cell sits in a zero-width column and does not show, but it is
                // still added so that indices stay aligned with the column definitions.
                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Lotto", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 5);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "U.M.", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 6);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Q.tà Lordo", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 7);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Tara", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 8);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Q.tà Netto", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 9);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Prezzo", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 10);
                Grid.SetRow(bord, 0);

                // Like Lotto, this cell collapses under CLD because column 11 has 0 stars.
                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "Importo", HorizontalTextAlignment = TextAlignment.Center };
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 11);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "N. Col.", HorizontalTextAlignment = TextAlignment.Center };
                // Under CLD, C.I. collapses, so N. Col. is the rightmost visible cell and needs
                // its own right edge to close the header. Otherwise it keeps the open right side
                // like the other inner cells.
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = doc.Causale == CausaleDocumentoUscita.CLD ? new Thickness(1, 1, 1, 1) : new Thickness(1, 1, 0, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 12);
                Grid.SetRow(bord, 0);

                txt = new TextBlock { FontFamily = fontfamily, FontSize = fontSize, Text = "C.I.", HorizontalTextAlignment = TextAlignment.Center };
                // C.I. always gets the full border. It only shows outside CLD, where it is the
                // last column.
                bord = new Border { Child = txt, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
                gridlotti.Children.Add(bord);
                Grid.SetColumn(bord, 13);
                Grid.SetRow(bord, 0);
            }
            // The note row is added only when Note is neither null nor empty. A note made only of
            // spaces still produces a row.
            if (!String.IsNullOrEmpty(doc.Note))
            {
                // The note uses the same 10/8-point rule as the header. It is held as an int and
                // widened to double when it is assigned to FontSize.
                int font = 10;
                int spessoreBordo = 3;
                if (piccolo) font = 8;
                // A second Auto row is created for the note, so it grows to fit however many lines
                // the note text needs.
                gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The note text is bold and left-aligned. It sets no FontFamily, so it does not
                // follow the Arial choice made for CLD.
                TextBlock txt2 = new TextBlock { FontSize = font, Text = doc.Note, HorizontalTextAlignment = TextAlignment.Left, FontWeight = FontWeights.Bold };
                // Only the left and right edges are drawn (1,0,1,0), so the note box continues the
                // vertical edges of the header above with no line in between. A padding of 3 on
                // every side keeps the text off those edges.
                Border bord2 = new Border { Child = txt2, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(spessoreBordo, spessoreBordo, spessoreBordo, spessoreBordo) };
                gridlotti.Children.Add(bord2);
                Grid.SetColumn(bord2, 0);
                // Row 1 is fixed because the header always occupies row 0 in both layouts.
                Grid.SetRow(bord2, 1);
                // The span equals the column count actually defined: 7 for services and 14 for
                // goods, including any zero-width CLD columns, so the note stretches across the
                // whole table.
                Grid.SetColumnSpan(bord2, gridlotti.ColumnDefinitions.Count);
            }
        }
        #endregion
    }
}
