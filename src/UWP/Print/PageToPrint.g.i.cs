namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : global::Windows.UI.Xaml.Controls.Page, global::Windows.UI.Xaml.Markup.IComponentConnector, global::Windows.UI.Xaml.Markup.IComponentConnector2
    {
        internal static global::Windows.UI.Xaml.Controls.Grid GetTotali(MelleZo.Models.Documenti.PreventivoServizi doc, global::Windows.UI.Xaml.Media.SolidColorBrush colorebold, global::Windows.UI.Xaml.Media.SolidColorBrush sfondo) {
            global::Windows.UI.Xaml.Controls.Grid requestedElement_17 = new global::Windows.UI.Xaml.Controls.Grid();
            global::Windows.UI.Xaml.Controls.ColumnDefinition requestedElement_18 = new global::Windows.UI.Xaml.Controls.ColumnDefinition();
            requestedElement_18.Width =  new Windows.UI.Xaml.GridLength(2, Windows.UI.Xaml.GridUnitType.Star);
            requestedElement_17.ColumnDefinitions.Add(requestedElement_18);
            global::Windows.UI.Xaml.Controls.ColumnDefinition requestedElement_19 = new global::Windows.UI.Xaml.Controls.ColumnDefinition();
            requestedElement_19.Width =  new Windows.UI.Xaml.GridLength(5, Windows.UI.Xaml.GridUnitType.Star);
            requestedElement_17.ColumnDefinitions.Add(requestedElement_19);
            global::Windows.UI.Xaml.Controls.ColumnDefinition requestedElement_20 = new global::Windows.UI.Xaml.Controls.ColumnDefinition();
            requestedElement_20.Width =  new Windows.UI.Xaml.GridLength(2, Windows.UI.Xaml.GridUnitType.Star);
            requestedElement_17.ColumnDefinitions.Add(requestedElement_20);
            int i = 0;
            if (doc.Acconto > 0 || doc.Sconto > 0) {
                global::Windows.UI.Xaml.Controls.RowDefinition requestedElement_22 = new global::Windows.UI.Xaml.Controls.RowDefinition();
                requestedElement_22.Height = new global::Windows.UI.Xaml.GridLength(1.0D, global::Windows.UI.Xaml.GridUnitType.Auto);
                requestedElement_17.RowDefinitions.Add(requestedElement_22);
                global::Windows.UI.Xaml.Controls.Border requestedElement_23 = new global::Windows.UI.Xaml.Controls.Border();
                requestedElement_23.Background = colorebold;
                requestedElement_23.Height = 1.0;
                requestedElement_17.Children.Add(requestedElement_23);
                global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_23, 0);
                global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_23, i++);
                global::Windows.UI.Xaml.Controls.Grid.SetColumnSpan(requestedElement_23, 3);
                global::Windows.UI.Xaml.Controls.RowDefinition requestedElement_24 = new global::Windows.UI.Xaml.Controls.RowDefinition();
                requestedElement_24.Height = new global::Windows.UI.Xaml.GridLength(1.0D, global::Windows.UI.Xaml.GridUnitType.Auto);
                requestedElement_17.RowDefinitions.Add(requestedElement_24);
                global::Windows.UI.Xaml.Documents.Paragraph requestedElement_25 = new global::Windows.UI.Xaml.Documents.Paragraph();
                global::Windows.UI.Xaml.Documents.Run requestedElement_26 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_26.FontSize = 8.0;
                requestedElement_26.Text = "sconto:\r";
                requestedElement_26.FontWeight = global::Windows.UI.Text.FontWeights.Normal;
                requestedElement_25.Inlines.Add(requestedElement_26);
                global::Windows.UI.Xaml.Documents.Run requestedElement_27 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_27.FontSize = 10.0;
                requestedElement_27.Text = $"{doc.Sconto}%";
                requestedElement_27.FontWeight = global::Windows.UI.Text.FontWeights.Bold;
                requestedElement_25.Inlines.Add(requestedElement_27);
                global::Windows.UI.Xaml.Controls.RichTextBlock requestedElement_28 = new global::Windows.UI.Xaml.Controls.RichTextBlock();
                requestedElement_28.HorizontalTextAlignment = global::Windows.UI.Xaml.TextAlignment.Center;
                requestedElement_28.Blocks.Add(requestedElement_25);
                requestedElement_17.Children.Add(requestedElement_28);
                global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_28, 0);
                global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_28, i);
                if (doc.Acconto > 0) {
                    global::Windows.UI.Xaml.Documents.Paragraph requestedElement_29 = new global::Windows.UI.Xaml.Documents.Paragraph();
                    global::Windows.UI.Xaml.Documents.Run requestedElement_30 = new global::Windows.UI.Xaml.Documents.Run();
                    requestedElement_30.FontSize = 8.0;
                    requestedElement_30.Text = "acconto: ";
                    requestedElement_30.FontWeight = global::Windows.UI.Text.FontWeights.Normal;
                    requestedElement_29.Inlines.Add(requestedElement_30);
                    global::Windows.UI.Xaml.Documents.Run requestedElement_31 = new global::Windows.UI.Xaml.Documents.Run();
                    requestedElement_31.FontSize = 10.0;
                    requestedElement_31.Text = $"{doc.Acconto:c}";
                    requestedElement_31.FontWeight = global::Windows.UI.Text.FontWeights.Bold;
                    requestedElement_29.Inlines.Add(requestedElement_31);
                    global::Windows.UI.Xaml.Controls.RichTextBlock requestedElement_32 = new global::Windows.UI.Xaml.Controls.RichTextBlock();
                    requestedElement_32.HorizontalTextAlignment = global::Windows.UI.Xaml.TextAlignment.Center;
                    requestedElement_32.Blocks.Add(requestedElement_29);
                    requestedElement_17.Children.Add(requestedElement_32);
                    global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_32, 1);
                    global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_32, i);
                }
                i++;
            }
            global::Windows.UI.Xaml.Controls.RowDefinition requestedElement_33 = new global::Windows.UI.Xaml.Controls.RowDefinition();
            requestedElement_33.Height = new global::Windows.UI.Xaml.GridLength(1.0D, global::Windows.UI.Xaml.GridUnitType.Auto);
            requestedElement_17.RowDefinitions.Add(requestedElement_33);
            global::Windows.UI.Xaml.Controls.Border requestedElement_34 = new global::Windows.UI.Xaml.Controls.Border();
            requestedElement_34.BorderBrush = colorebold;
            requestedElement_34.Margin = new Windows.UI.Xaml.Thickness(0, 0, 5, 0);
            requestedElement_34.BorderThickness  = new Windows.UI.Xaml.Thickness(0, 1, 0, 1);
            global::Windows.UI.Xaml.Documents.Paragraph requestedElement_35 = new global::Windows.UI.Xaml.Documents.Paragraph();
            global::Windows.UI.Xaml.Documents.Run requestedElement_36 = new global::Windows.UI.Xaml.Documents.Run();
            requestedElement_36.FontSize = 10.0;
            requestedElement_36.Text = "Note:\r";
            requestedElement_36.FontWeight = global::Windows.UI.Text.FontWeights.Normal;
            requestedElement_35.Inlines.Add(requestedElement_36);
            if (!string.IsNullOrEmpty(doc.Note)) {
                global::Windows.UI.Xaml.Documents.Run requestedElement_37 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_37.FontSize = 12.0;
                requestedElement_37.Text = doc.Note;
                requestedElement_35.Inlines.Add(requestedElement_37);
            }
            global::Windows.UI.Xaml.Controls.RichTextBlock requestedElement_38 = new global::Windows.UI.Xaml.Controls.RichTextBlock();
            requestedElement_38.Blocks.Add(requestedElement_35);
            requestedElement_34.Child = requestedElement_38;
            requestedElement_17.Children.Add(requestedElement_34);
            global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_34, 0);
            global::Windows.UI.Xaml.Controls.Grid.SetColumnSpan(requestedElement_34, 2);
            global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_34, i);
            global::Windows.UI.Xaml.Controls.Grid requestedElement_39 = GetTot((MelleZo.Models.Documenti.DocumentoBase)doc, colorebold, sfondo);
            requestedElement_17.Children.Add(requestedElement_39);
            global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_39, 2);
            global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_39, i);
      
            return requestedElement_17;
        }

        internal static global::Windows.UI.Xaml.Controls.Grid GetTotaliPF(MelleZo.Models.Documenti.PreventivoServizi doc, global::Windows.UI.Xaml.Media.SolidColorBrush colorebold, global::Windows.UI.Xaml.Media.SolidColorBrush sfondo, bool ele = false) {
            global::Windows.UI.Xaml.Controls.Grid requestedElement_77 = new global::Windows.UI.Xaml.Controls.Grid();
            global::Windows.UI.Xaml.Controls.ColumnDefinition requestedElement_78 = new global::Windows.UI.Xaml.Controls.ColumnDefinition();
            requestedElement_78.Width =  new Windows.UI.Xaml.GridLength(2, Windows.UI.Xaml.GridUnitType.Star);
            requestedElement_77.ColumnDefinitions.Add(requestedElement_78);
            global::Windows.UI.Xaml.Controls.ColumnDefinition requestedElement_79 = new global::Windows.UI.Xaml.Controls.ColumnDefinition();
            requestedElement_79.Width =  new Windows.UI.Xaml.GridLength(5, Windows.UI.Xaml.GridUnitType.Star);
            requestedElement_77.ColumnDefinitions.Add(requestedElement_79);
            global::Windows.UI.Xaml.Controls.ColumnDefinition requestedElement_80 = new global::Windows.UI.Xaml.Controls.ColumnDefinition();
            requestedElement_80.Width =  new Windows.UI.Xaml.GridLength(2, Windows.UI.Xaml.GridUnitType.Star);
            requestedElement_77.ColumnDefinitions.Add(requestedElement_80);
            int i = 0;
            if (doc.Acconto > 0 || doc.Sconto > 0) {
                global::Windows.UI.Xaml.Controls.RowDefinition requestedElement_82 = new global::Windows.UI.Xaml.Controls.RowDefinition();
                requestedElement_82.Height = new global::Windows.UI.Xaml.GridLength(1.0D, global::Windows.UI.Xaml.GridUnitType.Auto);
                requestedElement_77.RowDefinitions.Add(requestedElement_82);
                global::Windows.UI.Xaml.Controls.Border requestedElement_83 = new global::Windows.UI.Xaml.Controls.Border();
                requestedElement_83.Background = colorebold;
                requestedElement_83.Height = 1.0;
                requestedElement_77.Children.Add(requestedElement_83);
                global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_83, 0);
                global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_83, i++);
                global::Windows.UI.Xaml.Controls.Grid.SetColumnSpan(requestedElement_83, 3);
                global::Windows.UI.Xaml.Controls.RowDefinition requestedElement_84 = new global::Windows.UI.Xaml.Controls.RowDefinition();
                requestedElement_84.Height = new global::Windows.UI.Xaml.GridLength(1.0D, global::Windows.UI.Xaml.GridUnitType.Auto);
                requestedElement_77.RowDefinitions.Add(requestedElement_84);
                global::Windows.UI.Xaml.Documents.Paragraph requestedElement_85 = new global::Windows.UI.Xaml.Documents.Paragraph();
                global::Windows.UI.Xaml.Documents.Run requestedElement_86 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_86.FontSize = 8.0;
                requestedElement_86.Text = "sconto:\r";
                requestedElement_86.FontWeight = global::Windows.UI.Text.FontWeights.Normal;
                requestedElement_85.Inlines.Add(requestedElement_86);
                global::Windows.UI.Xaml.Documents.Run requestedElement_87 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_87.FontSize = 10.0;
                requestedElement_87.Text = $"{doc.Sconto}%";
                requestedElement_87.FontWeight = global::Windows.UI.Text.FontWeights.Bold;
                requestedElement_85.Inlines.Add(requestedElement_87);
                global::Windows.UI.Xaml.Controls.RichTextBlock requestedElement_88 = new global::Windows.UI.Xaml.Controls.RichTextBlock();
                requestedElement_88.HorizontalTextAlignment = global::Windows.UI.Xaml.TextAlignment.Center;
                requestedElement_88.Blocks.Add(requestedElement_85);
                requestedElement_77.Children.Add(requestedElement_88);
                global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_88, 0);
                global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_88, i);
                if (doc.Acconto > 0) {
                    global::Windows.UI.Xaml.Documents.Paragraph requestedElement_89 = new global::Windows.UI.Xaml.Documents.Paragraph();
                    global::Windows.UI.Xaml.Documents.Run requestedElement_90 = new global::Windows.UI.Xaml.Documents.Run();
                    requestedElement_90.FontSize = 8.0;
                    requestedElement_90.Text = "acconto: ";
                    requestedElement_90.FontWeight = global::Windows.UI.Text.FontWeights.Normal;
                    requestedElement_89.Inlines.Add(requestedElement_90);
                    global::Windows.UI.Xaml.Documents.Run requestedElement_91 = new global::Windows.UI.Xaml.Documents.Run();
                    requestedElement_91.FontSize = 10.0;
                    requestedElement_91.Text = $"{doc.Acconto:c}";
                    requestedElement_91.FontWeight = global::Windows.UI.Text.FontWeights.Bold;
                    requestedElement_89.Inlines.Add(requestedElement_91);
                    global::Windows.UI.Xaml.Controls.RichTextBlock requestedElement_92 = new global::Windows.UI.Xaml.Controls.RichTextBlock();
                    requestedElement_92.HorizontalTextAlignment = global::Windows.UI.Xaml.TextAlignment.Center;
                    requestedElement_92.Blocks.Add(requestedElement_89);
                    requestedElement_77.Children.Add(requestedElement_92);
                    global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_92, 1);
                    global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_92, i);
                }
                i++;
            }
            global::Windows.UI.Xaml.Controls.RowDefinition requestedElement_93 = new global::Windows.UI.Xaml.Controls.RowDefinition();
            requestedElement_93.Height = new global::Windows.UI.Xaml.GridLength(1.0D, global::Windows.UI.Xaml.GridUnitType.Auto);
            requestedElement_77.RowDefinitions.Add(requestedElement_93);
            global::Windows.UI.Xaml.Controls.Border requestedElement_94 = new global::Windows.UI.Xaml.Controls.Border();
            requestedElement_94.BorderBrush = colorebold;
            requestedElement_94.Margin = new Windows.UI.Xaml.Thickness(0, 0, 5, 0);
            requestedElement_94.BorderThickness  = new Windows.UI.Xaml.Thickness(0, 1, 0, 1);
            global::Windows.UI.Xaml.Documents.Paragraph requestedElement_95 = new global::Windows.UI.Xaml.Documents.Paragraph();
            global::Windows.UI.Xaml.Documents.Run requestedElement_96 = new global::Windows.UI.Xaml.Documents.Run();
            requestedElement_96.FontSize = 10.0;
            requestedElement_96.Text = "Note:\r";
            requestedElement_96.FontWeight = global::Windows.UI.Text.FontWeights.Normal;
            requestedElement_95.Inlines.Add(requestedElement_96);
            if (!string.IsNullOrEmpty(doc.Note)) {
                global::Windows.UI.Xaml.Documents.Run requestedElement_97 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_97.FontSize = 12.0;
                requestedElement_97.Text = doc.Note;
                requestedElement_95.Inlines.Add(requestedElement_97);
            }
            if (!ele) {
                global::Windows.UI.Xaml.Documents.Run requestedElement_98 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_98.FontSize = 12.0;
                requestedElement_98.Text = "\rQuesto documento non costituisce fattura fiscale.";
                requestedElement_95.Inlines.Add(requestedElement_98);
            }else {
                global::Windows.UI.Xaml.Documents.Run requestedElement_99 = new global::Windows.UI.Xaml.Documents.Run();
                requestedElement_99.FontSize = 12.0;
                requestedElement_99.Text = " ";
                requestedElement_95.Inlines.Add(requestedElement_99);
            }
            global::Windows.UI.Xaml.Controls.RichTextBlock requestedElement_100 = new global::Windows.UI.Xaml.Controls.RichTextBlock();
            requestedElement_100.Blocks.Add(requestedElement_95);
            requestedElement_94.Child = requestedElement_100;
            requestedElement_77.Children.Add(requestedElement_94);
            global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_94, 0);
            global::Windows.UI.Xaml.Controls.Grid.SetColumnSpan(requestedElement_94, 2);
            global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_94, i);
            global::Windows.UI.Xaml.Controls.Grid requestedElement_101 = GetTot((MelleZo.Models.Documenti.DocumentoBase)doc, colorebold, sfondo);
            requestedElement_77.Children.Add(requestedElement_101);
            global::Windows.UI.Xaml.Controls.Grid.SetColumn(requestedElement_101, 2);
            global::Windows.UI.Xaml.Controls.Grid.SetRow(requestedElement_101, i);

            return requestedElement_77;
        }
    }
}
