/*
 * Shows the ledger entries that fall between two date pickers, optionally restricted to one
 * account, with totals and a running balance. Date picks, the quick-range buttons, the two
 * switches, the refresh toolbar button and OnAppearing all go through ReloadItems. ReloadItems
 * fetches entries from the shared view model, drops the excluded kinds, sorts them by date,
 * computes the balances and then reapplies the search text to the list source. A version counter
 * throws away results from loads that a newer load has superseded. Tapping a row opens a different
 * editor depending on the entry's kind.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Util;
using MelleZo.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrimaNotaPage : ContentPage
    {
        PrimaNotaViewModel viewModel { get; set; }
        public ObservableCollection<PrimaNotaItem> Items { get; set; }
        /// <summary>
        /// Stays null when the parameterless constructor is used; it is passed unchanged to
        /// GetContoEconomico on every reload.
        /// </summary>
        private Conto _conto;

        public PrimaNotaPage()
        {
            InitializeComponent();
            datadal.Date = DateTime.Today;
            datala.Date = DateTime.Today;
            viewModel = AppManager.PrimaNota;
            Items = new ObservableCollection<PrimaNotaItem>();
            // The page is its own binding context, so the XAML binds to Items, Dare, Avere and
            // Saldo here. These are plain properties and only refresh because ReloadItems raises
            // OnPropertyChanged for them.
            BindingContext = this;

            Title = "Completa";

            // Handlers are attached after the initial dates are set, so setting Today does not
            // start a load; OnAppearing does the first load.
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;

            this.AddCommonToolbar();
        }
        public PrimaNotaPage(Conto conto)
        {
            InitializeComponent();
            _conto = conto;
            datadal.Date = DateTime.Today;
            datala.Date = DateTime.Today;
            viewModel = AppManager.PrimaNota;
            Items = new ObservableCollection<PrimaNotaItem>();
            BindingContext = this;

            // Requires a non-null conto, since its Codice becomes the page title.
            Title = conto.Codice.ToUpper();

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;

            this.AddCommonToolbar();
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

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            PrimaNotaItem item = args.SelectedItem as PrimaNotaItem;
            if (item == null)
                return;

            // Clearing the selection lets the same row be tapped again. It raises this handler
            // once more with a null item, which the check above ignores.
            NoteListView.SelectedItem = null;

            // Payment-installment entries are rebuilt as a PagamentoItem from the outgoing
            // document they reference; the method returns silently if either the document or the
            // installment is missing.
            if(item.Tipo == "AtomPagamento")
            {
                var documento = AppManager.DDTUscita.GetItem(item.Riferimento.IdDocumento);
                if (documento == null)
                    return;
                // The installment is matched by Day, and the first match wins.
                var pagamento = documento.Pagamenti.AtomPagamenti.FirstOrDefault(o => o.Day == item.Day);
                if (pagamento == null)
                    return;

                // Rata is the one-based position over the count: the second of three installments
                // gives "2/3".
                PagamentoItem pagamentoItem = new PagamentoItem()
                {
                    Data = pagamento.DataPagamento,
                    Fornitore = documento.Fornitore,
                    Metodo = documento.Pagamenti.Codice,
                    IdConto = pagamento.IdConto,
                    Riferimento = new RiferimentoDocumento()
                    {
                        Data = documento.Data,
                        IdDocumento = documento.Id,
                        NumeroDocumento = documento.NumeroDocumento,
                        Tipo = (TipoDocumento)documento.Causale,
                    },
                    Id = pagamento.Id,
                    Day = pagamento.Day,
                    IsCliente = true,
                    Scadenza = pagamento.Scadenza,
                    Causale = Enum.GetName(typeof(CausaleDocumentoIngresso), documento.Causale).SplitCamelCase(),
                    ImportoPagato = pagamento.Importo,
                    ImportoDovuto = pagamento.ImportoDovuto,
                    Rata = $"{documento.Pagamenti.AtomPagamenti.IndexOf(pagamento) + 1}/{documento.Pagamenti.AtomPagamenti.Count}"
                };
                await Navigation.PushAsync(new EditPagamentoPage(pagamentoItem));
            }
            else if (item.IsEditable)
            {
                // Editable entries open the note editor with the value returned by
                // viewModel.Duplica rather than the list item itself.
                await Navigation.PushAsync(new NewNotaPage(viewModel.Duplica(item)));
            }
            else
            {
                // Any other entry is looked up as a payment by its Id; nothing opens if none is
                // found.
                var pagamento = AppManager.Pagamenti.GetItem(item.Id);
                if (pagamento != null)
                    await Navigation.PushAsync(new NewPagamentoPage(pagamento));
            }

            NoteListView.SelectedItem = null;
        }
        public decimal Dare { get; set; }
        public decimal Avere { get; set; }
        public decimal Saldo { get; set; }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == nuovo)
                await Navigation.PushAsync(new NewNotaPage());
            else if (sender == print)
            {
                // Prints the whole of Items under the title and period, ignoring any search filter
                // currently applied to the list, with the contact of the "AZIENDA" setting as
                // header.
                var azienda = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                await DependencyService.Get<IStampa>().Stampa(Items.ToList<Item>(), $"Prima Nota ({Title})", $"Periodo dal {datadal.Date:d} al {datala.Date:d}", azienda, Parent as Page);
            }
            else if (sender == aggiorna)
                ReloadItems();
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            // Detaching first stops each of the two date assignments from triggering its own
            // reload; a single reload runs below, and then the handlers are reattached.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;

            if (sender == oggi)
            {
                datala.Date = DateTime.Today;
                datadal.Date = DateTime.Today;
            }
            else if (sender == ieri)
            {
                datala.Date = DateTime.Today.Date.AddDays(-1);
                datadal.Date = DateTime.Today.AddDays(-1);
            }
            else if (sender == mese)
            {
                // Month end is the first day of the next month minus one day: in February 2024
                // this gives 29 February. December is handled separately because Month + 1 would
                // be 13.
                if (DateTime.Today.Month < 12)
                    datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
                else
                    datala.Date = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);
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

        /// <summary>
        /// After confirmation, sends the row's item with the "DeletePrimaNota" message. Items is
        /// not reloaded here; only a change notification for it is raised.
        /// </summary>
        async void Button_Clicked(object sender, TextChangedEventArgs e)
        {
            if (sender is Button button && button.BindingContext is PrimaNotaItem objectv)
            {
                bool result = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (result)
                {
                    MessagingCenter.Send(objectv, "DeletePrimaNota");
                    OnPropertyChanged(nameof(Items));
                }
            }
        }
        private int _reloadVersion;

        public async void ReloadItems()
        {
            // Each call takes a new version number. After the await, a call whose number is no
            // longer current drops its result, so only the latest date and switch state fills the
            // list.
            var versione = ++_reloadVersion;
            var daldate = this.datadal.Date;
            var aldate = this.datala.Date;
            if (Items != null)
            {
                indicatore.IsRunning = true;
                indicatore.IsVisible = indicatore.IsRunning;

                // Cleared before the await, so the list is empty while loading.
                Items.Clear();

                var items = await viewModel.GetContoEconomico(daldate, aldate, _conto);
                if (versione != _reloadVersion) return;
                // With the outflows switch off, entries with any Dare are removed; with the
                // inflows switch off, entries with any Avere are removed. Both mutate the returned
                // list.
                if (!uscite_switch.IsToggled)
                    items.RemoveAll(o => o.Dare > 0); 
                if (!entrate_switch.IsToggled)
                    items.RemoveAll(o => o.Avere > 0);
                items = items.OrderBy(o => o.Data).ToList();

                Dare = items.Sum(o => o.Dare);
                Avere = items.Sum(o => o.Avere);
                Saldo = Avere - Dare;

                // Running balance in date order: Avere 100, then Dare 30, then Dare 50 gives 100,
                // 70 and 20, and Saldo is 20.
                decimal saldo = 0;
                foreach (var item in items)
                {
                    saldo += (item.Avere - item.Dare);
                    item.Saldo = saldo;
                    Items.Add(item);
                }

                OnPropertyChanged(nameof(Items));

                OnPropertyChanged(nameof(Dare));
                OnPropertyChanged(nameof(Avere));
                OnPropertyChanged(nameof(Saldo));

                indicatore.IsRunning = false;
                indicatore.IsVisible = indicatore.IsRunning;

                // Reapplies the current search text to the freshly loaded items.
                searchbar1_TextChanged(null, null);
            }
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text binds the live Items collection; otherwise the list shows a filtered
            // snapshot.
            if (string.IsNullOrEmpty(searchbar1.Text))
                NoteListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            ReloadItems();
        }
        private void Filter()
        {
            // Case-insensitive substring match on text fields, the supplier name, and the default
            // string form of Dare and Avere. That string form depends on the current culture.
            var filter = searchbar1.Text.ToLower();
            var riordino = Items.Where(o =>
            {
                return ((o.Causale ?? "").ToLower().Contains(filter) || (o.Metodo ?? "").ToLower().Contains(filter) || (o.Documento ?? "").ToLower().Contains(filter) ||
                    (o.Fornitore?.Nome ?? "").ToLower().Contains(filter) || o.Dare.ToString().ToLower().Contains(filter) || o.Avere.ToString().ToLower().Contains(filter));
            });
            // The snapshot does not follow later changes to Items; ReloadItems refreshes it
            // through the search handler.
            NoteListView.ItemsSource = riordino.ToList();
        }
    }
}
