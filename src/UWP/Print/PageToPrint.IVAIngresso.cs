/*
 * Builds the boxed VAT summary table for an incoming document as a XAML Grid of four equal
 * columns. It has a shaded header row and, only when the supplier uses the ordinary tax regime,
 * one row per VAT summary entry, a thin rule and a totals row. The method is static and reads
 * nothing but its arguments, so callers place the returned Grid wherever the printed page needs
 * it. One brush draws borders and the rule; the other shades the header cells.
 */
using FatturaElettronica;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System.Linq;
using Windows.Graphics.Printing;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using MelleZo.Util;
using Syncfusion.Pdf;
using Windows.Storage;
using Syncfusion.Pdf.Graphics;
using Windows.System;

namespace MelleZo.UWP.Print
{
	public sealed partial class PageToPrint : Page
	{
		/// <summary>
		/// colorebold draws the outer border, the header underline and the separator rule, while
		/// sfondo fills only the header cells.
		/// </summary>
		private static Grid GetIVA(DocumentoIngresso doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
		{
			Grid result = new Grid
			{
				BorderBrush = colorebold,
				BorderThickness = new Thickness(1, 1, 1, 1)
			};
			const double txtSize = 8;

			// Four star columns of weight 1 split the width equally, a quarter each, whatever the
			// length of the content.
			result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			//header
			var sub = new TextBlock { FontSize = txtSize, Text = "Cod. IVA", HorizontalTextAlignment = TextAlignment.Center };
			// Each header cell is wrapped in a Border so the background fills the whole cell and a
			// 1-unit bottom edge underlines the header row.
			Border b = new Border
			{
				Child = sub,
				Background = sfondo,
				BorderBrush = colorebold,
				BorderThickness = new Thickness(0, 0, 0, 1)
			};
			result.Children.Add(b);
			Grid.SetColumn(b, 0);
			Grid.SetRow(b, 0);

			sub = new TextBlock { FontSize = txtSize, Text = "Imponibile", HorizontalTextAlignment = TextAlignment.Center };
			b = new Border
			{
				Child = sub,
				Background = sfondo,
				BorderBrush = colorebold,
				BorderThickness = new Thickness(0, 0, 0, 1)
			};
			result.Children.Add(b);
			Grid.SetColumn(b, 1);
			Grid.SetRow(b, 0);

			sub = new TextBlock { FontSize = txtSize, Text = "% iVA", HorizontalTextAlignment = TextAlignment.Center };
			b = new Border
			{
				Child = sub,
				Background = sfondo,
				BorderBrush = colorebold,
				BorderThickness = new Thickness(0, 0, 0, 1)
			};
			result.Children.Add(b);
			Grid.SetColumn(b, 2);
			Grid.SetRow(b, 0);

			sub = new TextBlock { FontSize = txtSize, Text = "Imposta", HorizontalTextAlignment = TextAlignment.Center };
			b = new Border
			{
				Child = sub,
				Background = sfondo,
				BorderBrush = colorebold,
				BorderThickness = new Thickness(0, 0, 0, 1)
			};
			result.Children.Add(b);
			Grid.SetColumn(b, 3);
			Grid.SetRow(b, 0);

			// Row 0 holds the headers, so data starts at 1. row is post-incremented on the last
			// cell of each entry, so with two entries they take rows 1 and 2, the rule row 3 and
			// the totals row 4.
			var row = 1;
			TextBlock tb;

			// Under any other regime the table keeps only its header and the trailing stretch row.
			if (doc.Fornitore.RegimeFiscale == RegimeFiscale.Ordinario)
			{
				var iva = doc.GetDettaglioIVA();
				foreach (RiepilogoIVA ri in iva)
				{
					result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
					tb = new TextBlock { FontSize = txtSize, Text = ri.Codice, HorizontalTextAlignment = TextAlignment.Center, Padding = new Thickness(5, 3, 5, 3) };
					result.Children.Add(tb);
					Grid.SetColumn(tb, 0);
					Grid.SetRow(tb, row);

					// The c format uses the current culture's currency symbol and decimals; the
					// percentage below is printed as a plain number with no percent sign.
					tb = new TextBlock { FontSize = txtSize, Text = string.Format("{0:c}", ri.Imponibile), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
					result.Children.Add(tb);
					Grid.SetColumn(tb, 1);
					Grid.SetRow(tb, row);

					tb = new TextBlock { FontSize = txtSize, Text = string.Format("{0}", ri.Percentuale), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
					result.Children.Add(tb);
					Grid.SetColumn(tb, 2);
					Grid.SetRow(tb, row);

					tb = new TextBlock { FontSize = txtSize, Text = string.Format("{0:c}", ri.IVA), HorizontalTextAlignment = TextAlignment.Right, Padding = new Thickness(5, 3, 5, 3) };
					result.Children.Add(tb);
					Grid.SetColumn(tb, 3);
					Grid.SetRow(tb, row++);


				}
				result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				// A background-filled Border clamped to exactly 1 unit high and spanning all four
				// columns draws a horizontal rule, inset 10 units at each side.
				b = new Border
				{
					Background = colorebold,
					MinHeight = 1,
					MaxHeight = 1,
					Margin = new Thickness(10, 0, 10, 0)
				};
				result.Children.Add(b);
				Grid.SetColumn(b, 0);
				Grid.SetRow(b, row++);
				Grid.SetColumnSpan(b, 4);


				result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				tb = new TextBlock { FontSize = txtSize, Text = "Totale imposte", HorizontalTextAlignment = TextAlignment.Center };
				result.Children.Add(tb);
				Grid.SetColumn(tb, 0);
				Grid.SetRow(tb, row);

				// Column 1 sums the taxable amounts and column 3 sums the tax, so entries of 100
				// with 22 tax and 50 with 5 tax give 150 and 27; column 2 holds a blank space.
				tb = new TextBlock { FontSize = txtSize, Text = string.Format("{0:c}", iva.Sum(o => o.Imponibile)), HorizontalTextAlignment = TextAlignment.Right };
				result.Children.Add(tb);
				Grid.SetColumn(tb, 1);
				Grid.SetRow(tb, row);

				tb = new TextBlock { FontSize = txtSize, Text = " ", HorizontalTextAlignment = TextAlignment.Right };
				result.Children.Add(tb);
				Grid.SetColumn(tb, 2);
				Grid.SetRow(tb, row);

				tb = new TextBlock { FontSize = txtSize, Text = string.Format("{0:c}", iva.Sum(o => o.IVA)), HorizontalTextAlignment = TextAlignment.Right };
				result.Children.Add(tb);
				Grid.SetColumn(tb, 3);
				Grid.SetRow(tb, row);
			}

			// A final star-height row takes up any extra height given to the grid, keeping the
			// auto-height rows at their natural size at the top.
			result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			tb = new TextBlock { FontSize = txtSize, Text = " ", HorizontalTextAlignment = TextAlignment.Right };
			result.Children.Add(tb);
			Grid.SetColumn(tb, 0);
			Grid.SetRow(tb, row);

			return result;
		}
	}
}
