/*
 * Lists DDT and receipt sales documents in a date range, one row per article line whose markup is
 * below 30, with price, cost and markup, and can send that list to the print service. The date
 * pickers, quick-range buttons, search bar, refresh toolbar item and page appearance all call
 * ReloadItems, which rebuilds the Items collection bound to the page. A version counter lets only
 * the newest of overlapping async reloads fill the list.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.Documenti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatRicarichi : ContentPage
    {
        public ObservableCollection<PrimaNotaItem> Items { get; set; }

        /// <summary>
        /// Bumped by every ReloadItems call; a load whose captured value no longer matches has been
        /// superseded and drops its results.
        /// </summary>
        private int _reloadVersion;
        
        public StatRicarichi()
        {
            InitializeComponent();
            
            datadal.Date = System.DateTime.Today;
            datala.Date = System.DateTime.Today; 

            Items = new ObservableCollection<PrimaNotaItem>();
            Title = "Riepilogo documenti di vendita";

            // Binding to the page itself exposes Items to the XAML.
            BindingContext = this;

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;

            this.AddCommonToolbar();
        }


        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            if (sender == this.print)
            {
                // The contact of the "AZIENDA" settings entry is passed to the print service along
                // with the rows and the period text.
                Models.Contatto cAZ = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                await DependencyService.Get<IStampa>().Stampa(
                            Items.ToList<Item>(),
                            string.Format("Elenco documenti di vendita ({0})", Title),
                            string.Format("Periodo dal {0:d} al {1:d}", datadal.Date, datala.Date),
                            cAZ,
                            this.Parent as Page);
            }
            else if (sender == aggiorna)
            {
                ReloadItems();
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Both handlers are detached while the two dates are set, so the assignments do not
            // each start a reload; one reload runs after both are set.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;

            if (sender == oggi)
            {
                datala.Date = System.DateTime.Today;
                datadal.Date = System.DateTime.Today;
            }
            else if (sender == ieri)
            {
                datala.Date = System.DateTime.Today.Date.AddDays(-1);
                datadal.Date = System.DateTime.Today.AddDays(-1);
            }
            else if (sender == mese)
            {
                // December is handled apart because Month + 1 would be 13 and the DateTime
                // constructor would throw; otherwise, in March, 1 April minus one day gives 31
                // March.
                if (DateTime.Today.Month == 12)
                    datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
                else
                    datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);

                datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == mesepre)
            {
                // The day before the first of this month is the last of the previous month, and
                // the first minus one month is its first day; in January this gives 1 December to
                // 31 December of the prior year.
                datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
                datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            }

            ReloadItems();

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
        }


        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            ReloadItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReloadItems();
        }

        public async void ReloadItems()
        {
            // Captured before the await so the result can be checked against later calls.
            var version = ++_reloadVersion;
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;

            var l = new List<string>();
            // Cleared before the query, so the list stays empty while the data loads.
            Items.Clear();

            //solo i ddt e le ricevute
            l.Add(string.Format("Causale = '{0}' OR Causale = '{1}'", CausaleDocumentoUscita.DDT.ToString(), CausaleDocumentoUscita.Ricevuta.ToString()));

            var lista = await AppManager.DDTUscita.GetDirectList(datadal.Date, datala.Date, l.ToArray());
            // A newer reload has started meanwhile; this one leaves Items and the indicator to it.
            if (version != _reloadVersion)
                return;
            // Newest documents first.
            var docs = lista.OrderByDescending(o => o.Data).ToList();
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {                
                var fi = searchbar1.Text.ToLower();
                // Case-insensitive substring match on client name or client code, with null fields
                // treated as empty.
                docs = docs.Where(o => (o.Cliente.Nome ?? "").ToLower().Contains(fi) || (o.Cliente.CodiceCliente ?? "").ToLower().Contains(fi)).ToList();
            }

            foreach (var item in docs)
            {
                // Documents with no line under 30 add no rows.
                foreach (var articolo in item.LottiOrdinati.Where(o => o.Ricarico < 30))
                {                    
                    //visulizzazione grafica
                    Items.Add(new PrimaNotaItem
                    {
                        Data = item.Data,
                        Documento = item.NumeroDocumento,
                        Tipo = item.Causale.ToString().SplitCamelCase(),
                        Fornitore = item.Cliente,
                        Causale = articolo.Lotto.CodiceArticolo,
                        Metodo = articolo.Lotto.BarCode,
                        Dare = articolo.Prezzo,
                        Avere = articolo.Lotto.Costo,
                        Saldo = articolo.Ricarico
                    });
                }
            }


            // Reached only by the latest load, so the indicator stops once the current results are
            // shown.
            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReloadItems();
        }
    }
}
