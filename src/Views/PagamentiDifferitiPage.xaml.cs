/*
 * Shows deferred payments or collections in a date range, chosen by the constructor flag, for
 * review and action. Each reload fetches the records from the shared payments view model and sorts
 * them newest first. It also totals their amounts and reapplies the supplier search filter. Date
 * pickers and quick-range buttons trigger reloads, and a version counter discards results from
 * superseded reloads. Row buttons either settle an item and save it, or send it for deletion;
 * selecting a row opens an editor on a duplicate.
 */
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagamentiDifferitiPage : ContentPage
    {
        private Conto _conto;
        /// <summary>
        /// Passed to GetContoEconomicoDifferito on every reload and also picks the page title.
        /// </summary>
        private bool _isincasso;
        private CausaleDocumenti _causale;
        private PagamentiViewModel viewModel { get; set; }
        public ObservableCollection<Pagamento> Items { get; set; }
        public PagamentiDifferitiPage(bool isincasso)
        {
            InitializeComponent();
            _isincasso = isincasso;
            // Both dates start at today, so the first reload from OnAppearing covers today only.
            DataIni = DateTime.Today;
            DataFin = DateTime.Today;
            viewModel = AppManager.Pagamenti;
            Items = new ObservableCollection<Pagamento>();
            // Bindings target this page's own properties, which raise no change notifications
            // themselves, so the code calls OnPropertyChanged by hand after changing them.
            BindingContext = this;
            if (isincasso)
                Title = "Incassi differiti";
            else
                Title = "Pagamenti differiti";
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            this.AddCommonToolbar();
        }
        public List<string> MetodoNomi
        {
            get
            {
                // Enum names come in the order Enum.GetNames returns, each split at its camel-case
                // boundaries for display.
                return Enum.GetNames(typeof(MetodiPagamento)).Select(b=>b.SplitCamelCase()).ToList();
            }
        }
        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            if(e.NewDate!=e.OldDate)
                ReloadItems();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on every appearance refreshes the list after returning from
            // NewPagamentoPage.
            ReloadItems();
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var pag = args.SelectedItem as Pagamento;
            // Clearing SelectedItem below fires this handler again with a null item, which returns
            // here.
            if (pag == null)
                return;
            // The editor works on a duplicate, and the source's InSospeso flag is copied onto it
            // explicitly.
            var npag = viewModel.Duplica(pag);
            npag.InSospeso = pag.InSospeso;
            await Navigation.PushAsync(new NewPagamentoPage(npag));
            // Manually deselect item.
            NoteListView.SelectedItem = null;

        }

        public DateTime DataIni { get; set; }
        public DateTime DataFin { get; set; }
        public decimal Totale { get; set; }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == print)
            {
                var sed = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                // Prints every loaded item, not only those passing the search filter, with the
                // company's main contact as sender.
                await DependencyService.Get<IStampa>().Stampa(Items.ToList<Item>(),
                    $"{this.Title}",
                    $"Periodo dal {DataIni:d} al {DataFin:d}",
                    sed,
                    this.Parent as Page);
                sed = null;
            }
            else
                if (sender == aggiorna)
            {
                ReloadItems();
            }

        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Prevent the updating of selected dates for a while
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected; ;

            // An unrecognised sender leaves the dates unchanged but still reloads.
            if (sender == oggi)
            {
                DataFin = DateTime.Today;
                DataIni = DateTime.Today;
            }
            else
            if (sender == ieri)
            {
                DataFin = DateTime.Today.Date.AddDays(-1);
                DataIni = DateTime.Today.AddDays(-1);
            }
            else
            if (sender == mese)
            {
                // Month end is the first of next month minus one day. For mid-February in a leap
                // year: 1 February, plus one month gives 1 March, minus one day gives 29 February.
                DataFin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
                DataIni = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else
            if (sender == anno)
            {
                DataFin = new DateTime(DateTime.Today.Year, 12, 31);
                DataIni = new DateTime(DateTime.Today.Year, 1, 1);
            }
            // Raised while the picker handlers are detached, so pushing the new dates into the
            // pickers triggers no extra reloads; the single ReloadItems call follows.
            OnPropertyChanged("DataFin");
            OnPropertyChanged("DataIni");
            // Let's update dates again
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            ReloadItems();
        }

        async void Button_Clicked(object sender, TextChangedEventArgs e)
        {
            var btn = sender as Button;
            var obj = btn.BindingContext as PrimaNotaItem;
            if (obj != null)
            {
                var deleteresponse = await this.DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (deleteresponse)
                {
                    // After sending the item for deletion, the list is re-bound and the search
                    // filter reapplied.
                    MessagingCenter.Send(obj, "DeletePrimaNota");
                    OnPropertyChanged("Items");
                    SearchBar_TextChanged(null, null);
                }
            }


        }
        /// <summary>
        /// Incremented by each reload so an older, slower fetch can tell it has been superseded.
        /// </summary>
        private int _reloadVersion;

        async public void ReloadItems()
        {
            // If reload 1 is still awaiting when reload 2 starts, the counter becomes 2; reload 1
            // then finds 1 != 2 and returns without adding items.
            var versione = ++_reloadVersion;
            Items.Clear();
            var list = await viewModel.GetContoEconomicoDifferito(DataIni, DataFin, _isincasso);
            if (versione != _reloadVersion) return;
            list = list.OrderByDescending(o => o.Data).ToList();
            foreach (var pag in list)
            {
                Items.Add(pag);
            }
            // The total covers all loaded items, regardless of the search text.
            Totale = list.Sum(o => o.Importo);
            OnPropertyChanged("Items");
            OnPropertyChanged("Totale");
            SearchBar_TextChanged(null, null);
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With no search text the observable collection itself is bound; otherwise a filtered
            // sequence is.
            if (string.IsNullOrEmpty(searchbar1.Text))
                NoteListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }

        private void Filter()
        {
            var lower = searchbar1.Text.ToLower();
            // Case-insensitive substring match on supplier name or code; a missing supplier or
            // field counts as empty.
            var filter = Items.Where(o => (o.Fornitore?.Nome ?? "").ToLower().Contains(lower) ||
            (o.Fornitore?.Codice ?? "").ToLower().Contains(lower));
            NoteListView.ItemsSource = filter;
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var obj = btn.BindingContext as Pagamento;
            if (obj == null)
                return;
            // Clears the suspended flag and saves the payment; the list is not reloaded here.
            obj.InSospeso = false;
            AppManager.Pagamenti.SalvaPagamento(obj, true);
        }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var obj = btn.BindingContext as Pagamento;
            if (obj == null)
                return;
            // The payment is marked suspended before being sent for deletion, and the list is
            // reloaded only when it has more than one document.
            obj.InSospeso = true;
            MessagingCenter.Send(obj, "DeletePagamento");
            if ( obj.Documenti.Count > 1 )
            {
                ReloadItems();
            }
        }
    }
}
