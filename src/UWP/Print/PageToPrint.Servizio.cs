  /*
   * Builds the cells of a bordered table on a print page by adding UI elements straight into a
   * caller-supplied Grid, one row per call. AddServizio appends an auto-height row for a single
   * service: its code, its description with its list of activities, an optional quantity, then
   * price and tax code. AddFooterLotti appends a final row that stretches to fill the remaining
   * height and draws the bottom line. Both methods read the grid's existing ColumnDefinitions
   * count to pick a layout, so the caller must define the columns before adding any rows.
   */
  using MelleZo.Models;
  using MelleZo.Models.Documenti;
  using System.Linq;
  using System.Text;
  using Windows.Graphics.Display;
  using Windows.UI;
  using Windows.UI.Core;
  using Windows.UI.Text;
  using Windows.UI.Xaml;
  using Windows.UI.Xaml.Controls;
  using Windows.UI.Xaml.Documents;
  using Windows.UI.Xaml.Media;
  using Windows.UI.Xaml.Navigation;
  
  
  namespace MelleZo.UWP.Print
  {
      public sealed partial class PageToPrint : Page
      {

          /// <summary>
          /// Appends one service row and fills it cell by cell. The cells are placed at riga, so
          /// they land in the newly added row only when riga equals the RowDefinitions count before
          /// the call. The piccolo flag lowers the font size from 14 to 12.
          /// </summary>
          internal static void AddServizio(PreventivoServizi doc, Servizio servizio, Grid gridlotti, int riga, SolidColorBrush colorebold, SolidColorBrush sfondo, bool piccolo=false)
          {
              // Auto height lets the row grow to fit the description cell, which wraps and can
              // span several lines.
              gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Auto) });
  
  
              double size = 14;
              if (piccolo)
                  size = 12;
              // Every cell uses the same 3-unit padding and the same left-only border, so the left
              // edges of neighbouring cells form the column separators.
              int spaziobordo = 3;
              var fontsfamily = FontFamily.XamlAutoFontFamily;
  
              // Column 0 holds the service text in bold, left aligned.
              var txt = new TextBlock
              {
                  FontFamily = fontsfamily,
                  FontSize = size,
                  FontWeight = FontWeights.Bold,
                  Text = servizio.Text,
                  HorizontalTextAlignment = TextAlignment.Left
              };
              // This is the first Border in the row, and its left edge forms the table's outer
              // left line.
              var border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 0);
              Grid.SetRow(border, riga);
  
  
              // Collects the activity lines into one string, which goes into a single Run after
              // the bold description.
              StringBuilder stringBuilder = new StringBuilder();
              // WrapWholeWords lets long descriptions wrap inside column 1 without splitting
              // words.
              txt = new TextBlock
              {
                  FontFamily = fontsfamily,
                  FontSize = size,
                  HorizontalTextAlignment=TextAlignment.Left,
                  TextWrapping=TextWrapping.WrapWholeWords,
              };
              txt.Inlines.Add(new Run { Text=servizio.Descrizione, FontWeight=FontWeights.Bold});
              txt.Inlines.Add(new LineBreak());
              // Each activity gets a carriage return and a dash in front of it. For example,
              // activities "A" and "B" produce "\r - A\r - B", which lists each activity on its
              // own dashed line under the description. If the list is empty, the Run's text is
              // empty.
              foreach(string attivita in servizio.Attivita)
              {
                  stringBuilder.Append("\r - " + attivita);
              }
              txt.Inlines.Add(new Run { FontFamily=fontsfamily, FontSize=size, Text = stringBuilder.ToString()});
              border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 1);
              Grid.SetRow(border, riga);
              // Gives the column index of the price cell. It stays 2 when the grid has no quantity
              // column and becomes 3 when it has one.
              int colthisrow = 2;
              // A quantity column exists only when the grid has more than 4 columns. With 4
              // columns, price and tax code go in columns 2 and 3. With 5 or more, quantity, price
              // and tax code go in columns 2, 3 and 4.
              if (gridlotti.ColumnDefinitions.Count>4)
              {
                  // A quantity of 1 or less is left blank, so the number appears only when more
                  // than one unit is involved.
                  if (servizio.Quanto > 1)
                  {
                      txt = new TextBlock
                      {
                          FontFamily = fontsfamily,
                          FontSize = size,
                          Text = servizio.Quanto.ToString(),
                          FontWeight = FontWeights.Bold,
                          HorizontalTextAlignment = TextAlignment.Center,
                      };
                      border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
                      gridlotti.Children.Add(border);
                      Grid.SetColumn(border, 2);
                      Grid.SetRow(border, riga);
                  }
                  else
                  {
  
                      // Even with no quantity to show, a cell is still added so this column keeps
                      // its left separator and background colour.
                      txt = new TextBlock
                      {
                          FontFamily = fontsfamily,
                          FontSize = size,
                          Text = "",
                          FontWeight = FontWeights.Bold,
                          HorizontalTextAlignment = TextAlignment.Center,
                      };
                      border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
                      gridlotti.Children.Add(border);
                      Grid.SetColumn(border, 2);
                      Grid.SetRow(border, riga);
  
                  }
                  colthisrow = 3;
              }
              // A price of zero or less shows no price and no tax code. In that case CodiceIVA is
              // never read.
              if (servizio.Prezzo > 0)
              {
                  // The "c" format shows Prezzo as a currency amount in the current culture.
                  txt = new TextBlock
                  {
                      FontFamily = fontsfamily,
                      FontSize = size,
                      Text = servizio.Prezzo.ToString("c"),
                      FontWeight = FontWeights.Bold,
                      HorizontalTextAlignment = TextAlignment.Center,
                  };
                  border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, colthisrow);
                  Grid.SetRow(border, riga);
  
                  // The tax code sits in the column right after the price, at colthisrow + 1.
                  txt = new TextBlock
                  {
                      FontFamily = fontsfamily,
                      FontSize = size,
                      Text = servizio.CodiceIVA.Codice,
                      FontWeight = FontWeights.Bold,
                      HorizontalTextAlignment = TextAlignment.Center,
                  };
                  // This is the row's last cell, so it also draws a right edge that closes the
                  // table's outer border.
                  border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, colthisrow + 1);
                  Grid.SetRow(border, riga);
              }
              else
              {
                  // Empty cells replace price and tax code, keeping the same left and right
                  // borders and the background. Without them the vertical lines and shading would
                  // break off in this row.
                  txt = new TextBlock
                  {
                      FontFamily = fontsfamily,
                      FontSize = size,
                      Text = "",
                      HorizontalTextAlignment = TextAlignment.Center,
                  };
                  border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, colthisrow);
                  Grid.SetRow(border, riga);
  
                  txt = new TextBlock
                  {
                      FontFamily = fontsfamily,
                      FontSize = size,
                      Text = "",
                      HorizontalTextAlignment = TextAlignment.Center,
                  };
                  // The right edge is kept here too, so the outer border stays closed when there
                  // is no price.
                  border = new Border() { Child = txt, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 0), Padding = new Thickness(spaziobordo), Background = sfondo };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, colthisrow + 1);
                  Grid.SetRow(border, riga);
              }
          }
  
  
          /// <summary>
          /// Appends a closing row with no content. Its cells carry the vertical separators down to
          /// the bottom of the grid and draw the table's bottom line.
          /// </summary>
          internal static void AddFooterLotti(Grid gridlotti, int riga, SolidColorBrush colorebold) {
              // Star height makes this row take whatever vertical space the rows above leave over.
              // The separators therefore run down to the bottom of the grid instead of stopping
              // after the last service.
              gridlotti.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
              // Each footer cell has a left and a bottom edge. Side by side they form the column
              // separators and one continuous bottom line.
              var border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 0);
              Grid.SetRow(border, riga);
              border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 1);
              Grid.SetRow(border, riga);
              border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 2);
              Grid.SetRow(border, riga);
              border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 3);
              Grid.SetRow(border, riga);
              border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 4);
              Grid.SetRow(border, riga);
              border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
              gridlotti.Children.Add(border);
              Grid.SetColumn(border, 5);
              Grid.SetRow(border, riga);
              // The cell count depends on how many columns the grid has. With more than 7 columns,
              // cells fill columns 0 to 13. Otherwise they fill columns 0 to 6.
              if (gridlotti.ColumnDefinitions.Count>7)
              {
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 6);
                  Grid.SetRow(border, riga);
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 7);
                  Grid.SetRow(border, riga);
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 8);
                  Grid.SetRow(border, riga);
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 9);
                  Grid.SetRow(border, riga);
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 10);
                  Grid.SetRow(border, riga);
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 11);
                  Grid.SetRow(border, riga);
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 12);
                  Grid.SetRow(border, riga);
                  // Column 13 is the last cell in the wide layout, so it adds the right edge and
                  // closes the bottom-right corner.
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 13);
                  Grid.SetRow(border, riga);
              }
              else
              {
                  // In the narrow layout, column 6 is the last cell and closes the bottom-right
                  // corner with a right edge.
                  border = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 1, 1) };
                  gridlotti.Children.Add(border);
                  Grid.SetColumn(border, 6);
                  Grid.SetRow(border, riga);
              }
          }
      }
  }
