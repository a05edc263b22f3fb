using Newtonsoft.Json;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

// Il modello di elemento per la pagina utente è documentato all'indirichetto https://go.microsoft.com/fwlink/?LinkId=234236

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {

        private static Grid GetImballi(DocumentoIngresso doc, SolidColorBrush colorebold, SolidColorBrush sfondo)
        {
            Grid tab = new Grid() { BorderBrush = colorebold, BorderThickness = new Thickness(1) };
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            double fonsize = 8;
            tab.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            TextBlock head1 = new TextBlock() { FontSize = fonsize, Text = "SITUAZIONE IMBALLI A RENDERE CAUZIONATI", HorizontalTextAlignment = TextAlignment.Left };
            Border head1b = new Border() { Child = head1, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 1) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 0); Grid.SetRow(head1b, 0); Grid.SetColumnSpan(head1b, 7);

            tab.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            TextBlock head2 = new TextBlock() { FontSize = fonsize, Text = "Descrizione", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 0); Grid.SetRow(head1b, 1);
            head2 = new TextBlock() { FontSize = fonsize, Text = "Saldo", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 1); Grid.SetRow(head1b, 1); Grid.SetColumnSpan(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "Da rendere", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 3); Grid.SetRow(head1b, 1); Grid.SetColumnSpan(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "Cauzione", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 5); Grid.SetRow(head1b, 1); Grid.SetColumnSpan(head1b, 2);

            tab.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            head2 = new TextBlock() { FontSize = fonsize, Text = "imballo o cassa", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 0); Grid.SetRow(head1b, 2);

            head2 = new TextBlock() { FontSize = fonsize, Text = "prec.", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 1); Grid.SetRow(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "attuale", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 2); Grid.SetRow(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "prelev.", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 3); Grid.SetRow(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "resi", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 4); Grid.SetRow(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "imp.", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 5); Grid.SetRow(head1b, 2);
            head2 = new TextBlock() { FontSize = fonsize, Text = "tot.", HorizontalTextAlignment = TextAlignment.Left };
            head1b = new Border() { Child = head2, Background = sfondo };
            tab.Children.Add(head1b);
            Grid.SetColumn(head1b, 6); Grid.SetRow(head1b, 2);

            int irow = 3;
            var imballi = doc.Imballi.Where(o => o.Causale == CausaleImballaggio.ResoConCauzione).ToList();

            string[] altro = { $"Causale <> '{CausaleDocumentoIngresso.FatturaDifferitaAcquisto.ToString()}'" };
            string[] altro2 = { $"Causale <> '{CausaleDocumentoUscita.FatturaDifferita.ToString()}'" };
            DateTime dataini = new DateTime(2015, 1, 1);
#if false // another version's lines: Utente, ImpostazioniDocumenti.GetSegnatempo, ScopoSegnatempo, AppManager.Prefernces do not exist here
            Utente ut = null;
            Task te = new Task(() => { ut = (AppManager.Impostazioni as ImpostazioniDocumenti)?.GetSegnatempo(ScopoSegnatempo.ReportInventario); });
            te.Start();
            Task.WaitAll(new[] { te }, 2000);

            Utente emp = null;
            Task ter = new Task(() => { emp = AppManager.Prefernces.GetEmployeeData(); });
            ter.Start();
            Task.WaitAll(new[] { ter }, 2000);

#endif
            foreach (ImballoUsato imb in imballi)
            {
                if (imb.Causale == CausaleImballaggio.ResoConCauzione)
                {
#if false // another version's shape: GetSaldoDettaglioImballi(..., ut, emp) and SaldoImballoItem.IdFornitore do not exist here
                    List<SaldoImballoItem> saldo = AppManager.Saldi.GetSaldoDettaglioImballi(doc.Fornitore.Id, imb.CodiceImballo, doc.Data, ut, emp);
                    SaldoImballoItem item = saldo.FirstOrDefault(o => o.IdFornitore < 9000000);
#else
                    List<SaldoImballoItem> saldo = AppManager.Saldi.GetSaldoDettaglioImballi(doc.Fornitore.Id, imb.CodiceImballo, doc.Data);
                    SaldoImballoItem item = saldo.FirstOrDefault(o => !o.IsCliente);
#endif

                    string valore = "";
                    string valorepre = "";
                    if (item != null)
                    {
                        valore = item.Saldo.ToString("n");
                        int idx = saldo.IndexOf(item) - 1;
                        if (idx < saldo.Count && idx >= 0)
                            valorepre = saldo[idx].Saldo.ToString("n");
                    }
                    else
                    {
                        if (saldo.Count > 0)
                        {
                            valore = saldo[0].Saldo.ToString("n");
                            valorepre = saldo[0].Saldo.ToString("n");
                        }

                    }

                    tab.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    TextBlock data = new TextBlock() { FontSize = fonsize, Text = imb.Imballo.Descrizione, HorizontalTextAlignment = TextAlignment.Left };
                    Border head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 0) };
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 0); Grid.SetRow(head11, irow);
                    data = new TextBlock() { FontSize = fonsize, Text = valorepre, HorizontalTextAlignment = TextAlignment.Left };
                    head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 1); Grid.SetRow(head11, irow);
                    data = new TextBlock() { FontSize = fonsize, Text = valore, HorizontalTextAlignment = TextAlignment.Left };
                    head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 0) };
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 2); Grid.SetRow(head11, irow);
                    data = new TextBlock() { FontSize = fonsize, Text = imb.NumeroColli.ToString("n"), HorizontalTextAlignment = TextAlignment.Left };
                    head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0)};
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 3); Grid.SetRow(head11, irow);
                    data = new TextBlock() { FontSize = fonsize, Text = "", HorizontalTextAlignment = TextAlignment.Left };
                    head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 0)};
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 4); Grid.SetRow(head11, irow);
                    data = new TextBlock() { FontSize = fonsize, Text = imb.CauzioneUnitaria.ToString("c"), HorizontalTextAlignment = TextAlignment.Left };
                    head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 5); Grid.SetRow(head11, irow);
                    data = new TextBlock() { FontSize = fonsize, Text = imb.Cauzione.ToString("c"), HorizontalTextAlignment = TextAlignment.Left };
                    head11 = new Border() { Child = data, BorderBrush = colorebold, BorderThickness = new Thickness(0, 0, 0, 0) };
                    tab.Children.Add(head11);
                    Grid.SetColumn(head11, 6); Grid.SetRow(head11, irow++);
                }
            }
            tab.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            TextBlock data2 = new TextBlock() { FontSize = fonsize, Text = " ", HorizontalTextAlignment = TextAlignment.Left };
            Border head12 = new Border() { Child = data2 };
            tab.Children.Add(head12);
            Grid.SetColumn(head12, 0); Grid.SetRow(head12, irow);
            data2 = new TextBlock() { FontSize = fonsize, Text = " ", HorizontalTextAlignment = TextAlignment.Left };
            head12 = new Border() { Child = data2, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head12);
            Grid.SetColumn(head12, 1); Grid.SetRow(head12, irow);
            Grid.SetColumnSpan(head12, 2);
            data2 = new TextBlock() { FontSize = fonsize, Text = " ", HorizontalTextAlignment = TextAlignment.Left };
            head12 = new Border() { Child = data2, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head12);
            Grid.SetColumn(head12, 3); Grid.SetRow(head12, irow);
            Grid.SetColumnSpan(head12, 2);
            data2 = new TextBlock() { FontSize = fonsize, Text = " ", HorizontalTextAlignment = TextAlignment.Left };
            head12 = new Border() { Child = data2, BorderBrush = colorebold, BorderThickness = new Thickness(1, 0, 0, 0) };
            tab.Children.Add(head12);
            Grid.SetColumn(head12, 5); Grid.SetRow(head12, irow);
            Grid.SetColumnSpan(head12, 2);
            return tab;
        }
    }
}
