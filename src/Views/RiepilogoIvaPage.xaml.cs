/*
 * Loads outgoing documents for a chosen date range and shows them as VAT summary groups with
 * page-wide totals. ReloadItems does the loading and is called from OnAppearing, the date pickers,
 * the preset range buttons, the switch toggle and the refresh toolbar item. It builds a Causale
 * filter from the two switches, fetches the documents through AppManager.DDTUscita.GetDirectList,
 * and then builds either one group per document or one group per calendar day. The print toolbar
 * item wraps the current groups in ItemGruppo objects and passes them to IStampa.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoIvaPage : ContentPage
    {
        /// <summary>
        /// Fixed at construction: true builds one group per document with its own VAT breakdown,
        /// false merges documents into one group per day.
        /// </summary>
        private bool _dettaglio;
        public System.Collections.ObjectModel.ObservableCollection<GruppoIVA> Items { get; set; }
        public RiepilogoIvaPage(bool dettaglio = false)
        {
            InitializeComponent();
            if (dettaglio)
                Title = "Completa";
            else
                Title = "Giornaliero";
            _dettaglio = dettaglio;
            // The default range is the current month; the end is the first day of next month minus
            // one day, so in a 30-day month it ends on day 30.
            DataIni = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DataFin = DataIni.AddMonths(1).AddDays(-1);
            Items = new System.Collections.ObjectModel.ObservableCollection<GruppoIVA>();
            // The page is its own binding context, so the XAML binds directly to DataIni, DataFin,
            // Items and the totals.
            this.BindingContext = this;
            // Subscribed after the binding context is set, so the pickers receiving their initial
            // dates do not start a load from here.
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            this.AddCommonToolbar();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if(sender == print)
            {
                // The printout's sender is the main contact of the supplier stored under the
                // "AZIENDA" setting.
                var mittente = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                List<Item> items = new List<Item>();
                foreach (var item in Items)
                {
                    items.Add(new ItemGruppo { GruppoIVA = item });
                }
                await DependencyService.Get<IStampa>().Stampa(
                      items.Cast<Item>().ToList(),
                      $"Riepilogo IVA Clienti ({Title})",
                      $"Periodo dal {DataIni:d} al {DataFin:d}",
                      mittente, this.Parent as Page);
            }
            else if(sender == aggiorna)
            {
                ReloadItems();
            }
        }
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clears the selection at once, so rows act only as a display and keep no highlight.
            ItemListView.SelectedItem = null;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Detached while both dates change through binding, so the pickers do not start a load
            // for each date; a single explicit reload follows at the end.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;
            if (sender == oggi)
            {
                DataFin = DataIni = DateTime.Today;
            }
            else if (sender == anno)
            {
                DataFin = new DateTime(DateTime.Today.Year, 12, 31);
                DataIni = new DateTime(DateTime.Today.Year, 1, 1);
            }
            else if (sender == mese)
            {
                DataFin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
                DataIni = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == mesepre)
            {
                // The day before the first of this month is the last day of the previous month;
                // the start is the first of this month moved back one month.
                DataFin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
                DataIni = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            }
            // DataIni and DataFin are plain auto-properties, so the bound pickers only see the new
            // values when the change is raised here.
            OnPropertyChanged(nameof(DataFin));
            OnPropertyChanged(nameof(DataIni));
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            ReloadItems();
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

        public DateTime DataIni { get; set; }
        public DateTime DataFin { get; set; }
        public decimal Imponibile { get; set; }
        public decimal Cauzione { get; set; }
        public decimal IVA { get; set; }
        public decimal Totale { get; set; }
        

        /// <summary>
        /// Incremented at the start of each load. A load whose number no longer matches after the
        /// await drops its results, so only the latest request fills Items.
        /// </summary>
        private int _reloadVersion;

        public async void ReloadItems()
        {
            var versione = ++_reloadVersion;
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            var list = new List<string>();
            // Cleared before the await, so the list stays empty while the fetch runs.
            Items.Clear();
            // Credit notes come with invoices whenever the invoice switch is on. With both
            // switches off, a filter on the literal value 'NULLO' is sent instead of no filter.
            if (fatture.IsToggled && ricevute.IsToggled)
            {
                list.Add($"Causale = '{CausaleDocumentoUscita.Fattura}' OR Causale = '{CausaleDocumentoUscita.FatturaDifferita}' OR Causale = '{CausaleDocumentoUscita.Ricevuta}' OR Causale = '{CausaleDocumentoUscita.NotaCredito}'");
            }
            else if (fatture.IsToggled)
            {
                list.Add($"Causale = '{CausaleDocumentoUscita.Fattura}' OR Causale = '{CausaleDocumentoUscita.FatturaDifferita}' OR Causale = '{CausaleDocumentoUscita.NotaCredito}'");
            }
            else if (ricevute.IsToggled)
            {
                list.Add($"Causale = '{CausaleDocumentoUscita.Ricevuta}'");
            }
            else list.Add($"Causale = 'NULLO'");

            var l = await AppManager.DDTUscita.GetDirectList(DataIni, DataFin, list.ToArray());
            // A stale load returns before touching totals or the indicator; the newer load resets
            // the indicator when it finishes.
            if (versione != _reloadVersion) return;
            // Sorted newest first. GroupBy keeps the order in which keys first appear, so the
            // daily groups are also newest first.
            var documenti = l.OrderByDescending(o => o.Data).ToList();
            // Totals restart from zero on each load, so they reflect only the current result.
            Imponibile = decimal.Zero;
            Cauzione = decimal.Zero;
            IVA = decimal.Zero;
            Totale = decimal.Zero;
            if (_dettaglio)
            {
                foreach (var o in documenti)
                {
                    Imponibile += o.ImponibileContabile;
                    Cauzione += o.CauzioneContabile;
                    IVA += o.IVAContabile;
                    Totale += o.TotaleContabile;
                    // The Causale enum name is split into separate words for display.
                    GruppoIVA g = new GruppoIVA { Data = o.Data, Cliente = o.Cliente.Nome, Numero = o.Numero.ToString(), Causale = o.Causale.ToString().SplitCamelCase(), ImponibileContabile = o.ImponibileContabile, IVAContabile = o.IVAContabile, CauzioneContabile = o.CauzioneContabile, TotaleContabile = o.TotaleContabile };
                    g.AddRange(o.GetDettaglioIVA());
                    Items.Add(g);
                }
            }
            else
            {
                // Grouping on Data.Date drops the time, so every document from one calendar day
                // falls into one group.
                var raggr = documenti.GroupBy(o => o.Data.Date).ToList();
                foreach (var gruppo in raggr)
                {
                    Imponibile += gruppo.Sum(o => o.ImponibileContabile);
                    Cauzione += gruppo.Sum(o => o.CauzioneContabile);
                    IVA += gruppo.Sum(o => o.IVAContabile);
                    Totale += gruppo.Sum(o => o.TotaleContabile);
                    GruppoIVA g = new GruppoIVA { Data = gruppo.Key, ImponibileContabile = gruppo.Sum(o => o.ImponibileContabile), IVAContabile = gruppo.Sum(o => o.IVAContabile), CauzioneContabile = gruppo.Sum(o => o.CauzioneContabile), TotaleContabile = gruppo.Sum(o => o.TotaleContabile) };
                    g.AddRange(gruppo.ToList().GetDettaglioIVAContabile());
                    Items.Add(g);
                }
            }
            // Items is still the same collection instance; the notification is raised for bindings
            // that read the property itself.
            OnPropertyChanged(nameof(Items));
            OnPropertyChanged(nameof(Imponibile));
            OnPropertyChanged(nameof(Cauzione));
            OnPropertyChanged(nameof(IVA));
            OnPropertyChanged(nameof(Totale));
            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        /// <summary>
        /// Any toggle change reruns the load, and the load reads the current state of both
        /// switches.
        /// </summary>
        private void fatture_Toggled(object sender, ToggledEventArgs e)
        {
            ReloadItems();
        }
    }
}
