/*
 * Shows, for a date range chosen with two date pickers or shortcut buttons, one balance row per
 * supplier, plus one row per customer for outgoing credit notes. ReloadItems fetches incoming
 * documents through GetSospesi, sums their ASaldare() values per supplier code and subtracts
 * purchase credit notes. It then appends outgoing credit notes grouped by customer code. A version
 * counter drops results from reloads that a newer one has overtaken. The search bar filters the
 * rows shown without changing Items, and tapping a row opens that party's accounting page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MelleZo.Converters;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Item = MelleZo.Item;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SospesiFornitoriPage : ContentPage
    {
        public ObservableCollection<Pagamento> Items { get; set; }

        public SospesiFornitoriPage()
        {
            InitializeComponent();

            datadal.Date = DateTime.Today;
            datala.Date = DateTime.Today;
            Items = new ObservableCollection<Pagamento>();
            BindingContext = this;
            Title = "Elenco Sospesi Fornitori";

            // Subscribed only after the initial dates are set, so those assignments do not start
            // extra reloads; the constructor reloads once itself.
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;

            ReloadItems();

            this.AddCommonToolbar();
        }

        public decimal Totale { get; set; }

        /// <summary>
        /// Each ReloadItems increments this and keeps its own copy; after every await, a mismatch
        /// means a newer reload has started and this one stops.
        /// </summary>
        private int _reloadVersion;

        async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sender == print)
            {
                var contatto = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                // Prints all of Items, not the filtered view, with the period as subtitle and the
                // company's main contact.
                await DependencyService.Get<IStampa>().Stampa(Items.ToList<Item>(), string.Format("{0}", Title), string.Format("Periodo dal {0:d} al {1:d}", datadal.Date, datala.Date), contatto,  Parent as Page);
            }
            else if (sender == aggiorna)
            {
                ReloadItems();
            }
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Handlers are detached so that setting both pickers leads to a single explicit reload
            // instead of one per changed date.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;

            if (sender == oggi)
            {
                datala.Date = datadal.Date = DateTime.Today;
            }
            else if (sender == ieri)
            {
                datala.Date = datadal.Date = DateTime.Today.Date.AddDays(-1);
            }
            else if (sender == mese)
            {
                // The last day of the month is the first of the next month minus one day, so 1
                // March minus one gives 28 or 29 February. December needs the next year's January.
                if (DateTime.Today.Month < 12)
                {
                    datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
                }
                else
                {
                    datala.Date = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);
                }
                datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == anno)
            {
                datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
                datadal.Date = new DateTime(DateTime.Today.Year, 1, 1);
            }
            ReloadItems();

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
        }

        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (e.NewDate != e.OldDate)
                ReloadItems();
        }

        public async void ReloadItems()
        {
            // The dates are captured with the version, so the results always match the range that
            // was requested.
            var versione = ++_reloadVersion;
            var dal = datadal.Date;
            var al = datala.Date;

            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            List<DocumentoIngresso> documenti_ingresso = await AppManager.DDTIngresso.GetSospesi(dal, al);
            // A stale result is discarded and the busy indicator is left to the newer reload.
            if (versione != _reloadVersion)
                return;
            Items.Clear();
            // Ordering before grouping keeps each group in date order, so First() takes the party
            // from the earliest document.
            var entrate = documenti_ingresso.OrderBy(o => o.Data).GroupBy(o => o.Fornitore.Codice);
            foreach (var cliente in entrate)
            {
                decimal totale = 0;
                foreach (var doc in cliente)
                {
                    // A credit note lowers the supplier's balance: invoices of 100 and 50 plus a
                    // credit note of 30 give 120.
                    if (doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
                        totale -= doc.ASaldare();
                    else
                        totale += doc.ASaldare();
                }
                Items.Add(new Pagamento
                {
                    Fornitore = cliente.First().Fornitore,
                    Importo = totale
                });
            }

            // Items already holds the supplier rows here; if a newer reload has begun, that reload
            // clears and rebuilds them.
            var ddts = await AppManager.DDTUscita.GetSospesi(dal, al);
            if (versione != _reloadVersion)
                return;

            // Only credit notes are taken from outgoing documents. The customer goes into
            // Fornitore, so these rows stay separate from the supplier rows above.
            List<DocumentoUscita> documenti = ddts.Where(o => o.Causale == CausaleDocumentoUscita.NotaCredito).ToList();
            var uscite = documenti.OrderBy(o => o.Data).GroupBy(o => o.Cliente.Codice);
            foreach (var cliente in uscite)
            {
                decimal totale = 0;
                foreach (var doc in cliente)
                {
                    totale += doc.ASaldare();
                }
                Items.Add(new Pagamento
                {
                    Fornitore = cliente.First().Cliente,
                    Importo = totale                    
                });
            }

            // The sum covers every row, whatever the search text.
            Totale = Items.Sum(o => o.Importo);

            OnPropertyChanged("Items");
            OnPropertyChanged("Totale");
            // Reapplies the current search text to the rebuilt collection.
            SearchBar_TextChanged(null,null);

            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Empty text binds the live collection; otherwise Filter binds a filtered sequence.
            if (string.IsNullOrEmpty(searchbar1.Text))
                NoteListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }

        private void Filter()
        {
            string text = searchbar1.Text.ToLower();

            // Case-insensitive substring match on name or code, with null values treated as empty.
            var list = Items.Where(o => (o.Fornitore?.Nome ?? "").ToLower().Contains(text) || (o.Fornitore?.Codice ?? "").ToLower().Contains(text));
            NoteListView.ItemsSource = list;
        }

        async void NoteListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs args)
        {
            var sel = args.SelectedItem as Pagamento;
            if (sel != null)
            {
                await Navigation.PushAsync(new SituazioneContabilePage(sel.Fornitore));

                // Clearing the selection lets the same row be tapped again; the event this raises
                // carries null and is ignored.
                NoteListView.SelectedItem = null;
            }
        }
    }
}
