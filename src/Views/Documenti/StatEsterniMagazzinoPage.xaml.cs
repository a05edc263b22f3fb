/*
 * Shows, for one external warehouse code, the stock still held per product by merging outgoing
 * delivery documents whose number contains that code with the weighings recorded for the matching
 * customer. The constructor resolves the customer from the code. Every appearance, refresh tap or
 * search change rebuilds the list through ReloadItems, which also stores the loaded documents and
 * merged lots in fields. GetStocks reads those fields when a row is tapped. The print action turns
 * the visible rows with positive stock into a delivery document and hands it to the platform
 * printing service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;

namespace MelleZo.Views.Documenti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatEsterniMagazzinoPage : ContentPage
    {
        /// <summary>
        /// Documents from the last ReloadItems; GetStocks walks their weighings to attach unloads.
        /// </summary>
        private List<DocumentoUscita> _doc;
        /// <summary>
        /// Merged lots from the last ReloadItems; GetStocks filters them by article description.
        /// </summary>
        private List<LottoOrdinato> _lotti;
        /// <summary>
        /// Used in the document-number filter and the page title; replaced by the constructor
        /// argument.
        /// </summary>
        private string _codeest = "EST";
        private string _codecli = "";
        /// <summary>
        /// Selects this customer's weighings in AppManager.Esterni; null when no customer matched,
        /// because cli?.Id yields null.
        /// </summary>
        private string _idcliente = "";
        private Cliente _cliente;

        public StatEsterniMagazzinoPage(string code)
        {
            InitializeComponent();
            _codeest = code;
            // Only four codes map to a customer code; any other code leaves _codecli at its
            // initial value.
            if (_codeest == "EST-B")
                _codecli = "0002127";
            else if (_codeest == "EST-A")
                _codecli = "0002128";
            else if (_codeest == "EST-C")
                _codecli = "0002351";
            else if (_codeest == "EST-D")
                _codecli = "0002352";
            var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.CodiceCliente == _codecli);
            _idcliente = cli?.Id; _cliente = cli;
            Title = $"Magazzino {_codeest}";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on each appearance also refreshes the list on return from StockListPage.
            ReloadItems();
        }

        private async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            // One handler serves three toolbar items, told apart by comparing sender with the
            // named items.
            if (sender == print)
            {
                var ddt = new DocumentoUscita()
                {
                    Cliente = _cliente,
                    Causale = CausaleDocumentoUscita.DDT,
                    Data = DateTime.Today,
                    Numero = _cliente.NumCode
                };
                // Rows come from the list's current source, so printing reflects the last reload
                // and the active search filter.
                var ee = ItemListView.ItemsSource as List<AuxClass>;
                foreach (var x in ee.Where(o => o.Giacenza > 0))
                {
                    ddt.LottiOrdinati.Add(new LottoOrdinato() { Lotto = x.Lotto, Netto = x.Giacenza });
                }
                var v = new Vettore()
                {
                    Nome = _cliente.Nome,
                    Indirizzo = _cliente.Indirizzo,
                    CAP = _cliente.CAP,
                    Citta = _cliente.Citta,
                    CodiceFiscale = _cliente.CodiceFiscale,
                    Provincia = _cliente.Provincia,
                    Paese = _cliente.Paese,
                    Nota = _cliente.Nota
                };
                // NumeroColli counts every row and PesoNetto sums every row's stock, including
                // rows with non-positive stock that were not added as lines.
                ddt.DatiSpedizione = new DatiSpedizione()
                {
                    AspettoEsteriore = "Beni a vista",
                    NumeroColli = ee.Count,
                    PesoNetto = ee.Sum(o => o.Giacenza),
                    DataRitiro = DateTime.Today,
                    OraRitiro = DateTime.Now.TimeOfDay,
                    Vettore = v,
                    Porto = "Franco",
                    Trasporto = Trasporto.Vettore,
                    Annotazioni = "Tentata Vendita"
                };
                var dd = AppManager.Esterni.Items.Where(o => o.IdCliente == _idcliente && o.Data.Date == DateTime.Today);
                // Imponibile is the cost value of this customer's weighings dated today. IVA is
                // the remainder of the positive-stock cost value. Example: positive stock worth
                // 100 and today's weighings worth 30 give Imponibile 30, IVA 70, Totale 100, so
                // Totale equals the stock value.
                ddt.Sostituto = new DocSostituto { Imponibile = dd.Sum(o => o.Lotti.Sum(a => a.Netto * a.Lotto.Costo)) };
                var lotti = ee.Where(o => o.Giacenza > 0);
                ddt.Sostituto.IVA = lotti.Sum(o => o.Lotto.Costo * o.Giacenza) - ddt.Sostituto.Imponibile;
                ddt.Sostituto.Totale = ddt.Sostituto.Imponibile + ddt.Sostituto.IVA;
                // The note labels the two parts as daily and residual, formatted as currency in
                // the current culture.
                ddt.Note = string.Format("Giornaliero {0:c} + Residuo {1:c}", ddt.Sostituto.Imponibile, ddt.Sostituto.IVA);
                var contatto = _cliente.ContattoPrincipale;


                // The printing implementation is resolved through DependencyService; its task is
                // awaited below.
                var doc = DependencyService.Get<IStampa>().Stampa(ddt, contatto, Parent as Page);



                await doc;
            }
            else if (sender == aggiorna)
                ReloadItems();
            else if (sender == azzera)
            {
                await DisplayAlert("Scarico Magazzino Esterno", "Scaricare il magazzino esterno?", "Scarica", "Annulla");
            }
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // After navigating, SelectedItem is cleared so the same row can be tapped again.
            if (ItemListView.SelectedItem is AuxClass o)
            {
                var scarichi = GetStocks(o);
                await Navigation.PushAsync(new StockListPage(scarichi, false));
                ItemListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Builds one Stock per barcode among the merged lots sharing the tapped row's article
        /// description, then attaches each matching weighing line of the loaded documents as an
        /// unload.
        /// </summary>
        private List<Stock> GetStocks(AuxClass riga)
        {
            var scarichi = _lotti.Where(o => o.Lotto.DescArticolo == riga.Lotto.DescArticolo);
            var stockList = new List<Stock>();
            foreach (var lotto in scarichi)
            {
                var stock = stockList.FirstOrDefault(o => o.Lotto.BarCode == lotto.Lotto.BarCode);
                if (stock == null)
                {
                    stock = new Stock(Serializzatore<Lotto>.BinaryClone(lotto.Lotto));
                    // For the first lot of a barcode, quantity and packages start at zero, and
                    // every lot with that barcode adds to them. For example, lots of 3 and 4 give
                    // 7.
                    stock.Lotto.QuantoDisponibile = 0; stock.Lotto.Colli = 0;
                    stockList.Add(stock);
                }
                stock.Lotto.QuantoDisponibile += lotto.Netto;
                stock.Lotto.Colli += (int)lotto.NumeroColli;
            }
            foreach (var ddt in _doc)
            {
                foreach (var pesata in ddt.Pesate)
                {
                    foreach (var lotto in pesata.Lotti)
                    {
                        // Weighing lines whose barcode matches no Stock are ignored.
                        var scarico = stockList.FirstOrDefault(o => o.Lotto.BarCode == lotto.Lotto.BarCode);
                        if (scarico != null)
                        {
                            scarico.Scarichi.Add(new Scarico
                            {
                                PesoNetto = lotto.Netto,
                                Pezzi = lotto.NumeroColli,
                                IdDocumento = ddt.Id,
                                IdCliente = ddt.Cliente.Id,
                                IdLottoOrdinato = lotto.Id,
                                IdPesata = pesata.Id,
                                Prezzo = lotto.Prezzo,
                                Data = ddt.Data,
                                Causale = pesata.Causale
                            });
                        }
                    }
                }
            }
            return stockList;
        }

        /// <summary>
        /// Loads, filters and merges the data into one row per product title, then keeps the inputs
        /// GetStocks needs.
        /// </summary>
        private async void ReloadItems()
        {
            IsBusy = true;
            indicatore.IsRunning = true; indicatore.IsVisible = true;

            var lotti = new List<LottoOrdinato>();
            var temp = new List<LottoOrdinato>();

            var query = new List<string>();
            // The LIKE pattern matches the code followed by a slash anywhere in the document
            // number. Documents are taken from AppManager.DataIniEsterni to today.
            query.Add($"NumeroDoc LIKE '%{_codeest}/%'");
            var datastart = AppManager.DataIniEsterni;
            var ddt = await AppManager.DDTUscita.GetDirectList(datastart, DateTime.Today, query.ToArray());
            foreach (var f in ddt)
            {
                temp.AddRange(f.LottiOrdinati);
            }
            // The search matches title or barcode case-insensitively; a null title or barcode
            // matches nothing.
            if (!string.IsNullOrEmpty(searchbar1.Text))
                temp = temp.Where(o => (o.Titolo1 ?? "").ToLower().Contains(searchbar1.Text.ToLower()) || (o.Lotto?.BarCode ?? "").ToLower().Contains(searchbar1.Text.ToLower())).ToList();

            // Lines whose stock AppManager.Magazzino reports as exhausted are dropped before
            // grouping.
            temp.RemoveAll(o => AppManager.Magazzino.IsEsaurito(o.IdStock));

            // Per title, these document quantities later become Venduto.
            var groups = temp.GroupBy(o => o.Titolo1);

            // This customer's weighings since the start date form the base list.
            var pesate = AppManager.Esterni.Items
                .Where(o => o.IdCliente == _idcliente)
                .Where(o => o.Data >= datastart);
            foreach (var p in pesate)
            {
                lotti.AddRange(p.Lotti);
            }
            if (!string.IsNullOrEmpty(searchbar1.Text))
                lotti = lotti.Where(o => (o.Titolo1 ?? "").ToLower().Contains(searchbar1.Text.ToLower()) || (o.Lotto?.BarCode ?? "").ToLower().Contains(searchbar1.Text.ToLower())).ToList();

            // For each barcode found in documents but missing from the weighings, one merged lot
            // is added with summed net and packages. It takes lot, stock id and price from the
            // first line. Later lines with that barcode are skipped because Find then succeeds.
            foreach (var ve in temp)
            {
                if (lotti.Find(o => o.Lotto.BarCode == ve.Lotto.BarCode) == null)
                {
                    var lotto = temp.Where(o => o.Lotto.BarCode == ve.Lotto.BarCode).ToList();
                    lotti.Add(new LottoOrdinato { Lotto = lotto[0].Lotto, IdStock = lotto[0].IdStock, Netto = lotto.Sum(o => o.Netto), NumeroColli = lotto.Sum(o => o.NumeroColli), Prezzo = lotto[0].Prezzo });
                }
            }
            lotti.RemoveAll(o => AppManager.Magazzino.IsEsaurito(o.IdStock));
            // Groups by title after ordering by article description.
            var test1 = lotti.OrderBy(o => o.Lotto.DescArticolo).GroupBy(o => o.Titolo1);
            var auxClasses = new List<AuxClass>();
            foreach (var prod in test1)
            {
                var test2 = groups.FirstOrDefault(o => o.Key == prod.Key);
                // Caricato sums the net of the merged lots for the title, and Venduto sums the
                // documents' net for the same title, or 0 when there is none. Costo is net times
                // lot cost.
                var aux = new AuxClass { Titolo1 = prod.Key, Caricato = prod.Sum(o => o.Netto), Venduto = test2?.Sum(o => o.Netto) ?? 0, Costo = prod.Sum(o => o.Netto * o.Lotto.Costo) };
                if (prod.Count() > 0)
                    aux.Lotto = prod.ToArray()[0].Lotto;
                auxClasses.Add(aux);
            }
            // Only rows with exactly zero stock are hidden.
            auxClasses.RemoveAll(o => o.Giacenza == 0);


            // Fields are updated only after loading completes, together with the list source.
            _doc = ddt;
            _lotti = lotti;

            ItemListView.ItemsSource = auxClasses;

            IsBusy = false;

            indicatore.IsRunning = false; indicatore.IsVisible = false;
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change triggers a full reload, including the document query.
            ReloadItems();
        }

        private bool blocco(Pesata o)
        {
            // True for a weighing of this customer dated today.
            return o.IdCliente == _idcliente && o.Data.Date == DateTime.Today;
        }
    }
}
