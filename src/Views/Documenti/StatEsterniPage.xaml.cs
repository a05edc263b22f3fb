/*
 * Lists the outgoing documents of one sezionale over a date range, with totals, printing and a
 * per-row button that records a cash collection. Every change to the filters funnels into
 * ReloadItems: the date pickers, the preset buttons, the toggles, the search text, the page
 * appearing and the refresh item. ReloadItems maps the sezionale to a fixed client code and
 * queries AppManager.DDTUscita for the range. It then filters and sorts the results in memory and
 * refills Items and the totals. The page is its own binding context, so the totals reach the view
 * only through the explicit notifications at the end of a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Services;


namespace MelleZo.Views.Documenti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatEsterniPage : ContentPage
    {
        public ObservableCollection<DocumentoUscita> Items { get; set; }
        /// <summary>
        /// Replaced by the constructor argument; it drives both the client lookup and the
        /// document-number filter in ReloadItems.
        /// </summary>
        private string SEZIONALE = "EST";
        /// <summary>
        /// Each reload takes the next value before awaiting the query, so a reload that finishes
        /// after a newer one has started discards its results.
        /// </summary>
        private int _reloadVersion = 0;
        public StatEsterniPage(string sezionale)
        {
            InitializeComponent();
            SEZIONALE = sezionale;
            datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The range starts as the current month: adding one month to the 1st and subtracting a
            // day gives the last day, e.g. February 1 becomes March 1, then the last day of
            // February.
            datala.Date = datadal.Date.AddMonths(1).AddDays(-1);
            Items = new ObservableCollection<DocumentoUscita>();
            Title = sezionale;
            BindingContext = this;

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            this.AddCommonToolbar();
        }
        /// <summary>
        /// Exposes AppManager.InCLoud to the XAML bindings.
        /// </summary>
        public bool ISCLD => AppManager.InCLoud;
        
        async private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == print)
            {
                // The printout header uses the main contact of the company stored under the
                // "AZIENDA" setting.
                Contatto c = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                await DependencyService.Get<IStampa>().Stampa(Items.ToList<Item>(),
                $"Elenco documenti di vendita ({Title})", $"Periodo dal {datadal.Date:d} al {datala.Date:d}", c, Parent as Page);
            }
            else if (sender == aggiorna)
            {
                ReloadItems();
            }
        }
        async private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as DocumentoUscita;
            if (item != null)
            {
                // The full document is reloaded by Id, and a duplicate of it is opened in the
                // editor that matches its service or goods type.
                var doc = AppManager.DDTUscita.GetItem(item.Id);
                if (doc != null)
                {
                    if (doc.IsServizio)
                        await Navigation.PushAsync(new NewDocServiziUscitaPage(AppManager.DDTUscita.Duplica(doc)));
                    else
                        await Navigation.PushAsync(new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(doc)));
                }
                // Clearing the selection lets the same row be tapped again, since ListView raises
                // ItemSelected only when the selection changes.
                ItemListView.SelectedItem = null;
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The handlers are detached so that setting two dates does not start two reloads; a
            // single reload runs at the end instead.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;
            if (sender == oggi)
            {
                datala.Date = DateTime.Today;
                datadal.Date = DateTime.Today;
            }
            else if (sender == ieri)
            {
                datala.Date = DateTime.Today;
                // Moves back to the Monday of the current week: (DayOfWeek + 6) % 7 is 0 on
                // Monday, 2 on Wednesday and 6 on Sunday.
                datadal.Date = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            }
            else if (sender == mese)
            {
                // December is handled apart because Month + 1 would be 13, which the DateTime
                // constructor rejects.
                if (DateTime.Today.Month == 12)
                    datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
                else
                    datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);

                datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == mesepre)
            {
                // The day before the 1st of this month is the last day of the previous month, and
                // the 1st minus one month is its first day.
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

        public decimal Costo { get; set; }

        public decimal UtileLordo { get; set; }

        public decimal Imponibile { get; set; }

        public decimal Cauzione { get; set; }

        public decimal IVA { get; set; }

        public decimal Totale { get; set; }
        public decimal Incassato { get; set; }
        /// <summary>
        /// Does nothing to the list when the sezionale has no mapped code or no client with that
        /// code exists, so Items keeps its previous contents.
        /// </summary>
        async public void ReloadItems()
        {
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;

            var filtri = new List<string>();

            Costo = 0;
            var _codecli = "";
            if (SEZIONALE == "EST-B")
                _codecli = "0002127";
            else if (SEZIONALE == "EST-A")
                _codecli = "0002128";
            else if (SEZIONALE == "EST-C")
                _codecli = "0002351";
            else if (SEZIONALE == "EST-D")
                _codecli = "0002352";

            var cli = AppManager.Clienti.Items.FirstOrDefault(o=>o.CodiceCliente == _codecli);
            if (cli != null)
            {
                var _peai = AppManager.Esterni.Items.Where(o => o.IdCliente == cli.Id);
                _peai = _peai.Where(o => o.Data <= datala.Date && o.Data >= datadal.Date);

                // Items is cleared before the await, so the list appears empty while the query
                // runs.
                var _ver = ++_reloadVersion;
                Items.Clear();
                if (cld_solo.IsToggled)
                {
                    // The toggle chooses between CLD and DDT documents; the query never mixes the
                    // two causali.
                    filtri.Add($"Causale = '{CausaleDocumentoUscita.CLD.ToString()}'");
                }
                else
                {
                    filtri.Add($"Causale = '{CausaleDocumentoUscita.DDT.ToString()}'");
                }
                // Keeps only document numbers that end in the sezionale, a slash and the year of
                // the end date, e.g. '%EST-A/' followed by that year.
                filtri.Add($"NumeroDoc LIKE '%{SEZIONALE}/{datala.Date.Year}'");
                List<DocumentoUscita> list = await AppManager.DDTUscita.GetDirectList(datadal.Date, datala.Date, filtri.ToArray());
                if (_ver != _reloadVersion) return;

                // When the toggle is on, only documents not yet settled remain.
                if (sospesi.IsToggled) list.RemoveAll(o => o.IsSaldato);

                list = list.OrderByDescending(o => o.Numero).ToList();

                if (!string.IsNullOrEmpty(searchbar1.Text))
                {
                    var fi = searchbar1.Text.ToLower();
                    // The match is case-insensitive on the client's name or code, and a missing
                    // value counts as an empty string.
                    var nlist = list.Where(o => (o.Cliente.Nome ?? "").ToLower().Contains(fi) || (o.Cliente.CodiceCliente ?? "").ToLower().Contains(fi));
                    list = nlist.ToList();
                }
                Imponibile = 0;
                Cauzione = 0;
                IVA = 0;
                Totale = 0;
                UtileLordo = 0;
                Incassato = 0;
                Costo = 0;

                foreach (var item in list)
                {
                    Imponibile += item.Imponibile;
                    Cauzione += item.Cauzione;
                    IVA += item.IVA;
                    Totale += item.Totale;
                    UtileLordo += item.UtileLordo;
                    // Only documents marked as paid add their full total to the collected amount.
                    Incassato += item.Pagato ? item.Totale : 0;
                    Costo += item.Costo;
                    Items.Add(item);
                }

                // The totals are plain auto-properties that raise no notifications, so the
                // bindings refresh only after these calls.
                OnPropertyChanged("Items");
                OnPropertyChanged("UtileLordo");
                OnPropertyChanged("Costo");
                OnPropertyChanged("Imponibile");
                OnPropertyChanged("Cauzione");
                OnPropertyChanged("IVA");
                OnPropertyChanged("Totale");
                OnPropertyChanged("Incassato");
            }
            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        private void fatture_Toggled(object sender, ToggledEventArgs e)
        {
            ReloadItems();
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReloadItems();
        }

        /// <summary>
        /// Records an immediate cash collection for the document bound to the tapped row, for the
        /// amount still due from doc.ASaldare().
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            Button b = sender as Button;
            DocumentoUscita doc = b.BindingContext as DocumentoUscita;
            if (doc == null) return;

            // The payment goes to the first account in the list, or has no account when the list
            // is empty.
            string _idconto = AppManager.Conti.Items.Count > 0 ? AppManager.Conti.Items[0].Id : null;

            Pagamento p = new Pagamento
            {
                Id = Guid.NewGuid().ToString(),
                InSospeso = true,
                Fornitore = doc.Cliente,
                Causale = "Incasso " + doc.Causale.ToString().SplitCamelCase(),
                CausaleDocumenti = doc.Causale == CausaleDocumentoUscita.CLD ? CausaleDocumenti.CLD : CausaleDocumenti.VenditaBancale,
                IdConto = _idconto,
                IsIncasso = true,
                Metodo = MetodiPagamento.Contanti,

            };
            p.Documenti.Add(new PagamentoDocumento()
            {
                IdDocumento = doc.Id,
                IdFornitore = p.Fornitore.Id,
                StringDocumento = doc.RiferimentoString,
                ImportoDovuto = doc.ASaldare(),

            });
            // The payment amount equals the amount due on its single linked document.
            p.Importo = p.Documenti[0].ImportoDovuto;
            p.InSospeso = false;
            p.Data = DateTime.Today;
            AppManager.Pagamenti.SalvaPagamento(p, true);
            // Only the in-memory document is flagged as settled here; the list is not reloaded.
            doc.IsSaldato = true;
        }
    }
}
