/*
 * Drives the packaging, product, lot, stock and returned-packaging pages through their controls as
 * a user would. It then checks both the in-memory stores on AppManager and what the data store
 * returns when read directly. Each test starts the UI harness and the app, opens a page inside a
 * navigation page, fills fields and taps buttons, and waits with Ui.Until for the asynchronous
 * saves to land. Static helpers create prerequisite records by sending MessagingCenter messages,
 * and reuse records by code, because the tests share app state in the "App" collection, which
 * xUnit runs one test at a time.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.ViewModels;
using MelleZo.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    // Imballi, prodotti, lotti, stock e imballi resi: le pagine guidate come un utente
    [Collection("App")]
    public class AnagraficheBTests
    {
        /// <summary>
        /// Rows are cast to ViewCell, so this works only on lists whose template is a ViewCell. The
        /// button is then looked up by its text inside that cell's view.
        /// </summary>
        static Button BottoneRiga(ListView lista, int riga, string testo)
        {
            return Bottone(((ViewCell)lista.Rows[riga]).View, testo);
        }

        /// <summary>
        /// Reads the whole collection with GetItemsAsyncDirect and blocks on it through Ui.Wait, so
        /// the check reflects the data store rather than the store's cached Items. It yields null
        /// when no record has that id, which the delete tests rely on.
        /// </summary>
        static T SulServer<T>(ItemsViewModel<T> store, string id) where T : Item
        {
            return Ui.Wait(store.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);
        }

        /// <summary>
        /// Gives the item a fresh GUID only when it has none, so an item that already has an id
        /// keeps it. It then publishes the item under the given message name. Waiting for NumCode
        /// to turn positive is the same completion signal the UI tests poll for after a save.
        /// </summary>
        static T Salva<T>(T item, string messaggio) where T : Item
        {
            item.Id = item.Id ?? Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        /// <summary>
        /// An existing packaging with the same code is returned as is, so tara and cauzione apply
        /// only when it is first created. This keeps repeated runs on shared state from adding
        /// duplicates.
        /// </summary>
        static Imballo NuovoImballo(string codice, decimal tara = 0, decimal cauzione = 0)
        {
            return AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == codice)
                ?? Salva(new Imballo { Codice = codice, Descrizione = "Imballo " + codice, Tara = tara, Cauzione = cauzione }, "AddImballo");
        }

        /// <summary>
        /// Takes the message of the last dialog logged, which is how the tests read the validation
        /// warnings.
        /// </summary>
        static string UltimoAvviso => Dialogs.Log.Last().Message;

        [Fact]
        public void Gli_imballi_si_aggiungono_cercano_modificano_ed_eliminano_dalla_lista()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var lista = new ImballiPage();
            var nav = Apri(lista, true);
            var righe = lista.FindByName<ListView>("ItemsListView");

            // The lower-case code typed here is expected back upper-cased ("cassa9" becomes
            // "CASSA9"), so the wait below looks for the upper-case form.
            Tocca(lista, "Aggiungi");
            var editor = Assert.IsType<NewImballoPage>(nav.CurrentPage);
            Campo(editor, "Codice").Text = "cassa9";
            Campo(editor, "Descrizione").Text = "Cassa legno";
            Campo(editor, "Tara").Text = "2";
            Tocca(editor, "Salva");
            Ui.Until(() => nav.CurrentPage == lista && AppManager.Imballi.Items.Any(o => o.Codice == "CASSA9" && o.NumCode > 0));
            var imballo = AppManager.Imballi.Items.First(o => o.Codice == "CASSA9");
            // Tara typed as "2" must reach the server as the decimal 2.
            Assert.Equal(2m, SulServer(AppManager.Imballi, imballo.Id).Tara);

            lista.FindByName<SearchBar>("searchbar1").Text = "cassa9";
            // Filtering on the code must leave exactly this instance in the list, not a copy.
            Assert.Equal(new object[] { imballo }, righe.Items);

            BottoneRiga(righe, 0, "Modifica").SendClicked();
            editor = Assert.IsType<NewImballoPage>(nav.CurrentPage);
            // The editor works on a different object from the list item, so the list changes only
            // once the save is applied.
            Assert.NotSame(imballo, editor.Item);
            Campo(editor, "Descrizione").Text = "Cassa plastica";
            Tocca(editor, "Salva");
            Ui.Until(() => AppManager.Imballi.GetItem(imballo.Id)?.Descrizione == "Cassa plastica");
            Assert.Equal("Cassa plastica", SulServer(AppManager.Imballi, imballo.Id).Descrizione);

            // After the reload, the search text is cleared and set again so the filter runs on the
            // freshly loaded items. The single match must show the edited description.
            Tocca(lista, "Aggiorna");
            Ui.Until(() => AppManager.Imballi.LoadComplete);
            lista.FindByName<SearchBar>("searchbar1").Text = "";
            lista.FindByName<SearchBar>("searchbar1").Text = "cassa9";
            Assert.Equal("Cassa plastica", ((Imballo)righe.Items.Single()).Descrizione);

            // Confirmation dialogs are answered with their accept button only for the delete. The
            // finally block puts back CancelAtOnce so later tests in the collection don't
            // auto-confirm.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                BottoneRiga(righe, 0, "Elimina").SendClicked();
                Ui.Until(() => AppManager.Imballi.GetItem(imballo.Id) == null);
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
            // The record must be gone from the data store as well as from the local store.
            Assert.Null(SulServer(AppManager.Imballi, imballo.Id));
        }

        [Fact]
        public void Le_schede_di_imballo_e_prodotto_rifiutano_codice_o_descrizione_mancanti()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            // The editor is opened on its own, without a list, to check validation alone.
            var nav = Apri(new NewImballoPage(), true);
            var imballo = (NewImballoPage)nav.CurrentPage;
            Campo(imballo, "Descrizione").Text = "Senza codice";
            Tocca(imballo, "Salva");
            // A missing code is reported first, and the page stays open.
            Assert.Equal("Inserire il codice.", UltimoAvviso);
            Assert.Same(imballo, nav.CurrentPage);

            var prodotto = new NewProdottoPage();
            // The product editor is pushed on the same stack, so its failed save must leave it on
            // top.
            nav.PushAsync(prodotto);
            Campo(prodotto, "Codice").Text = "nuovo";
            Tocca(prodotto, "Salva");
            // A code without a description is rejected with this message.
            Assert.Equal("Inserire la descrizione", UltimoAvviso);
            Assert.Same(prodotto, nav.CurrentPage);
        }

        [Fact]
        public void Il_prodotto_aggiunto_si_sceglie_dal_lotto_che_ne_prende_descrizione_e_scadenza()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var lista = new ProdottiPage();
            var nav = Apri(lista, true);
            Tocca(lista, "Aggiungi");
            var editor = Assert.IsType<NewProdottoPage>(nav.CurrentPage);
            Campo(editor, "Codice").Text = "mela";
            Campo(editor, "Descrizione").Text = "Mela golden";
            Campo(editor, "Giorni di scadenza").Text = "10";
            Tocca(editor, "Salva");
            // The product is saved through the list's editor, and its code is expected
            // upper-cased.
            Ui.Until(() => nav.CurrentPage == lista && AppManager.Prodotti.Items.Any(o => o.Codice == "MELA" && o.NumCode > 0));
            Assert.Contains(lista.FindByName<ListView>("ItemsListView").Items, o => ((Prodotto)o).Descrizione == "Mela golden");

            var lotto = new NewLotto();
            nav = Apri(lotto, true);
            // The new lot gets its LottoCode asynchronously; once it does, its Codice is expected
            // to equal its BarCode.
            Ui.Until(() => lotto.Item.LottoCode > 0);
            Assert.Equal(lotto.Item.Codice, lotto.Item.BarCode);
            // The "Articolo" button opens the product list for picking. Tapping the filtered row
            // must pop back to the lot page.
            Bottone(lotto, "Articolo").SendClicked();
            var scelta = Assert.IsType<ProdottiPage>(nav.CurrentPage);
            scelta.FindByName<SearchBar>("searchbar1").Text = "mela";
            scelta.FindByName<ListView>("ItemsListView").TapRow(0);
            Ui.Until(() => nav.CurrentPage == lotto);

            Assert.Equal("MELA", lotto.Item.CodiceArticolo);
            Assert.Equal("Mela golden", lotto.Item.DescArticolo);
            // Description and expiry come from the chosen product: creation date plus its 10
            // expiry days.
            Assert.Equal(lotto.Item.DataCreazione.AddDays(10), lotto.Item.DataScadenza);
        }

        [Fact]
        public void Il_nuovo_lotto_riprende_l_ultimo_lotto_del_fornitore_e_si_assegna_solo_completo()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            // The product is created only if missing, since app state persists across tests.
            if (!AppManager.Prodotti.Items.Any(o => o.Codice == "PERA"))
                Salva(new Prodotto { Codice = "PERA", Descrizione = "Pera", GiorniScadenza = 5 }, "AddProdotto");
            var bins = NuovoImballo("BINS", 20);
            // This previous lot for the supplier carries the variety, cost, packaging and tara
            // that the new lot is expected to take over.
            var precedente = Salva(new Lotto
            {
                BarCode = "PREC-1", IdFornitore = "forn-lotti", CodiceArticolo = "PERA", Varieta = "Abate", Costo = 1.2m, PrezzoConsigliato = 2m,
                IdImballo = bins.Id, CodiceImballo = "BINS", Tara = 20, DataCreazione = DateTime.Today.AddDays(-3), DataScadenza = DateTime.Today.AddDays(4)
            }, "AddLotto");
            // An arrival for the same supplier lists the previous lot, tying it to that supplier.
            Salva(new Arrivo { IdFornitore = "forn-lotti", DataArrivo = DateTime.Today.AddDays(-3), IdLotti = { precedente.Id } }, "AddArrivo");

            var page = new NewLotto("forn-lotti");
            var nav = Apri(page, true);
            Ui.Until(() => page.Item.LottoCode > 0);
            // Typing the product code is expected to fill the product and to copy variety 'Abate',
            // cost 1.2, packaging BINS and tara 20 from the previous lot.
            Campo(page, "entry_articolo").Text = "pera";
            Assert.Equal(("PERA", "Abate", 1.2m, "BINS", 20m), (page.Item.CodiceArticolo, page.Item.Varieta, page.Item.Costo, page.Item.CodiceImballo, page.Item.Tara));
            // PERA was saved with 5 expiry days, so expiry is creation plus 5 when this test
            // created it.
            Assert.Equal(page.Item.DataCreazione.AddDays(5), page.Item.DataScadenza);

            // Assigning without a number of packages is refused, and the page stays open.
            Tocca(page, "Assegna");
            Assert.Equal("Inserire il numero di colli", UltimoAvviso);
            Assert.Same(page, nav.CurrentPage);

            // Both the CaricaLotto message and the RefreshLotto event are captured, to check that
            // each receives the page's own lot.
            Lotto caricato = null, aggiornato = null;
            MessagingCenter.Subscribe<Lotto>(this, "CaricaLotto", l => caricato = l);
            page.RefreshLotto += (s, l) => aggiornato = l;
            Campo(page, "Colli").Text = "4";
            Tocca(page, "Assegna");
            Ui.Until(() => nav.CurrentPage != page);
            // The subscription is removed so later tests publishing CaricaLotto don't write into
            // this test's locals.
            MessagingCenter.Unsubscribe<Lotto>(this, "CaricaLotto");

            Assert.Same(page.Item, caricato);
            Assert.Same(page.Item, aggiornato);
            // Four packages as typed, and a price of 2 taken from the previous lot's suggested
            // price.
            Assert.Equal((4, 2m), (caricato.Colli, caricato.Prezzo));
        }

        [Fact]
        public void Il_lotto_in_magazzino_si_trova_per_codice_a_barre_e_si_modifica()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            if (!AppManager.Prodotti.Items.Any(o => o.Codice == "KIWI"))
                Salva(new Prodotto { Codice = "KIWI", Descrizione = "Kiwi", GiorniScadenza = 20 }, "AddProdotto");
            // The lot is saved with product PERA and is later switched to KIWI through the page.
            var lotto = Salva(new Lotto { BarCode = "STOCK-77", CodiceArticolo = "PERA", Costo = 1, PrezzoConsigliato = 3, DataCreazione = DateTime.Today, DataScadenza = DateTime.Today }, "AddLotto");

            var page = new EditStockPage(lotto.BarCode);
            Apri(page, true);
            // Looking the lot up by barcode must hand the page the very instance in the store.
            Assert.Same(lotto, page.Item);
            Campo(page, "entry_articolo").Text = "kiwi";
            Campo(page, "Costo").Text = "2";
            bool salvato = false;
            // PostEditLotto is the signal the test waits for before reading the server.
            MessagingCenter.Subscribe<Lotto>(this, "PostEditLotto", l => salvato = true);
            Tocca(page, "Salva");
            Ui.Until(() => salvato);
            MessagingCenter.Unsubscribe<Lotto>(this, "PostEditLotto");

            var sul = SulServer(AppManager.Lotti, lotto.Id);
            // The product code and description follow KIWI, the cost is the typed 2, and the price
            // is the suggested price 3.
            Assert.Equal(("KIWI", "Kiwi", 2m, 3m), (sul.CodiceArticolo, sul.DescArticolo, sul.Costo, sul.Prezzo));
            // The lot was created today and KIWI has 20 expiry days, so expiry becomes today plus
            // 20.
            Assert.Equal(DateTime.Today.AddDays(20), sul.DataScadenza);
            // After saving, the page no longer holds the lot.
            Assert.Null(page.Item);
        }

        [Fact]
        public void Gli_imballi_resi_del_fornitore_si_aggiungono_modificano_ed_eliminano()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            // CAUZ has tara 1 and a deposit of 5 per package.
            NuovoImballo("CAUZ", 1, 5);
            var fornitore = new Fornitore { Id = "forn-resi", Nome = "Rossi" };
            var page = new ImballiResiPage(fornitore);
            var nav = Apri(page, true);
            // This page names its list "ItemListView", not "ItemsListView".
            var righe = page.FindByName<ListView>("ItemListView");

            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewResoImballoPage>(nav.CurrentPage);
            Campo(editor, "entry_imballo").Text = "cauz";
            Campo(editor, "colli_entry").Text = "4";
            // The deposit follows from 4 packages times 5 per package, giving 20, before any save.
            Assert.Equal(20m, editor.Item.Cauzione);
            Tocca(editor, "Salva");
            // Waits for a single row that has received its NumCode.
            Ui.Until(() => nav.CurrentPage == page && righe.Items.Count == 1 && ((Item)righe.Items[0]).NumCode > 0);
            var reso = (ImballoReso)righe.Items[0];
            // The return is tied to the supplier given to the page and, by default, uses the
            // return-with-deposit reason.
            Assert.Equal(("forn-resi", "CAUZ", 4m, CausaleImballaggio.ResoConCauzione), (reso.IdFornitore, reso.CodiceImballo, reso.NumeroColli, reso.Causale));
            Assert.NotNull(SulServer(AppManager.MagazzinoImballi, reso.Id));

            // Tapping the row reopens the editor on the saved return.
            righe.TapRow(0);
            editor = Assert.IsType<NewResoImballoPage>(nav.CurrentPage);
            Campo(editor, "colli_entry").Text = "6";
            Bottone(editor, "Salva").SendClicked();
            Ui.Until(() => SulServer(AppManager.MagazzinoImballi, reso.Id).NumeroColli == 6);

            // Same pattern as the packaging deletion: auto-accept only for this step, restored in
            // finally.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                BottoneRiga(righe, 0, "Elimina").SendClicked();
                Ui.Until(() => righe.Items.Count == 0 && SulServer(AppManager.MagazzinoImballi, reso.Id) == null);
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
        }

        [Fact]
        public void La_riga_imballi_di_un_documento_richiede_l_imballo_e_calcola_l_imponibile()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            NuovoImballo("CAUZ", 1, 5);
            var page = new NewtImballoUsatoPage();
            var nav = Apri(page, true);
            // Saving with nothing filled in reports the missing packaging first.
            Tocca(page, "Salva");
            Assert.Equal("Inserire l'imballo", UltimoAvviso);

            Campo(page, "entry_imballo").Text = "CAUZ";
            // The picker's index is set from the enum value, so the picker entries are expected in
            // the enum's order.
            page.Descendants().OfType<Picker>().First().SelectedIndex = (int)CausaleImballaggio.Acquisto;
            Campo(page, "colli_entry").Text = "3";
            Campo(page, "entry_prezzo").Text = "2";
            ImballoUsato riga = null;
            MessagingCenter.Subscribe<ImballoUsato>(this, "AddImballoUsato", i => riga = i);
            Bottone(page, "Salva").SendClicked();
            Ui.Until(() => nav.CurrentPage != page);
            MessagingCenter.Unsubscribe<ImballoUsato>(this, "AddImballoUsato");

            // Taxable amount is 3 packages times price 2, giving 6. A purchase carries no deposit.
            Assert.Equal(("CAUZ", CausaleImballaggio.Acquisto, 6m, 0m), (riga.CodiceImballo, riga.Causale, riga.Imponibile, riga.Cauzione));
        }

        [Fact]
        public void La_situazione_imballi_somma_i_documenti_e_il_dettaglio_ne_da_il_saldo_progressivo()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            // PED has tara 10 and deposit 8.
            var pedana = NuovoImballo("PED", 10, 8);
            var fornitore = new Fornitore { Id = "forn-sit", Nome = "Verdi" };
            var entrata = new DocumentoIngresso { Fornitore = fornitore, Causale = CausaleDocumentoIngresso.DDTAcquisto, Data = DateTime.Today.AddDays(-2) };
            // Incoming document: 10 pallets returned with deposit, two days ago.
            entrata.Imballi.Add(new ImballoUsato { Imballo = pedana, NumeroColli = 10, Causale = CausaleImballaggio.ResoConCauzione });
            Salva(entrata, "AddDocIngresso");
            // The outgoing document's customer has the same id as the supplier, so both documents
            // count toward the same balance.
            var uscita = new DocumentoUscita { Cliente = new Cliente { Id = "forn-sit", Nome = "Verdi" }, Causale = CausaleDocumentoUscita.DDT, Data = DateTime.Today.AddDays(-1) };
            uscita.Imballi.Add(new ImballoUsato { Imballo = pedana, NumeroColli = 4, Causale = CausaleImballaggio.ResoConCauzione });
            Salva(uscita, "AddDocUscita");

            var page = new SituazioneImballiPage(fornitore);
            var nav = Apri(page, true);
            Ui.Until(() => page.Items != null);
            var saldo = Assert.Single(page.Items);
            // A single PED line is expected: 10 on the incoming side, 4 on the outgoing side,
            // balance 10 − 4 = 6.
            Assert.Equal(("PED", 10m, 4m, 6m), (saldo.Codice, saldo.Dare, saldo.Avere, saldo.Saldo));

            page.FindByName<ListView>("ItemListView").TapRow(0);
            var dettaglio = Assert.IsType<DettaglioSituazioneImballiPage>(nav.CurrentPage);
            Ui.Until(() => dettaglio.Items.Count == 2);
            // Detail rows are expected newest first. Their running balance builds from the oldest:
            // the incoming 10 gives −10, then the outgoing 4 gives −10 + 4 = −6.
            Assert.Equal(new[] { (0m, 4m, -6m), (10m, 0m, -10m) }, dettaglio.Items.Select(o => (o.Dare, o.Avere, o.Saldo)));
        }
    }
}
