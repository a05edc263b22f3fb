/*
 * Builds the XAML pieces for a printed contract. One piece is a header grid with the logo on the
 * left and the title, document number and date on the right. The other closes an existing grid
 * with a bordered row. Both methods are static, share no state and can be called in any order. The
 * footer borders go into row riga, which the caller chooses. For them to frame the newly added
 * row, riga must equal the grid's row count before the call.
 */
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;

namespace MelleZo.UWP.Print;

public sealed partial class PageToPrint
{
	internal static Grid GetIntestazioneContratto(Models.Documenti.PreventivoServizi doc, SolidColorBrush colorbold1)
    {
        var grid = new Grid { MinHeight = 80 };
        // The 1.2:1 star ratio gives the logo column the larger share. For example, 660 px of
        // width splits into 360 px for the logo and 300 px for the title.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
        // A new PageToPrint is created only to borrow its BaseUri, so that the logo file name
        // resolves against the page's base location.
        var imageSource = new BitmapImage(new Uri(new PageToPrint().BaseUri, "logo_documenti.png"));
        var logo = new Image
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Source = imageSource,
            Margin = new Thickness(0, 0, 0, 0)
        };
        grid.Children.Add(logo);
        Grid.SetRow(logo, 0);
        Grid.SetColumn(logo, 0);
        var titleParagraph = new Paragraph { Margin = new Thickness(30, 0, 0, 0) };
        var titleRun = new Run
        {
            FontSize = 24,
            Text = "CONTRATTO",
            FontWeight = FontWeights.Bold
        };
        titleParagraph.Inlines.Add(titleRun);
        // The leading carriage returns put the "n." label on a new line below the title. The date
        // label later does the same.
        titleParagraph.Inlines.Add(new Run
        {
            FontSize = 12,
            Text = "\r\rn. "
        });
        titleParagraph.Inlines.Add(new Run
        {
            FontSize = 16,
            Text = doc.NumeroDocumento,
            FontWeight = FontWeights.Bold
        });
        titleParagraph.Inlines.Add(new Run
        {
            FontSize = 12,
            Text = "\r\rdel "
        });
        titleParagraph.Inlines.Add(new Run {
            FontSize = 16,
            Text = doc.Data.ToShortDateString(),
            FontWeight = FontWeights.Bold
        });

        var textblock = new RichTextBlock { HorizontalTextAlignment = TextAlignment.Left };
        textblock.Blocks.Add(titleParagraph);
        grid.Children.Add(textblock);

        Grid.SetRow(textblock, 0);
        Grid.SetColumn(textblock, 1);
        return grid;
    }



    internal static void AddFooterPreventivo(Grid gridlotti, int riga, SolidColorBrush colorebold)
    {
        // The star height lets this closing row fill whatever vertical space the grid has left.
        gridlotti.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // separatore
        // Each column gets one border, so the footer spans the full width.
        for (int i = 0; i < gridlotti.ColumnDefinitions.Count; i++)
        {
            var border = new Border()
            {
                BorderBrush = colorebold,
                BorderThickness = new Thickness(1, 0, i == gridlotti.ColumnDefinitions.Count - 1 ? 1 : 0, 1)
            };
            gridlotti.Children.Add(border);
            Grid.SetColumn(border, i);
            Grid.SetRow(border, riga);
        }
    }
}
