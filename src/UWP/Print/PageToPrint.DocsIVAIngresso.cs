/*
 * Builds a XAML Grid that summarises VAT for a list of incoming documents as a four-column table,
 * for a print page. A header row comes first. Then one row per entry returned by
 * GetDettaglioIVAContabile, then a thin rule, then a totals row. The integer i tracks the next
 * free row index, and each row definition is added before any cell is placed in it. The grid ends
 * with a star-height row.
 */
using MelleZo.Models.Documenti;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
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
        /// <summary>
        /// colorebold is used for the outer frame, the header underlines and the separator rule.
        /// sfondo is used only as the header background. The grid is returned without being
        /// attached to any parent.
        /// </summary>
        public static Grid GetDocsIVA(List<DocumentoIngresso> docs,SolidColorBrush colorebold,SolidColorBrush sfondo)
        {
           var grid= new Grid()
            {
                BorderBrush=colorebold,
                BorderThickness=new Thickness(1)
            };
            // The four star columns split the available width equally, so each column gets a
            // quarter.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width=new GridLength(1,GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width =  new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width =  new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // Row 0 is the auto-height header row.
            grid.RowDefinitions.Add(new RowDefinition() { Height= new GridLength(1, GridUnitType.Auto) });
            double fontsize = 14;
            #region Testestata
            var textcod = new TextBlock() { FontSize=fontsize, Text="Cod. IVA", HorizontalTextAlignment=TextAlignment.Center};
            // Wrapping the text in a Border lets the background fill the whole cell, and the
            // bottom thickness of 1 draws a line under the header.
            var b =new Border() { Child=textcod, Background=sfondo, BorderBrush=colorebold, BorderThickness =new Thickness(0,0,0,1) };
            grid.Children.Add(b);
            Grid.SetColumn(b, 0);
            Grid.SetRow(b, 0);
            var textimp = new TextBlock() { FontSize = fontsize, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
             b = new Border() { Child = textimp, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, 0);
            var textperc = new TextBlock() { FontSize = fontsize, Text = "% IVA", HorizontalTextAlignment = TextAlignment.Center };
             b = new Border() { Child = textperc, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetRow(b, 0);
            var testtext= new TextBlock() { FontSize = fontsize, Text = "Imposta", HorizontalTextAlignment = TextAlignment.Center };
            var b3 = new Border() { Child = testtext, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            grid.Children.Add(b3);
            Grid.SetColumn(b3, 3);
            Grid.SetRow(b3, 0);
            #endregion
            // Detail rows start at index 1 because row 0 holds the header.
            int i = 1;
            // The same result is enumerated here and again by the two Sum calls in the totals row.
            var totaliva = docs.GetDettaglioIVAContabile();
            foreach (var r in totaliva)
            {
                grid.RowDefinitions.Add(new RowDefinition() {  Height = new GridLength(1, GridUnitType.Auto) });
                var cod= new TextBlock() { FontSize = fontsize, Text = r.Codice,HorizontalTextAlignment=TextAlignment.Center,Padding=new Thickness(5,3,5,3) };
                grid.Children.Add(cod);
                Grid.SetColumn(cod, 0);
                Grid.SetRow(cod, i);
                // The {0:c} format uses the current culture's currency symbol and decimals.
                var imp = new TextBlock() { FontSize = fontsize, Text = string.Format("{0:c}", r.Imponibile), HorizontalTextAlignment = TextAlignment.Right ,Padding=new Thickness(5,3,5,3)};
                grid.Children.Add(imp);
                Grid.SetColumn(imp, 1);
                Grid.SetRow(imp, i);
                // The percentage is shown as a plain number, with no currency format; the header
                // supplies the % sign.
                var perc = new TextBlock() { FontSize = fontsize, Text = string.Format("{0}", r.Percentuale), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                grid.Children.Add(perc);
                Grid.SetColumn(perc, 2);
                Grid.SetRow(perc, i);
                var iva=new TextBlock() { FontSize = fontsize, Text = string.Format("{0:c}", r.IVA), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
                grid.Children.Add(iva);
                Grid.SetColumn(iva, 3);
                // The post-increment advances i only after the row's last cell is placed. With
                // three entries, rows 1 to 3 are filled and i ends at 4. With no entries, i stays
                // at 1.
                Grid.SetRow(iva, i++);
            }
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // Setting MinHeight and MaxHeight to 1 turns the Border into a one-pixel horizontal
            // rule, inset 10 units from each side.
            var border = new Border() { Background = colorebold, MinHeight=1,MaxHeight=1, Margin=new Thickness(10,0,10,0) };
            grid.Children.Add(border);
            
            Grid.SetColumn(border, 0);
            // The rule takes the current row and bumps i, so in the three-entry example the rule
            // sits at row 4 and the totals at row 5.
            Grid.SetRow(border,i++);
            // Spanning all four columns makes the rule run across the whole table.
            Grid.SetColumnSpan(border, 4);
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            var testoTotaleIVA=new TextBlock() { Text="Totale imposte", FontSize=fontsize,HorizontalTextAlignment=TextAlignment.Center};
            grid.Children.Add(testoTotaleIVA);
            Grid.SetColumn(testoTotaleIVA, 0);
            Grid.SetRow(testoTotaleIVA, i);
           
            // This blank block shares column 0 of the totals row with the label above it.
            var space = new TextBlock() { Text=" ", FontSize = fontsize, HorizontalTextAlignment = TextAlignment.Center };
            grid.Children.Add(space);
            Grid.SetColumn(space, 0);
            Grid.SetRow(space, i);
            #region ImponibileIVA
            // If there are no entries, Sum returns zero, so the total still prints as a zero
            // currency amount.
            var txtTotImpoIva = new TextBlock() { Text=$"{totaliva.Sum(o=>o.Imponibile):c}", FontSize = fontsize, HorizontalTextAlignment = TextAlignment.Right };
            grid.Children.Add(txtTotImpoIva);
            Grid.SetColumn(txtTotImpoIva, 1);
            Grid.SetRow(txtTotImpoIva,i);
            #endregion
            var spacemedio= new TextBlock() { Text=" ", FontSize = fontsize, HorizontalTextAlignment = TextAlignment.Right };
            grid.Children.Add(spacemedio);
            Grid.SetColumn(spacemedio, 2);
            Grid.SetRow(spacemedio, i);
            // The total tax is the sum of each entry's IVA, formatted the same way as the detail
            // rows.
            var valtotimpostIVA = new TextBlock() { Text=$"{totaliva.Sum(o=>o.IVA):c}", FontSize = fontsize, HorizontalTextAlignment = TextAlignment.Right };
            grid.Children.Add(valtotimpostIVA);
            Grid.SetColumn(valtotimpostIVA, 3);
            Grid.SetRow(valtotimpostIVA, i);
            // This star row takes any height left over when the grid is given more space than its
            // content needs. In the three-entry example it is row 6, the seventh row definition.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            
            

            // The end block is placed at index i, which is still the totals row, in column 0.
            var end = new TextBlock() {Text=" ", FontSize = fontsize, HorizontalTextAlignment = TextAlignment.Right };
            grid.Children.Add(end);
            Grid.SetColumn(end, 0);
            Grid.SetRow(end, i);
    
            return grid;
        }
    }
}
