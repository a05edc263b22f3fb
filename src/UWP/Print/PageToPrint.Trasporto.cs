/*
 * Builds the transport block of a printed outgoing document as a XAML Grid that the print page
 * places in its layout. GetTrasporto reads the shipping data of the document and lays it out in
 * three rows: six small fields on top, then notes and pickup date and time, then the carrier. A
 * narrow signature column on the right holds one signature label per row. Every data cell pairs a
 * small label with a larger value inside a RichTextBlock, and cells are split by thin lines in the
 * brush passed in.
 */
namespace MelleZo.UWP.Print {
    using Windows.Foundation;
    using Windows.UI.Text;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Data;
    using Windows.UI.Xaml.Documents;
    using Windows.UI.Xaml.Media;
    public sealed partial class PageToPrint : Page {
        /// <summary>
        /// Returns a new, unparented Grid for each call, so the caller must add it to the visual
        /// tree. doc and doc.DatiSpedizione are read without checks, so both must be non-null.
        /// </summary>
        internal static Grid GetTrasporto(Models.Documenti.DocumentoUscita doc, SolidColorBrush colorebold, SolidColorBrush sfondo) {
            // The outer border is drawn on all four sides, so the inner cells only add the lines
            // between them.
            var gridTrasporto = new Grid() { Padding = new Thickness(5, 0, 5, 0), BorderBrush = colorebold, BorderThickness = new Thickness(1, 1, 1, 1) };
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The six equal columns and the signature column share 9 stars, so the signature
            // column gets a third of the width. For example, 900 px of inner width gives 100 px to
            // each field and 300 px to the signatures.
            gridTrasporto.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            // Each row is Auto, so its height fits its tallest cell. Rows are added as each band
            // starts: three in all.
            gridTrasporto.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            TextBlock fattura3 = new TextBlock() { Text = "Firma Conducente", FontSize = 10, Foreground = colorebold };
            // Left and bottom lines set the signature cell off from the fields and from the
            // signature below it.
            var boFirmaTra = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), Child = fattura3 };
            gridTrasporto.Children.Add(boFirmaTra);
            Grid.SetColumn(boFirmaTra, 6);
            Grid.SetRow(boFirmaTra, 0);
            // These locals are reused for every cell, but each cell makes fresh objects and adds
            // them to the grid before the next reassignment. This keeps every cell separate.
            Paragraph paragraph;
            RichTextBlock rich;
            Border bo;
            // The trailing \r ends the line inside the paragraph, so the bold value shows under
            // the small label.
            Run run = new Run() {
                FontSize = 8,
                Text = "trasporto a mezzo:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run);
            // The value is printed as its ToString output, with no label mapping or formatting.
            Run run2 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.Trasporto.ToString(),
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run2);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            // Only a bottom line is drawn, which splits the first row from the second. The fields
            // in this row have no lines between them.
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 0);
            Grid.SetRow(bo, 0);
            Run run3 = new Run() {
                FontSize = 8,
                Text = "porto:\r",
                FontWeight = FontWeights.Normal,
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run3);
            Run run4 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.Porto ?? "",
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run4);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 1);
            Grid.SetRow(bo, 0);
            // This label has a trailing space and no \r. The value therefore follows on the same
            // line, unlike the other fields.
            Run run5 = new Run() { 
                FontSize = 8, 
                Text = "aspetto esteriore: ", 
                FontWeight = FontWeights.Normal 
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run5);
            Run run6 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.AspettoEsteriore ?? "",
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run6);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 2);
            Grid.SetRow(bo, 0);
            Run run7 = new Run() {
                FontSize = 8,
                Text = "numero colli:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run7);
            // Counts and weights are printed with plain ToString, so they carry no unit and follow
            // the current culture's number format.
            Run run8 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.NumeroColli.ToString(),
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run8);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 3);
            Grid.SetRow(bo, 0);
            Run run9 = new Run() {
                FontSize = 8,
                Text = "peso netto:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run9);
            Run run10 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.PesoNetto.ToString(),
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run10);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 4);
            Grid.SetRow(bo, 0);
            Run run11 = new Run() {
                FontSize = 8,
                Text = "peso lordo:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run11);
            Run run12 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.PesoLordo.ToString(),
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run12);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 5);
            Grid.SetRow(bo, 0);
            // Second row: the recipient signature, the notes and the pickup date and time.
            gridTrasporto.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            var fatturadestra2 = new TextBlock() { Text = "Firma Destinatario", FontSize = 10, Foreground = colorebold };
            var boFirmaDes = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 1), Child = fatturadestra2 };
            gridTrasporto.Children.Add(boFirmaDes);
            Grid.SetColumn(boFirmaDes, 6);
            Grid.SetRow(boFirmaDes, 1);
            Run run13 = new Run() {
                FontSize = 8,
                Text = "annotazioni:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run13);
            Run run14 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.Annotazioni ?? "",
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run14);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 0);
            Grid.SetRow(bo, 1);
            // The notes span columns 0 to 3, leaving columns 4 and 5 for the date cell placed
            // next.
            Grid.SetColumnSpan(bo, 4);
            Run run15 = new Run() {
                FontSize = 8,
                Text = "data e ora trasporto:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run15);
            Run run16 = new Run() {
                FontSize = 10,
                Text = $"{(doc.DatiSpedizione.DataRitiro.Date.Add(doc.DatiSpedizione.OraRitiro)):g}",
                FontWeight = FontWeights.Bold
            };
            paragraph.Inlines.Add(run16);
            // Only this cell is centered, across its two merged columns.
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Center };
            rich.Blocks.Add(paragraph);
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 4);
            Grid.SetRow(bo, 1);
            Grid.SetColumnSpan(bo, 2);
            // Third and last row: the carrier and its signature.
            gridTrasporto.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            TextBlock fatturabot6 = new TextBlock() { Text = "Firma Vettore", FontSize = 10, Foreground = colorebold };
            // Only a left line is drawn, because the outer border already closes the bottom of
            // this last row.
            var boFirmaVet = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(1,0,0,0 ), Child = fatturabot6 };
            gridTrasporto.Children.Add(boFirmaVet);
            Grid.SetColumn(boFirmaVet, 6);
            Grid.SetRow(boFirmaVet, 2);
            Run run17 = new Run() {
                FontSize = 8,
                Text = "vettore:\r",
                FontWeight = FontWeights.Normal
            };
            paragraph = new Paragraph();
            paragraph.Inlines.Add(run17);
            Run run18 = new Run() {
                FontSize = 10,
                Text = doc.DatiSpedizione.Vettore?.Description ?? " ",
                FontWeight = FontWeights.Normal
            };
            paragraph.Inlines.Add(run18);
            rich = new RichTextBlock() { HorizontalTextAlignment = TextAlignment.Left };
            rich.Blocks.Add(paragraph);
            // A zero-thickness border draws no line. The outer grid border already frames this
            // bottom cell.
            bo = new Border() { BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 0), Child = rich };
            gridTrasporto.Children.Add(bo);
            Grid.SetColumn(bo, 0);
            Grid.SetRow(bo, 2);
            // The carrier name spans all six field columns, so only the signature column sits
            // beside it.
            Grid.SetColumnSpan(bo, 6);

            // Each cell has been given its own row and column, so the grid is complete when it is
            // returned.
            return gridTrasporto;
        }
    }
}
