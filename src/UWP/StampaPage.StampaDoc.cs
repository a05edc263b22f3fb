using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.UWP.Print;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelleZo.UWP
{
    public partial class StampaPage : Xamarin.Forms.ContentPage, Services.IStampa
    {
        public async System.Threading.Tasks.Task<bool> StampaDoc(List<Item> list, string pdfDir, string titolo, string sottotitolo, Destinatario destinatario, string footer = null, Xamarin.Forms.Page parent = null)
        {
            landscape = false;
            primavolta = false;
            stacklogo.IsVisible = true;
            stacketichetta.IsVisible = false;
            _destinatario = destinatario;
            _nomedoc = null;
            var fgray = new SolidColorBrush(Windows.UI.Colors.DarkGray);

            var bgray = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 240, 240, 240));
            var bwhite = new SolidColorBrush(Windows.UI.Colors.White);

            _elementsstoPrint.Clear();
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Enter Strampa");
                _elementsstoPrint.Clear();

                var doc = new MelleZo.Models.Documenti.DocumentoUscita();
                doc.Fornitore = MelleZo.AppManager.Impostazioni.GetImpostazione<MelleZo.Models.Fornitore>("AZIENDA");
                var grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                int rowpage = 0;
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                var header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                grid.Children.Add(header);
                Grid.SetColumn(header, 0); Grid.SetRow(header, rowpage++);
                if (!string.IsNullOrEmpty(titolo))
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                    grid.Children.Add(title);
                    Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                }
                if (!string.IsNullOrEmpty(sottotitolo))
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                    grid.Children.Add(subtitle);
                    Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                }

                var size = new Size(760, 1056);
                grid.Measure(size);
                var hpage = size.Height - grid.DesiredSize.Height - 30;

                var page = new Grid();
                page.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                int rowpagin = 1;
                bool writing = false;

                if (list.Count > 0 && typeof(Models.Pagamento) == list[0].GetType() && !(titolo?.ToLower().Contains("sospesi") ?? false) && !(titolo?.ToLower().Contains("differiti") ?? false))
                {
                    PageToPrint.AddHeaderPagamentoCompleto(page, fgray, bgray);
                    rowpagin = 1;
                    foreach (var item in list)
                    {
                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            PageToPrint.AddFooterPagamentoCompleto(page, rowpagin, fgray);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);


                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);

                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            PageToPrint.AddHeaderPagamentoCompleto(page, fgray, bgray);
                            rowpagin = 1;
                        }
                        if (!writing)
                            PageToPrint.AddPagamentoCompleto((Models.Pagamento)item, page, rowpagin++, fgray, bwhite);
                        else
                            PageToPrint.AddPagamentoCompleto((Models.Pagamento)item, page, rowpagin++, fgray, bgray);
                        writing = !writing;
                    }

                    PageToPrint.AddFooterPagamentoCompleto(page, rowpagin, fgray);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    page = null;
                }
                else if (list.Count > 0 && typeof(Models.PrimaNotaItem) == list[0].GetType())
                {
                    size = new Size(1056, 760);
                    grid.Measure(size);
                    hpage = size.Height - grid.DesiredSize.Height - 30;

                    landscape = true;
                    if (destinatario != null && destinatario.Nome == "ESPORTAPDF")
                    {
                        docsctring = titolo;
                        var folder = ApplicationData.Current.LocalFolder;
                        var item = await folder.TryGetItemAsync($"{docsctring}.pdf");
                        if (item != null)
                        {
                            await System.Threading.Tasks.Task.FromResult(true);
                            return true;
                        }
                    }
                    else
                    {
                        docsctring = null;
                    }


                    if (titolo.ToLower().Contains("report giornaliero"))
                    {
                        var grida = new Grid();
                        grida.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                        grida.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(130, GridUnitType.Pixel) });
                        grida.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Pixel) });
                        grida.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                        grida.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(130, GridUnitType.Pixel) });


                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grida.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                        var ddt = new TextBlock { Text = "DDT: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 0); Grid.SetColumn(ddt, 0);

                        ddt = new TextBlock { Text = destinatario.Cellulare.Split(';')[0], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 0); Grid.SetColumn(ddt, 1);

                        ddt = new TextBlock { Text = "Fatture: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 1); Grid.SetColumn(ddt, 0);

                        ddt = new TextBlock { Text = destinatario.Cellulare.Split(';')[1], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 1); Grid.SetColumn(ddt, 1);

                        ddt = new TextBlock { Text = "Ricevute: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 2); Grid.SetColumn(ddt, 0);

                        ddt = new TextBlock { Text = destinatario.Cellulare.Split(';')[2], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 2); Grid.SetColumn(ddt, 1);

                        var mail = destinatario.EmailPersonale.Split(';');

                        int contro = 3;
                        if (AppManager.InCLoud)
                        {
                            ddt = new TextBlock { Text = "Saldo CLD: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                            grida.Children.Add(ddt);
                            Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 0);

                            ddt = new TextBlock { Text = mail[2], FontSize = 14, TextAlignment = TextAlignment.Right };
                            grida.Children.Add(ddt);
                            Grid.SetRow(ddt, contro++); Grid.SetColumn(ddt, 1);
                        }

                        ddt = new TextBlock { Text = "Altri incassi: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 0);

                        ddt = new TextBlock { Text = mail[3], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro++); Grid.SetColumn(ddt, 1);

                        ddt = new TextBlock { Text = "Altri pagamenti: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 0);

                        ddt = new TextBlock { Text = destinatario.Cellulare.Split(';')[4], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro++); Grid.SetColumn(ddt, 1);

                        var border = new Border { Background = bgray, BorderBrush = fgray, BorderThickness = new Thickness(1, 1, 0, 1) };
                        grida.Children.Add(border);
                        Grid.SetColumn(border, 0);
                        Grid.SetColumnSpan(border, 2);
                        Grid.SetRow(border, contro++);

                        ddt = new TextBlock { Text = "Totale: ", FontSize = 14, TextAlignment = TextAlignment.Right, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 0);

                        ddt = new TextBlock { Text = destinatario.Cellulare.Split(';')[3], FontSize = 14, TextAlignment = TextAlignment.Right, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 1);

                        ddt = new TextBlock { Text = "Bonifici: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 0); Grid.SetColumn(ddt, 3);

                        ddt = new TextBlock { Text = mail[5], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 0); Grid.SetColumn(ddt, 4);

                        ddt = new TextBlock { Text = "Assegni: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 1); Grid.SetColumn(ddt, 3);

                        ddt = new TextBlock { Text = destinatario.Cellulare.Split(';')[5], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 1); Grid.SetColumn(ddt, 4);

                        ddt = new TextBlock { Text = "POS: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 2); Grid.SetColumn(ddt, 3);

                        ddt = new TextBlock { Text = mail[0], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 2); Grid.SetColumn(ddt, 4);

                        ddt = new TextBlock { Text = "Contante: ", FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 3); Grid.SetColumn(ddt, 3);

                        ddt = new TextBlock { Text = mail[4], FontSize = 14, TextAlignment = TextAlignment.Right };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, 3); Grid.SetColumn(ddt, 4);

                        border = new Border { Background = bgray, BorderBrush = fgray, BorderThickness = new Thickness(1, 1, 0, 1) };
                        grida.Children.Add(border);
                        Grid.SetColumn(border, 3);
                        Grid.SetColumnSpan(border, 2);
                        Grid.SetRow(border, contro - 1);

                        ddt = new TextBlock { Text = "Totale sospesi: ", FontSize = 14, TextAlignment = TextAlignment.Right, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 3);

                        ddt = new TextBlock { Text = mail[1], FontSize = 14, TextAlignment = TextAlignment.Right, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grida.Children.Add(ddt);
                        Grid.SetRow(ddt, contro); Grid.SetColumn(ddt, 4);


                        grid.Children.Add(grida);
                        Grid.SetColumn(grida, 0); Grid.SetRow(grida, rowpage++);

                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        grid.Measure(size);
                        hpage = size.Height - grid.DesiredSize.Height - 30;
                        PageToPrint.AddHeaderReportGiornaliero(page, fgray, bgray);


                    }
                    else
                        PageToPrint.AddHeaderPrimaNotaItem(page, fgray, bgray);
                    rowpagin = 1;
                    foreach (var item in list)
                    {
                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            PageToPrint.AddFooterPrimaNotaItem(page, rowpagin, fgray);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);


                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);

                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            if (titolo.ToLower().Contains("report giornaliero"))
                                PageToPrint.AddHeaderReportGiornaliero(page, fgray, bgray);
                            else
                                PageToPrint.AddHeaderPrimaNotaItem(page, fgray, bgray);
                            rowpagin = 1;
                        }
                        if (!writing)
                            PageToPrint.AddPrimaNotaItem((Models.PrimaNotaItem)item, page, rowpagin++, fgray, bwhite);
                        else
                            PageToPrint.AddPrimaNotaItem((Models.PrimaNotaItem)item, page, rowpagin++, fgray, bgray);
                        writing = !writing;
                    }
                    PageToPrint.AddFooterPrimaNotaItem(page, rowpagin, fgray);
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    page = null;
                }
                else if (list.Count > 0 && typeof(Models.Documenti.DocumentoUscita) == list[0].GetType()) // fatture di vendita
                {
                    PageToPrint.AddHeaderDocs(page, fgray, bgray, true);
                    rowpagin = 1;

                    var elementi = list.Cast<Models.Documenti.DocumentoUscita>().OrderBy(o => o.Data.Date).ThenBy(o => o.Numero).ToList();
                    var ladata = elementi[0].Data.Date;

                    foreach (var item in elementi)
                    {
                        if (item.Data.Date != ladata)
                        {
                            var giorno = elementi.Where(o => o.Data.Date == ladata);
                            PageToPrint.InserisciTotale(page, rowpagin, ladata, new decimal[] { giorno.Sum(o => o.ImponibileContabile), giorno.Sum(o => o.CauzioneContabile), giorno.Sum(o => o.IVAContabile), giorno.Sum(o => o.TotaleContabile) }, fgray, bwhite);
                            rowpagin += 3;
                            ladata = item.Data.Date;
                        }
                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            PageToPrint.AddFooterDocs(page, rowpagin, fgray);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);

                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                            grid.Children.Add(header);
                            Grid.SetColumn(header, 0);
                            Grid.SetRow(header, rowpage++);

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            PageToPrint.AddHeaderDocs(page, fgray, bgray, true);
                            rowpagin = 1;
                        }
                        if (writing)
                        {
                            //stampa intestazione fattura di uscita 
                            PageToPrint.AddDocsUscitaItem((Models.Documenti.DocumentoUscita)item, page, rowpagin++, fgray, bgray);

#if false // another version's payment: Pagamento.DescApp and DocOri do not exist here
                            var pagame = AppManager.Pagamenti.Items.FirstOrDefault(o => o.DescApp == "SCONTROCASSA" && o.DocOri == ((Models.Documenti.DocumentoUscita)item).Codice);
#else
                            var pagame = AppManager.Pagamenti.Items.FirstOrDefault(o => o.Documenti != null && o.Documenti.Any(d => d.IdDocumento == ((Models.Documenti.DocumentoUscita)item).Id));
#endif
                            if (pagame != null)
                                PageToPrint.AddPagamentoDoc(pagame, page, rowpagin++, fgray, bgray);
                        }
                        else
                        {
                            PageToPrint.AddDocsUscitaItem((Models.Documenti.DocumentoUscita)item, page, rowpagin++, fgray, bwhite);
#if false // another version's payment: Pagamento.DescApp and DocOri do not exist here
                            var pagame = AppManager.Pagamenti.Items.FirstOrDefault(o => o.DescApp == "SCONTROCASSA" && o.DocOri == ((Models.Documenti.DocumentoUscita)item).Codice);
#else
                            var pagame = AppManager.Pagamenti.Items.FirstOrDefault(o => o.Documenti != null && o.Documenti.Any(d => d.IdDocumento == ((Models.Documenti.DocumentoUscita)item).Id));
#endif
                            if (pagame != null)
                                PageToPrint.AddPagamentoDoc(pagame, page, rowpagin++, fgray, bwhite);
                        }
                        writing = !writing;
                    }
                    var range = elementi.Where(o => o.Data.Date == ladata);
                    PageToPrint.InserisciTotale(page, rowpagin, ladata, new decimal[] { range.Sum(o => o.ImponibileContabile), range.Sum(o => o.CauzioneContabile), range.Sum(o => o.IVAContabile), range.Sum(o => o.TotaleContabile) }, fgray, bwhite);
                    rowpagin += 3;

                    PageToPrint.AddFooterDocs(page, rowpagin, fgray);
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    // clear page
                    // margin 30 top 40 bottom
                    grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    rowpage = 0;

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                    grid.Children.Add(header);
                    Grid.SetColumn(header, 0);
                    Grid.SetRow(header, rowpage++);

                    if (!string.IsNullOrEmpty(titolo))
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grid.Children.Add(title);
                        Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                    }
                    if (!string.IsNullOrEmpty(sottotitolo))
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                        grid.Children.Add(subtitle);
                        Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                    }

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var docs = PageToPrint.GetDocsTotali(elementi, fgray, bgray);
                    grid.Children.Add(docs);
                    Grid.SetColumn(docs, 0); Grid.SetRow(docs, rowpage++);
                    _elementsstoPrint.Add(grid);
                    page = null;
                    range = null;
                    docs = null;
                }
                else if (list.Count > 0 && typeof(Models.Documenti.DocumentoIngresso) == list[0].GetType()) // fatture di acquisto
                {
                    PageToPrint.AddHeaderDocs(page, fgray, bgray, true);
                    rowpagin = 1;
                    var elementi = list.Cast<Models.Documenti.DocumentoIngresso>().OrderBy(o => o.Data.Date).ThenBy(o => o.Numero).ToList();
                    var ladata = elementi[0].Data.Date;

                    foreach (var item in elementi)
                    {
                        if (item.Data.Date != ladata)
                        {
                            var giorno = elementi.Where(o => o.Data.Date == ladata);
                            PageToPrint.InserisciTotale(page, rowpagin, ladata, new decimal[] { giorno.Sum(o => o.ImponibileContabile), giorno.Sum(o => o.CauzioneContabile), giorno.Sum(o => o.IVAContabile), giorno.Sum(o => o.TotaleContabile) }, fgray, bwhite);
                            rowpagin += 3;
                            ladata = item.Data.Date;
                        }
                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            PageToPrint.AddFooterDocs(page, rowpagin, fgray);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);
                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                            grid.Children.Add(header);
                            Grid.SetColumn(header, 0);
                            Grid.SetRow(header, rowpage++);

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            PageToPrint.AddHeaderDocs(page, fgray, bgray, true);
                            rowpagin = 1;
                        }
                        if (writing)
                            PageToPrint.AddDocsUscitaItem((Models.Documenti.DocumentoIngresso)item, page, rowpagin++, fgray, bgray);
                        else
                            PageToPrint.AddDocsUscitaItem((Models.Documenti.DocumentoIngresso)item, page, rowpagin++, fgray, bwhite);
                        writing = !writing;
                    }
                    var range = elementi.Where(o => o.Data.Date == ladata);
                    PageToPrint.InserisciTotale(page, rowpagin, ladata, new decimal[] { range.Sum(o => o.ImponibileContabile), range.Sum(o => o.CauzioneContabile), range.Sum(o => o.IVAContabile), range.Sum(o => o.TotaleContabile) }, fgray, bwhite);
                    rowpagin += 3;

                    PageToPrint.AddFooterDocs(page, rowpagin, fgray);
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    // clear page
                    // margin 30 top 40 bottom
                    grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    rowpage = 0;

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                    grid.Children.Add(header);
                    Grid.SetColumn(header, 0);
                    Grid.SetRow(header, rowpage++);

                    if (!string.IsNullOrEmpty(titolo))
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grid.Children.Add(title);
                        Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                    }
                    if (!string.IsNullOrEmpty(sottotitolo))
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                        grid.Children.Add(subtitle);
                        Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                    }

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var docs = PageToPrint.GetDocsTotali(elementi, fgray, bgray);
                    grid.Children.Add(docs);
                    Grid.SetColumn(docs, 0); Grid.SetRow(docs, rowpage++);
                    _elementsstoPrint.Add(grid);
                    page = null;
                    range = null;
                    docs = null;
                }
                else if (list.Count > 0 && typeof(Util.ItemGruppo) == list[0].GetType()) // riepilogo iva
                {
                    PageToPrint.AddHeaderDocs(page, fgray, bgray, false);
                    rowpagin = 1;
                    var elementi = list.Cast<Util.ItemGruppo>().OrderBy(o => o.GruppoIVA.Data.Date).ThenBy(o => o.GruppoIVA.Numero).ToList();
                    var ladata = elementi[0].GruppoIVA.Data.Date;

                    foreach (Util.ItemGruppo item in elementi)
                    {

                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);

                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                            grid.Children.Add(header);
                            Grid.SetColumn(header, 0);
                            Grid.SetRow(header, rowpage++);

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            PageToPrint.AddHeaderDocs(page, fgray, bgray, false);
                            rowpagin = 1;
                        }
                        if (!writing)
                            PageToPrint.AddRiepilogoIVA(item.GruppoIVA, page, rowpagin++, fgray, bwhite);
                        else
                            PageToPrint.AddRiepilogoIVA(item.GruppoIVA, page, rowpagin++, fgray, bwhite);
                        // ogni riga
                        rowpagin++;
                        writing = !writing;
                    }
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    // clear page
                    // margin 30 top 40 bottom
                    grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    rowpage = 0;

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                    grid.Children.Add(header);
                    Grid.SetColumn(header, 0);
                    Grid.SetRow(header, rowpage++);

                    if (!string.IsNullOrEmpty(titolo))
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                        grid.Children.Add(title);
                        Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                    }
                    if (!string.IsNullOrEmpty(sottotitolo))
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                        grid.Children.Add(subtitle);
                        Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                    }

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var docs = PageToPrint.GetDocsTotali(elementi, fgray, bgray);
                    grid.Children.Add(docs);
                    Grid.SetColumn(docs, 0); Grid.SetRow(docs, rowpage++);
                    _elementsstoPrint.Add(grid);
                    page = null;
                    docs = null;
                }
                else if (list.Count > 0 && typeof(Models.Pagamento) == list[0].GetType() && titolo.ToLower().Contains("sospesi"))
                {
                    PageToPrint.AddHeaderPagamento(page, fgray, bgray);
                    rowpagin = 1;
                    foreach (var item in list)
                    {
                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            PageToPrint.AddFooterPagamentoItem(page, rowpagin, fgray);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);

                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                            grid.Children.Add(header);
                            Grid.SetColumn(header, 0);
                            Grid.SetRow(header, rowpage++);

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            PageToPrint.AddHeaderPagamento(page, fgray, bgray);
                            rowpagin = 1;
                        }
                        if (writing)
                            PageToPrint.AddPagamentoItem((Models.Pagamento)item, page, rowpagin++, fgray, bgray);
                        else
                            PageToPrint.AddPagamentoItem((Models.Pagamento)item, page, rowpagin++, fgray, bwhite);
                        writing = !writing;
                    }
                    PageToPrint.AddFooterPagamentoItem(page, rowpagin, fgray);
                    var subtot = list.Cast<Models.Pagamento>();
                    PageToPrint.AddTotaleItem(subtot.Sum(o => o.Importo), page, rowpagin, fgray);
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    subtot = null;
                    page = null;
                }
                else if (list.Count > 0 && typeof(Models.Pagamento) == list[0].GetType() && titolo.ToLower().Contains("differiti"))
                {
                    PageToPrint.AddHeaderPagamentoCompleto(page, fgray, bgray);
                    rowpagin = 1;
                    foreach (var item in list)
                    {
                        page.Measure(size);
                        if (page.DesiredSize.Height > hpage)
                        {
                            PageToPrint.AddFooterPagamentoCompleto(page, rowpagin,fgray);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            grid.Children.Add(page);
                            Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagings = new TextBlock { Text = "continua nella pagina successiva ...", FontSize = 9, TextAlignment = TextAlignment.Right, Foreground = new SolidColorBrush(Windows.UI.Colors.Red) };
                            grid.Children.Add(pagings);
                            Grid.SetColumn(pagings, 0); Grid.SetRow(pagings, rowpage++);

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            var pagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                            grid.Children.Add(pagin);
                            Grid.SetColumn(pagin, 0); Grid.SetRow(pagin, rowpage);

                            _elementsstoPrint.Add(grid);

                            grid = new Grid { Padding = new Thickness(30, 30, 30, 40), RowSpacing = 8 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            rowpage = 0;

                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            header = UWP.Print.PageToPrint.GetIntestazione(doc, fgray);
                            grid.Children.Add(header);
                            Grid.SetColumn(header, 0);
                            Grid.SetRow(header, rowpage++);

                            if (!string.IsNullOrEmpty(titolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var title = new TextBlock { Text = titolo, FontSize = 16, FontWeight = Windows.UI.Text.FontWeights.Bold };
                                grid.Children.Add(title);
                                Grid.SetColumn(title, 0); Grid.SetRow(title, rowpage++);
                            }
                            if (!string.IsNullOrEmpty(sottotitolo))
                            {
                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                var subtitle = new TextBlock { Text = sottotitolo, FontSize = 12 };
                                grid.Children.Add(subtitle);
                                Grid.SetColumn(subtitle, 0); Grid.SetRow(subtitle, rowpage++);
                            }
                            grid.Measure(size);
                            hpage = size.Height - grid.DesiredSize.Height - 30;

                            writing = false;

                            page = new Grid();
                            PageToPrint.AddHeaderPagamentoCompleto(page, fgray, bgray);
                            rowpagin = 1;
                        }
                        if (writing)
                            PageToPrint.AddPagamentoCompleto((Models.Pagamento)item, page, rowpagin++, fgray, bgray);
                        else
                        {
                            PageToPrint.AddPagamentoCompleto((Models.Pagamento)item, page, rowpagin++, fgray, bwhite);
                        }
                        writing = !writing;
                    }
                    PageToPrint.AddFooterPagamentoCompleto(page, rowpagin,fgray);
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(page);
                    Grid.SetColumn(page, 0); Grid.SetRow(page, rowpage++);

                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var lastpagin = new TextBlock { Text = $"Pag. {_elementsstoPrint.Count + 1}", FontSize = 10, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                    grid.Children.Add(lastpagin);
                    Grid.SetColumn(lastpagin, 0); Grid.SetRow(lastpagin, rowpage);

                    _elementsstoPrint.Add(grid);
                    page = null;
                }
                await parent.Navigation.PushAsync(this);
            }
            catch (Exception e)
            {
                Xamarin.Forms.MessagingCenter.Send<Exception>(e, "Error");
            }

            await System.Threading.Tasks.Task.FromResult(true);
            return true;

        }

    }
}
