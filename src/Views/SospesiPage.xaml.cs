/*
 * Shows, for a chosen date range, the open balance of each customer together with each supplier's
 * purchase credit notes, in a searchable list with a grand total. The date pickers, the
 * quick-range buttons and the toolbar all lead to ReloadItems. ReloadItems awaits outgoing and
 * then incoming documents, sums what is left to settle per party into Pagamento rows, and
 * reapplies the search text. A version counter makes a reload stop once a newer one has started.
 * Selecting a row opens the accounting situation of the matching customer.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SospesiPage : ContentPage
    {

        public ObservableCollection<Pagamento> Items { get; set; }
        /// <summary>
        /// Each reload takes the next number and checks it after every await. Example: reload 1 is
        /// waiting, reload 2 sets this to 2, then reload 1 resumes, sees 1 != 2 and returns without
        /// adding rows.
        /// </summary>
        private int reloadVersion;
        public SospesiPage()
        {
            InitializeComponent();
            datadal.Date = DateTime.Today;
            datala.Date = DateTime.Today;
            Items = new ObservableCollection<Pagamento>() { };
            this.BindingContext = this;
            this.Title = "Elenco Sospesi Clienti";
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            // Runs after the handlers are attached, with both dates set to today.
            ReloadItems();
            this.AddCommonToolbar();
        }

        public decimal Totale { get; set; }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == print)
            {
                var c = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                // Prints every loaded row, ignoring the search filter, with the page title, the
                // period text and the company's main contact.
                await DependencyService.Get<IStampa>().Stampa(Items.ToList<Item>(), string.Format("{0}", Title), string.Format("Periodo dal {0:d} al {1:d}", datadal.Date, datala.Date), c, Parent as Page);
                c = null;
            }
            else if (sender == aggiorna)
            {
                ReloadItems();
            }
        }


        private void Button_Clicked(object sender, EventArgs e)
        {
            // Detaching the handlers stops each of the two date changes from firing its own
            // reload. The single reload below runs once both dates are set, and the handlers are
            // attached again afterwards.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;
            if (sender == oggi)
            {
                this.datala.Date = DateTime.Today;
                this.datadal.Date = DateTime.Today;
            }
            else if (sender == ieri)
            {
                this.datala.Date = DateTime.Today.Date.AddDays(-1);
                this.datadal.Date = DateTime.Today.AddDays(-1);
            }
            else if (sender == mese)
            {
                // The last day of the month is the first day of the next month minus one day.
                // Example: February 2024 gives 1 March 2024 minus one day, which is 29 February.
                // December goes to 1 January of the next year, because month 13 would throw.
                if (DateTime.Today.Month < 12)
                    this.datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
                else
                    this.datala.Date = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);
                this.datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == anno)
            {
                this.datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
                this.datadal.Date = new DateTime(DateTime.Today.Year, 01, 01);
            }
            ReloadItems();
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
        }

        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Skips a reload when the picker reports the same date.
            if (e.NewDate != e.OldDate)
                ReloadItems();
        }

        public async void ReloadItems()
        {
            DateTime datada = datadal.Date;
            DateTime dataa = datala.Date;
            int versione = ++reloadVersion;
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            // The list is emptied before the await, so it stays empty while the load runs.
            Items.Clear();
            var documenti = await AppManager.DDTUscita.GetSospesi(datada, dataa);
            if (versione != reloadVersion)
                return;
            // Ordering by date makes First() in each customer group the customer of the earliest
            // document.
            var cu = documenti.OrderBy(o => o.Data).GroupBy(o => o.Cliente.Codice);
            foreach (var gruppo in cu)
            {
                decimal sospeso = 0;
                foreach (var item in gruppo)
                {
                    // Credit notes reduce the customer's balance. Example: 100 and 50 to settle
                    // plus a credit note of 30 gives 120.
                    if (item.Causale == CausaleDocumentoUscita.NotaCredito)
                        sospeso -= item.ASaldare();
                    else
                        sospeso += item.ASaldare();
                }
                Items.Add(new Pagamento() { Fornitore = gruppo.First().Cliente, Importo = sospeso });
            }
            var documenti1 = await AppManager.DDTIngresso.GetSospesi(datada, dataa);
            if (versione != reloadVersion)
                return;
            // Only purchase credit notes are taken from incoming documents, and their amounts are
            // added as positive values per supplier.
            var cu1 = documenti1.Where(o => o.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto).OrderBy(o => o.Data).GroupBy(o => o.Fornitore.Codice);
            foreach (var gruppo in cu1)
            {
                decimal sospeso = 0;
                foreach (var item in gruppo)
                    sospeso += item.ASaldare();
                Items.Add(new Pagamento() { Fornitore = gruppo.First().Fornitore, Importo = sospeso });
            }
            // The total includes both customer rows and supplier rows. The properties are plain,
            // so the change notifications are raised by hand.
            Totale = Items.Sum(o => o.Importo);
            OnPropertyChanged("Items");
            OnPropertyChanged("Totale");
            // Reapplies the current search text to the new rows.
            SearchBar_TextChanged(null, null);
            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.searchbar1.Text))
                this.NoteListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }
        private void Filter()
        {
            // Both sides are lowercased, so matching ignores case. A missing name or code counts
            // as empty.
            var filt = searchbar1.Text.ToLower();
            var filteredItems =
                Items.Where(o => (o.Fornitore?.Nome ?? "").ToLower().Contains(filt) || (o.Fornitore?.Codice ?? "").ToLower().Contains(filt));
            // The query is lazy, so the ListView evaluates it against Items when it enumerates it.
            this.NoteListView.ItemsSource = filteredItems;
        }

        private async void NoteListView_ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Pagamento item)
            {
                // The row is looked up among customers by its party Id. If no customer is found,
                // nothing happens and the row stays selected.
                var cliente = AppManager.Clienti.GetItem(item.Fornitore.Id);
                if (cliente != null)
                {
                    await Navigation.PushAsync(new SituazioneContabilePage(cliente));
                    ((ListView)sender).SelectedItem = null;
                }
            }

        }
    }
}
