/*
 * Drives the arrival, customer-return, weighing, stock-list and stock-detail pages like a user,
 * then checks what the server stores. Salva sends an add message and treats NumCode > 0 as proof
 * of the save. Anagrafica reuses a record already in a store's Items with the same code, or
 * creates it, so tests sharing the App collection server do not add duplicates. LottoInMagazzino
 * creates a lot in crate CASSA and waits until the warehouse shows its stock. SulServer reads a
 * store through its DataStore, and Storico reaches the exhausted-lots store through reflection on
 * a non-public property of the warehouse view model.
 */
using MelleZo.Models;
using MelleZo.Util;
using MelleZo.ViewModels;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    // Arrivi, resi, pesata con lo scanner, lista e dettaglio dei lotti in magazzino: le pagine guidate come un utente
    [Collection("App")]
    public class ArriviStockTests
    {
        static void Avvia()
        {
            // StoreTests.AvviaApp brings up the app before the archive store is waited on.
            StoreTests.AvviaApp();
            // the exhausted lots' store is not one of AppManager's
            Ui.Until(() => Storico.LoadComplete);
        }

        // l'archivio dei lotti esauriti del magazzino
        static StoricoModelView Storico => (StoricoModelView)typeof(MagazzinoViewModel)
            .GetProperty("Storico", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppManager.Magazzino);

        /// <summary>
        /// Message of the latest logged dialog; Last throws if none was logged.
        /// </summary>
        static string UltimoAvviso => Dialogs.Log.Last().Message;

        /// <summary>
        /// Blocks on the data store's list, so assertions see what the server returned.
        /// </summary>
        static List<T> SulServer<T>(ItemsViewModel<T> store) where T : Item => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null));

        /// <summary>
        /// Keeps an Id the caller already set and generates one only when it is null.
        /// </summary>
        static T Salva<T>(T item, string messaggio) where T : Item
        {
            item.Id = item.Id ?? Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        /// <summary>
        /// Falls back to Salva only when no loaded item matches, so a fixed code maps to one record
        /// across tests.
        /// </summary>
        static T Anagrafica<T>(ItemsViewModel<T> store, Func<T, bool> cerca, T nuovo, string messaggio) where T : Item
            => store.Items.FirstOrDefault(cerca) ?? Salva(nuovo, messaggio);

        // un lotto (con il suo stock) di un fornitore, nella cassa CASSA da 1 kg
        static Lotto LottoInMagazzino(string barcode, string idfornitore)
        {
            // A tare of 1 kg per crate drives the net-weight arithmetic in the weighing test.
            var cassa = Anagrafica(AppManager.Imballi, o => o.Codice == "CASSA", new Imballo { Codice = "CASSA", Descrizione = "Cassa", Tara = 1 }, "AddImballo");
            // The lot holds 10 crates and 100 kg at price 2; the return test checks these values
            // are left unchanged.
            var lotto = Salva(new Lotto
            {
                BarCode = barcode, IdFornitore = idfornitore, CodiceArticolo = "ARANCIA", DescArticolo = "Arancia", Costo = 1, Prezzo = 2, Colli = 10,
                QuantoDisponibile = 100, IdImballo = cassa.Id, CodiceImballo = "CASSA", Tara = 1, DataCreazione = DateTime.Today, Attivo = true
            }, "AddLotto");
            // Waits for the warehouse's stock entry for this lot to be saved.
            Ui.Until(() => AppManager.Magazzino.Items.Any(o => o.Lotto.Id == lotto.Id && o.NumCode > 0));
            return lotto;
        }

        static Cliente NuovoCliente(string codice, string nome)
            => Anagrafica(AppManager.Clienti, o => o.Codice == codice, new Cliente { Codice = codice, Nome = nome, Attivo = true }, "AddCliente");

        static Fornitore NuovoFornitore(string codice, string nome)
            => Anagrafica(AppManager.Fornitori, o => o.Codice == codice, new Fornitore { Codice = codice, Nome = nome, Attivo = true }, "AddFornitore");

        [Fact]
        public void L_arrivo_dal_fornitore_si_salva_con_i_suoi_lotti_che_vanno_in_magazzino()
        {
            Ui.Start();
            Avvia();
            var fornitore = NuovoFornitore("0000501", "Agricola Neri");
            // The ARANCIA product must exist for the lot editor's article field to resolve.
            Anagrafica(AppManager.Prodotti, o => o.Codice == "ARANCIA", new Prodotto { Codice = "ARANCIA", Descrizione = "Arancia", GiorniScadenza = 10 }, "AddProdotto");
            var page = new NewArrivoPage();
            var nav = Apri(page, true);

            // Saving with no supplier only warns, and the page stays open.
            Tocca(page, "Salva");
            Assert.Equal("Inserire il fornitore", UltimoAvviso);
            Bottone(page, "Fornitore/Cliente").SendClicked();
            var fornitori = Assert.IsType<FornitoriPage>(nav.CurrentPage);
            // Tapping the supplier returns to the arrival with IdFornitore and the name label set.
            fornitori.FindByName<ListView>("ItemsListView").TapItem(fornitore);
            Ui.Until(() => nav.CurrentPage == page);
            Assert.Equal(fornitore.Id, page.Item.IdFornitore);
            Assert.Equal("Agricola Neri", page.FindByName<Label>("forniname").Text);
            Tocca(page, "Salva");
            // With a supplier but no lots, saving gives the next warning.
            Assert.Equal("Inserire almeno un lotto", UltimoAvviso);

            Bottone(page, "Crea lotto").SendClicked();
            var lotto = Assert.IsType<NewLotto>(nav.CurrentPage);
            // Waits for the lot editor to assign its LottoCode before fields are filled.
            Ui.Until(() => lotto.Item.LottoCode > 0);
            // The article is typed in lower case; the server copy is checked as "ARANCIA".
            Campo(lotto, "entry_articolo").Text = "arancia";
            Campo(lotto, "Costo").Text = "1";
            Campo(lotto, "Colli").Text = "8";
            Campo(lotto, "Quantità").Text = "80";
            Tocca(lotto, "Assegna");
            // Assigning the lot saves both the lot and the arrival, so both NumCode values must
            // turn positive.
            Ui.Until(() => nav.CurrentPage == page && lotto.Item.NumCode > 0 && page.Item.NumCode > 0);
            Assert.Equal(new object[] { lotto.Item }, page.FindByName<ListView>("LottiListView").Items);

            Tocca(page, "Salva");
            Ui.Until(() => nav.CurrentPage != page);
            // The lot's stock reaches the server only after the arrival is saved.
            Ui.Until(() => SulServer(AppManager.Magazzino).Any(o => o.Lotto.Id == lotto.Item.Id));
            var arrivo = SulServer(AppManager.Arrivi).Single(o => o.Id == page.Item.Id);
            Assert.Equal((fornitore.Id, CausaleArrivo.Acquisto), (arrivo.IdFornitore, arrivo.Causale));
            Assert.Equal(new[] { lotto.Item.Id }, arrivo.IdLotti);
            var sul = SulServer(AppManager.Lotti).Single(o => o.Id == lotto.Item.Id);
            // The lot takes the arrival's supplier and is active, with the 8 crates and 80 kg
            // entered.
            Assert.Equal((fornitore.Id, true, "ARANCIA", 8, 80m), (sul.IdFornitore, sul.Attivo, sul.CodiceArticolo, sul.Colli, sul.QuantoDisponibile));
            var stock = AppManager.Magazzino.GetFirstBarcode(sul.BarCode);
            // The warehouse's residual pieces and weight start at the entered 8 crates and 80 kg.
            Assert.Equal((8m, 80m), (stock.PezziResidui, stock.PesoResiduo));
        }

        [Fact]
        public void Il_reso_del_cliente_carica_il_lotto_scelto_per_codice_a_barre()
        {
            Ui.Start();
            Avvia();
            var cliente = NuovoCliente("0000601", "Bar Centrale");
            var lotto = LottoInMagazzino("RESO-1", "forn-reso");
            var page = new NewArrivoPage();
            var nav = Apri(page, true);
            // The picker index is the enum value of CausaleArrivo.Reso.
            page.Descendants().OfType<Picker>().First().SendSelect((int)CausaleArrivo.Reso);
            Assert.Equal(CausaleArrivo.Reso, page.Item.Causale);

            Bottone(page, "Carica lotto").SendClicked();
            // For a return, Carica lotto first demands a client.
            Assert.Equal("E' necessario prima selezionare il cliente per il reso", UltimoAvviso);
            Bottone(page, "Fornitore/Cliente").SendClicked();
            var clienti = Assert.IsType<ClientiPage>(nav.CurrentPage);
            clienti.FindByName<ListView>("ItemsListView").TapItem(cliente);
            Ui.Until(() => nav.CurrentPage == page);
            Assert.Equal("Bar Centrale", page.FindByName<Label>("forniname").Text);

            Bottone(page, "Carica lotto").SendClicked();
            var reso = Assert.IsType<LottoResoPage>(nav.CurrentPage);
            // Typing "reso-1" finds the lot stored as "RESO-1", so the lookup ignores case.
            Campo(reso, "entry_barcode").Text = "reso-1";
            Assert.Equal(lotto.Id, reso.Item.Id);
            Campo(reso, "colli_entry").Text = "2";
            Campo(reso, "peso_entry").Text = "20";
            Campo(reso, "prezzo_entry").Text = "3";
            Bottone(reso, "Fatto").SendClicked();
            Ui.Until(() => nav.CurrentPage == page);
            var riga = Assert.IsType<Lotto>(Assert.Single(page.FindByName<ListView>("LottiListView").Items));
            // The returned row is a different object from the warehouse lot.
            Assert.NotSame(lotto, riga);

            Tocca(page, "Salva");
            Ui.Until(() => nav.CurrentPage != page);
            Ui.Until(() => SulServer(AppManager.Arrivi).Any(o => o.Id == page.Item.Id));
            var arrivo = SulServer(AppManager.Arrivi).Single(o => o.Id == page.Item.Id);
            Assert.Equal((cliente.Id, CausaleArrivo.Reso), (arrivo.IdFornitore, arrivo.Causale));
            var resi = Assert.Single(arrivo.LottiResi);
            // The return records the entered 2 crates, 20 kg and price 3 under the original lot's
            // Id.
            Assert.Equal((lotto.Id, 2, 20m, 3m), (resi.Id, resi.Colli, resi.QuantoDisponibile, resi.Prezzo));
            // The warehouse lot keeps its 10 crates and 100 kg.
            Assert.Equal((10, 100m), (lotto.Colli, lotto.QuantoDisponibile));
        }

        [Fact, Italiano]
        public void La_pesata_trova_il_lotto_scansionato_e_lo_scarica_dal_magazzino()
        {
            Ui.Start();
            Avvia();
            var cliente = NuovoCliente("0000602", "Trattoria Sole");
            var lotto = LottoInMagazzino("SCAN-1", "forn-scan");
            var page = new SelectStockPage();
            var nav = Apri(page, true);
            Tocca(page, "Salva");
            Assert.Equal("Inserire il cliente", UltimoAvviso);
            // Typing "602" selects the client with code 0000602.
            Campo(page, "entry_fornitore").Text = "602";
            Assert.Equal(cliente.Id, page.Pesata.IdCliente);

            // The platform is switched to Android so that the Magazzino button opens a
            // ZXingScannerPage; finally restores UWP even if an assertion fails.
            Device.RuntimePlatform = Device.Android;
            try
            {
                Bottone(page, "Magazzino").SendClicked();
                var scanner = Assert.IsType<ZXingScannerPage>(nav.CurrentPage);
                // The scan result goes straight to the scanner page, which pops back and loads the
                // SCAN-1 lot.
                scanner.RaiseScanResult(new ZXing.Result("SCAN-1", null, null, ZXing.BarcodeFormat.CODE_128));
                Ui.Until(() => nav.CurrentPage == page && page.Item != null);
                Assert.False(scanner.IsScanning);
            }
            finally
            {
                Device.RuntimePlatform = Device.UWP;
            }
            Assert.Equal("SCAN-1", Campo(page, "barcode_entry").Text);
            // The price comes from the lot's Prezzo of 2.
            Assert.Equal((lotto.Id, 2m), (page.Item.Lotto.Id, page.Prezzo));
            Assert.Equal("CASSA", Campo(page, "entry_imballo").Text);

            Campo(page, "pesata_entry").Text = "10.5";
            Campo(page, "colli_entry").Text = "1";
            Bottone(page, "Aggiungi").SendClicked();
            var riga = Assert.Single(page.Pesata.Lotti);
            // Net weight is the gross weight minus one crate's tare: 10.5 − 1 × 1 = 9.5.
            Assert.Equal((lotto.Id, 1m, 9.5m, 2m), (riga.IdLotto, riga.NumeroColli, riga.Netto, riga.Prezzo));
            Ui.Until(() => page.Pesata.NumCode > 0); // la pesata aggiunta è sul server prima che Salva la modifichi
            Tocca(page, "Salva");
            Ui.Until(() => nav.CurrentPage != page);

            Ui.Until(() => SulServer(AppManager.Pesate).Any(o => o.Id == page.Pesata.Id));
            Assert.Equal(cliente.Id, SulServer(AppManager.Pesate).Single(o => o.Id == page.Pesata.Id).IdCliente);
            // Saving the weighing records one unload on the lot's stock.
            Ui.Until(() => SulServer(AppManager.Magazzino).Single(o => o.Lotto.Id == lotto.Id).Scarichi.Count == 1);
            var scarico = SulServer(AppManager.Magazzino).Single(o => o.Lotto.Id == lotto.Id).Scarichi.Single();
            Assert.Equal((page.Pesata.Id, cliente.Id, 9.5m, 1m), (scarico.IdPesata, scarico.IdCliente, scarico.PesoNetto, scarico.Pezzi));

            // eliminata la pesata dalla sua lista, il lotto torna in magazzino
            var pesate = new PesatePage();
            Apri(pesate, true);
            var righe = pesate.FindByName<ListView>("ItemsListView");
            var i = righe.Items.Cast<Pesata>().ToList().FindIndex(o => o.Id == page.Pesata.Id);
            // Accetta answers yes to the delete confirmation.
            Accetta(() => Bottone(righe.Rows[i], "Elimina").SendClicked());
            // Deleting the weighing removes its unload from the lot's stock.
            Ui.Until(() => SulServer(AppManager.Magazzino).Single(o => o.Lotto.Id == lotto.Id).Scarichi.Count == 0);
        }

        [Fact]
        public void Il_dettaglio_del_lotto_mostra_carico_e_vendite_e_il_lotto_esaurito_si_archivia_e_ripristina()
        {
            Ui.Start();
            Avvia();
            var fornitore = NuovoFornitore("0000502", "Agricola Blu");
            var cliente = NuovoCliente("0000603", "Mensa Nord");
            var lotto = LottoInMagazzino("DETT-1", fornitore.Id);
            // The arrival lists the lot, so the detail page can show the load.
            var arrivo = Salva(new Arrivo { IdFornitore = fornitore.Id, Causale = CausaleArrivo.Acquisto, DataArrivo = DateTime.Today, IdLotti = { lotto.Id } }, "AddArrivo");
            var pesata = new Pesata { Causale = CausalePesata.Vendita, IdCliente = cliente.Id, Data = DateTime.Today, Attivo = true };
            // A sale of 4 crates and 40 kg provides the unload movement.
            pesata.Lotti.Add(new LottoOrdinato { Id = Guid.NewGuid().ToString(), Lotto = lotto, NumeroColli = 4, Netto = 40, Prezzo = 2.5m });
            Salva(pesata, "AddPesata");
            Ui.Until(() => AppManager.Magazzino.Items.Any(o => o.Lotto.Id == lotto.Id && o.Scarichi.Count == 1));

            var lista = new StockListPage(false);
            var nav = Apri(lista, true);
            var righe = lista.FindByName<ListView>("ItemsListView");
            // A lower-case search narrows the list to the DETT-1 lot.
            lista.FindByName<SearchBar>("searchbar1").Text = "dett-1";
            var stock = Assert.IsType<Stock>(Assert.Single(righe.Items));
            righe.TapRow(0);
            var dettaglio = Assert.IsType<StockDetailPage>(nav.CurrentPage);
            // Venduto is checked at 100. The movements are the 100 kg load from the supplier and
            // then the 40 kg unload to the client.
            Assert.Equal(100m, dettaglio.Venduto);
            Assert.Equal(new[] { ("Carico", "Agricola Blu", 100m), ("Scarico", "Mensa Nord", 40m) },
                dettaglio.Movimenti.Select(o => (o.Operazione, o.Fornitore, o.Quanto)));

            var movimenti = dettaglio.FindByName<ListView>("LottiListView");
            // Row 0 opens the arrival and row 1 opens the weighing.
            movimenti.TapRow(0);
            Assert.Equal(arrivo.Id, Assert.IsType<NewArrivoPage>(nav.CurrentPage).Item.Id);
            Ui.Wait(nav.PopAsync());
            movimenti.TapRow(1);
            Assert.Equal(pesata.Id, Assert.IsType<SelectStockPage>(nav.CurrentPage).Pesata.Id);
            Ui.Wait(nav.PopAsync());
            // The second pop leaves the detail page and returns to the stock list.
            Ui.Wait(nav.PopAsync());

            ((ViewCell)righe.Rows[0]).View.Descendants().OfType<Switch>().Single().SendToggle();
            // The switch moves the lot out of the warehouse and into Storico.
            Ui.Until(() => Storico.Items.Any(o => o.Lotto.Id == lotto.Id) && AppManager.Magazzino.Items.All(o => o.Lotto.Id != lotto.Id));
            Assert.DoesNotContain(SulServer(AppManager.Magazzino), o => o.Lotto.Id == lotto.Id);
            Assert.True(SulServer(Storico).Single(o => o.Lotto.Id == lotto.Id).IsEsaurito);

            // il lotto esaurito non si trova più per la pesata
            var vendita = new SelectStockPage();
            Apri(vendita, true);
            // An archived lot is not found by barcode, so Item stays null.
            Campo(vendita, "barcode_entry").Text = "DETT-1";
            Assert.Null(vendita.Item);

            // This list is built on the Storico store, so it shows archived lots.
            var esauriti = new StockListPage(Storico);
            Apri(esauriti, true);
            righe = esauriti.FindByName<ListView>("ItemsListView");
            int i = righe.Items.ToList().FindIndex(o => ((Stock)o).Lotto.Id == lotto.Id);
            ((ViewCell)righe.Rows[i]).View.Descendants().OfType<Switch>().Single().SendToggle();
            // Toggling back returns the lot to the warehouse as not exhausted.
            Ui.Until(() => AppManager.Magazzino.Items.Any(o => o.Lotto.Id == lotto.Id) && Storico.Items.All(o => o.Lotto.Id != lotto.Id));
            Assert.False(SulServer(AppManager.Magazzino).Single(o => o.Lotto.Id == lotto.Id).IsEsaurito);
            // The field is emptied first, so that setting "DETT-1" again counts as a change and
            // reruns the lookup.
            Campo(vendita, "barcode_entry").Text = "";
            Campo(vendita, "barcode_entry").Text = "DETT-1";
            Assert.Equal(lotto.Id, vendita.Item.Lotto.Id);
        }

        [Fact]
        public void La_scelta_degli_arrivi_da_registrare_manda_il_gruppo_del_fornitore()
        {
            Ui.Start();
            Avvia();
            var fornitore = NuovoFornitore("0000503", "Agricola Gialli");
            // Two arrivals with no IdDocumento are expected in the supplier's group.
            var primo = Salva(new Arrivo { IdFornitore = fornitore.Id, Causale = CausaleArrivo.Acquisto, DataArrivo = DateTime.Today, NumeroDocumento = "G1" }, "AddArrivo");
            var secondo = Salva(new Arrivo { IdFornitore = fornitore.Id, Causale = CausaleArrivo.Acquisto, DataArrivo = DateTime.Today, NumeroDocumento = "G2" }, "AddArrivo");
            // This arrival has IdDocumento set and stays out of the group.
            Salva(new Arrivo { IdFornitore = fornitore.Id, Causale = CausaleArrivo.Acquisto, DataArrivo = DateTime.Today, IdDocumento = "registrato" }, "AddArrivo");

            var page = new SelectArriviPage(new List<Arrivo>(), CausaleArrivo.Acquisto);
            var nav = Apri(page, true);
            var lista = page.FindByName<ListView>("ItemsListView");
            Ui.Until(() => lista.Groups.Any(g => ((GruppoArrivi)g.Group).IdFornitore == fornitore.Id));
            var gruppo = lista.Groups.Single(g => ((GruppoArrivi)g.Group).IdFornitore == fornitore.Id);
            // Both sides are sorted, so the order of the rows does not matter.
            Assert.Equal(new[] { primo.Id, secondo.Id }.OrderBy(o => o), gruppo.Cells.Select(c => ((SelectArrivi)c.BindingContext).Arrivo.Id).OrderBy(o => o));
            // Searching the supplier's name in lower case leaves one group.
            page.FindByName<SearchBar>("searchbar1").Text = "gialli";
            Assert.Single(lista.Groups);
            page.FindByName<SearchBar>("searchbar1").Text = "";

            GruppoArrivi scelto = null;
            MessagingCenter.Subscribe<GruppoArrivi>(this, "NewGruppoArrivi", g => scelto = g);
            try
            {
                // The group is read again after the search is cleared, so the toggled switch
                // belongs to the group now shown.
                gruppo = lista.Groups.Single(g => ((GruppoArrivi)g.Group).IdFornitore == fornitore.Id);
                ((ViewCell)gruppo.Cells[0]).View.Descendants().OfType<Switch>().Single().SendToggle();
                // Seleziona sends NewGruppoArrivi and leaves the page.
                page.ToolbarItems.First(t => t.Text == "Seleziona").Activate();
                Ui.Until(() => nav.CurrentPage != page);
            }
            finally
            {
                // Unsubscribed in finally so a failure leaves no handler behind.
                MessagingCenter.Unsubscribe<GruppoArrivi>(this, "NewGruppoArrivi");
            }
            // Only the one toggled arrival is sent, and it belongs to this supplier.
            var arrivo = Assert.Single(scelto);
            Assert.Equal(fornitore.Id, arrivo.Arrivo.IdFornitore);
        }
    }
}
