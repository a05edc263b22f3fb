/*
 * Drives the warehouse menu, MagazzinoTabbedPage, tab by tab. Its tabs cover stock by supplier and
 * product, lots running low, stock control with edit and archive, lot lookup by typed or scanned
 * code, and internal lots turned into a purchase invoice. Each test starts with Avvia and saves
 * lots with Lotto, which waits until the warehouse store holds a stock entry for the lot. It then
 * opens a tab with Apri. Assertions read the pages' lists and SulServer, which goes to the data
 * store directly, while the archive of exhausted lots is reached through Storico.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.ViewModels;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    // Il magazzino dal suo menu (MagazzinoTabbedPage): situazione, lotti in esaurimento, controllo giacenze,
    // controllo lotto, lotti interni
    [Collection("App")]
    public class MagazzinoTests
    {
        /// <summary>
        /// Reads the non-public Storico property of the warehouse view model by reflection, since
        /// the tests need that archive's items and load state.
        /// </summary>
        static StoricoModelView Storico => (StoricoModelView)typeof(MagazzinoViewModel)
            .GetProperty("Storico", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppManager.Magazzino);

        static void Avvia()
        {
            // Every test here starts through this method, so the archive has finished loading
            // before any tab reads it.
            Ui.Start();
            StoreTests.AvviaApp();
            // the exhausted lots' store is not one of AppManager's
            Ui.Until(() => Storico.LoadComplete);
        }

        // il menu Magazzino aperto sulla scheda indice
        static (MagazzinoTabbedPage, NavigationPage, T) Apri<T>(int indice) where T : Page
        {
            // The hub is pushed onto a navigation page with a blank root, so later pages can be
            // pushed and popped back to the hub. As the tests use them, index 0 is the situation,
            // 1 the low lots, 2 stock control, 3 lot check and 4 internal lots.
            var hub = new MagazzinoTabbedPage();
            var nav = new NavigationPage(new ContentPage());
            nav.SendAppearing();
            nav.PushAsync(hub);
            hub.CurrentPage = hub.Children[indice];
            return (hub, nav, Assert.IsType<T>(hub.CurrentPage));
        }

        static T Salva<T>(T item, string messaggio) where T : Item
        {
            // Same save-and-wait step as in the list tests: a GUID only when missing, then a wait
            // for a positive NumCode.
            item.Id = item.Id ?? Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        // un lotto in magazzino: costo 1, prezzo consigliato 3
        static Lotto Lotto(string barcode, string idfornitore, string articolo, decimal kg, int colli, string descrizione = null, int giorni = 0)
        {
            // Cost 1, suggested price 3 and price 2 per kg feed the totals checked in the first
            // test. DataCreazione goes back the given number of days.
            var lotto = Salva(new Lotto
            {
                BarCode = barcode, IdFornitore = idfornitore, CodiceArticolo = articolo, DescArticolo = articolo, Descrizione = descrizione,
                Costo = 1, PrezzoConsigliato = 3, Prezzo = 2, Colli = colli, QuantoDisponibile = kg, DataCreazione = DateTime.Today.AddDays(-giorni), Attivo = true
            }, "AddLotto");
            // Saving the lot must also produce a saved stock entry in the warehouse store before
            // the test goes on.
            Ui.Until(() => AppManager.Magazzino.Items.Any(o => o.Lotto.Id == lotto.Id && o.NumCode > 0));
            return lotto;
        }

        /// <summary>
        /// Reuses a supplier already in the store with that code, so running the tests again in one
        /// session doesn't save a second one.
        /// </summary>
        static Fornitore Fornitore(string codice, string nome) => AppManager.Fornitori.Items.FirstOrDefault(o => o.Codice == codice)
            ?? Salva(new Fornitore { Codice = codice, Nome = nome, Attivo = true }, "AddFornitore");

        /// <summary>
        /// Reads from the store's data store, bypassing its in-memory Items.
        /// </summary>
        static List<T> SulServer<T>(ItemsViewModel<T> store) where T : Item => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null));

        [Fact]
        public void La_situazione_mostra_i_lotti_del_fornitore_scelto_per_prodotto_con_i_totali()
        {
            Avvia();
            var verdi = Fornitore("0000711", "Agricola Verdi");
            // Kiwi is 100 + 50 = 150 kg in two lots and lime is 20 kg. SIT-4 belongs to another
            // supplier and must not show.
            Lotto("SIT-1", verdi.Id, "KIWI", 100, 10);
            Lotto("SIT-2", verdi.Id, "KIWI", 50, 5);
            Lotto("SIT-3", verdi.Id, "LIME", 20, 2);
            Lotto("SIT-4", "altro-fornitore", "KIWI", 30, 3);
            var (hub, nav, page) = Apri<MagazzinoPage>(0);

            // The ... button opens the supplier list, and tapping a supplier returns to the hub
            // with that supplier chosen.
            Vista<Button>(page, b => b.Text == "...").SendClicked();
            Assert.IsType<FornitoriPage>(nav.CurrentPage).FindByName<ListView>("ItemsListView").TapItem(verdi);
            Ui.Until(() => nav.CurrentPage == hub);
            Assert.Equal("Agricola Verdi", page.FindByName<Label>("forniname").Text);
            var righe = page.FindByName<ListView>("ItemsListView");
            Assert.Equal(new[] { ("KIWI", 2, 150m), ("LIME", 1, 20m) },
                righe.Items.Cast<GruppoLotti>().Select(g => (g.CodiceArticolo, g.Count, g.PesoResiduo)));
            // 170 kg in all: cost 170 × 1 = 170, value 170 × 3 = 510 at the suggested price, and
            // revenue 170 × 2 = 340.
            Assert.Equal((170m, 510m, 340m), (page.Costo, page.Valore, page.Ricavo));

            // Searching a barcode leaves only the group holding that lot, and tapping the group
            // lists only that lot.
            page.FindByName<SearchBar>("searchbar1").Text = "sit-2";
            Assert.IsType<GruppoLotti>(Assert.Single(righe.Items));
            righe.TapRow(0);
            var lotti = Assert.IsType<StockListPage>(nav.CurrentPage);
            Assert.Equal("SIT-2", Assert.IsType<Stock>(Assert.Single(lotti.FindByName<ListView>("ItemsListView").Items)).Lotto.BarCode);
        }

        [Fact]
        public void Il_lotto_in_esaurimento_si_archivia_dal_controllo_giacenze_e_lascia_le_liste()
        {
            Avvia();
            // 20 crates and 100 kg against 2 crates and 8 kg: only the second is expected among
            // the low lots.
            var pieno = Lotto("CTRL-1", "forn-ctrl", "FICO", 100, 20);
            var scarso = Lotto("CTRL-2", "forn-ctrl", "FICO", 8, 2);
            var (hub, nav, esaurimento) = Apri<StockListPage>(1);
            var inEsaurimento = esaurimento.FindByName<ListView>("ItemsListView");
            Assert.Contains(inEsaurimento.Items, o => ((Stock)o).Lotto.Id == scarso.Id);
            Assert.DoesNotContain(inEsaurimento.Items, o => ((Stock)o).Lotto.Id == pieno.Id);

            var controllo = Assert.IsType<StockControlPage>(hub.CurrentPage = hub.Children[2]);
            var cerca = controllo.FindByName<SearchBar>("searchbar1");
            var righe = controllo.FindByName<ListView>("ItemsListView");
            cerca.Text = "ctrl";
            // Sorted here because the list's own order isn't under test.
            Assert.Equal(new[] { "CTRL-1", "CTRL-2" }, righe.Items.Cast<Stock>().Select(o => o.Lotto.BarCode).OrderBy(o => o));

            // modifica del lotto
            int i = righe.Items.ToList().FindIndex(o => ((Stock)o).Lotto.Id == pieno.Id);
            Vista<Button>(righe.Rows[i], b => b.Text == "Modifica").SendClicked();
            var modifica = Assert.IsType<EditStockPage>(nav.CurrentPage);
            Assert.Equal(pieno.Id, modifica.Item.Id);
            // Setting the suggested price to 4 is expected to move the price to 4 as well, as the
            // data store shows after saving.
            Vista<Entry>(modifica, e => e.Placeholder == "Prezzo consigliato").Text = "4";
            modifica.ToolbarItems.First(t => t.Text == "Salva").Activate();
            Ui.Until(() => SulServer(AppManager.Lotti).Single(o => o.Id == pieno.Id).PrezzoConsigliato == 4);
            Assert.Equal(4m, SulServer(AppManager.Lotti).Single(o => o.Id == pieno.Id).Prezzo);
            Ui.Wait(nav.PopAsync());

            // archiviato, ripristinato dallo stesso interruttore, poi archiviato di nuovo
            var interruttore = Vista<Switch>(righe.Rows[righe.Items.ToList().FindIndex(o => ((Stock)o).Lotto.Id == scarso.Id)], s => true);
            // Archived means present in the archive and absent from the warehouse list, both in
            // memory.
            Func<bool> archiviato = () => Storico.Items.Any(o => o.Lotto.Id == scarso.Id) && AppManager.Magazzino.Items.All(o => o.Lotto.Id != scarso.Id);
            interruttore.SendToggle();
            Ui.Until(archiviato);
            Assert.DoesNotContain(SulServer(AppManager.Magazzino), o => o.Lotto.Id == scarso.Id);
            // On the data store the archived entry is marked exhausted, and the restored one is
            // not.
            Assert.True(SulServer(Storico).Single(o => o.Lotto.Id == scarso.Id).IsEsaurito);
            interruttore.SendToggle();
            Ui.Until(() => AppManager.Magazzino.Items.Any(o => o.Lotto.Id == scarso.Id) && Storico.Items.All(o => o.Lotto.Id != scarso.Id));
            Assert.False(SulServer(AppManager.Magazzino).Single(o => o.Lotto.Id == scarso.Id).IsEsaurito);
            interruttore.SendToggle();
            Ui.Until(archiviato);

            // Setting the same text again would raise no change, so the search is cleared first to
            // make the list filter anew, now without the archived lot.
            cerca.Text = "";
            cerca.Text = "ctrl";
            Assert.Equal(new[] { "CTRL-1" }, righe.Items.Cast<Stock>().Select(o => o.Lotto.BarCode));
            hub.CurrentPage = esaurimento;
            // The archived lot has also left the low-lots tab.
            Assert.DoesNotContain(inEsaurimento.Items, o => ((Stock)o).Lotto.Id == scarso.Id);
        }

        [Fact]
        public void Il_controllo_lotto_mostra_il_lotto_del_codice_scritto_o_letto_dallo_scanner()
        {
            Avvia();
            var scritto = Lotto("CL-77", "forn-cl", "MANGO", 40, 4);
            var letto = Lotto("CL-78", "forn-cl", "PAPAYA", 30, 3);
            var (hub, nav, page) = Apri<ControlloLottoPage>(3);
            var codice = page.FindByName<Entry>("entry_barcode");

            // The code is typed in lower case and still matches the lot.
            codice.Text = "cl-77";
            Assert.Equal(scritto.Id, page.Item.Lotto.Id);
            Assert.Equal(page.Item.Lotto.Titolo1, page.FindByName<Label>("dettaglio0").Text);
            // The suggested price of 3 is shown in the current culture's currency format.
            Assert.Contains(page.Descendants().OfType<Label>(), l => l.Text == $"Prezzo consigliato: {3m:c}");

            // The platform is switched to Android for the scan button and set back to UWP in the
            // finally, since Device.RuntimePlatform is shared by all tests.
            Device.RuntimePlatform = Device.Android;
            try
            {
                Vista<Button>(page, b => b.Text == "Magazzino").SendClicked();
                var scanner = Assert.IsType<ZXingScannerPage>(nav.CurrentPage);
                // A simulated scan of CL-78 should close the scanner, return to the hub, show the
                // scanned lot and leave its code in the entry.
                scanner.RaiseScanResult(new ZXing.Result("CL-78", null, null, ZXing.BarcodeFormat.CODE_128));
                Ui.Until(() => nav.CurrentPage == hub && page.Item.Lotto.Id == letto.Id);
                Assert.False(scanner.IsScanning);
            }
            finally
            {
                Device.RuntimePlatform = Device.UWP;
            }
            Assert.Equal("CL-78", codice.Text);
        }

        [Fact]
        public void I_lotti_interni_per_produttore_e_data_diventano_la_fattura_di_acquisto()
        {
            Avvia();
            var bianchi = Fornitore("0000712", "Orto Bianchi");
            // One lot from yesterday and two from today for the same producer. A fourth lot
            // belongs to another producer and is filtered out by the search.
            Lotto("i-901", bianchi.Id, "ZUCCA", 30, 3, "Zucca/Orto Bianchi", 1);
            var oggi1 = Lotto("i-902", bianchi.Id, "ZUCCA", 20, 2, "Zucca/Orto Bianchi");
            var oggi2 = Lotto("i-903", bianchi.Id, "CAVOLO", 10, 1, "Cavolo/Orto Bianchi");
            Lotto("i-904", "forn-rossi", "ZUCCA", 10, 1, "Zucca/Orto Rossi");
            var (_, nav, page) = Apri<SelectFornitoreInternoPage>(4);
            var lista = page.FindByName<ListView>("ItemsListView");
            page.FindByName<SearchBar>("searchbar1").Text = "bianchi";
            var gruppo = Assert.Single(lista.Groups);
            // The group carries the producer name in lower case.
            Assert.Equal("orto bianchi", ((GruppoLottiInterni)gruppo.Group).Nome);
            var date = gruppo.Cells.Select(c => (GruppoLotti)c.BindingContext).ToList();
            // One cell per creation date: yesterday and today.
            Assert.Equal(new[] { DateTime.Today.AddDays(-1), DateTime.Today }, date.Select(o => o.Data).OrderBy(o => o));

            lista.TapItem(date.Single(o => o.Data == DateTime.Today));
            var scelta = Assert.IsType<SelectLottiInterniPage>(nav.CurrentPage);
            var righe = scelta.FindByName<ListView>("ItemsListView");
            // Only today's lots of the producer, not yesterday's.
            Assert.Equal(new[] { "i-902", "i-903" }, righe.Items.Cast<Stock>().Select(o => o.Lotto.BarCode).OrderBy(o => o));
            // With nothing switched on, the toolbar button opens nothing and the page stays.
            scelta.ToolbarItems.Single().Activate();
            Assert.Same(scelta, nav.CurrentPage);

            Vista<Switch>(righe.Rows[righe.Items.ToList().FindIndex(o => ((Stock)o).Lotto.Id == oggi1.Id)], s => true).SendToggle();
            scelta.ToolbarItems.Single().Activate();
            var fattura = Assert.IsType<NewDocIngressoTabbedPage>(nav.CurrentPage);
            var fatturaDoc = ((NewDocIngressoPage)fattura.Children[0]).Item;
            // The switched lot becomes a purchase invoice of the producer's supplier, flagged
            // LottiInterni, and leaves the selection list.
            Assert.Equal((CausaleDocumentoIngresso.FatturaAcquisto, bianchi.Id, true), (fatturaDoc.Causale, fatturaDoc.Fornitore.Id, fatturaDoc.LottiInterni));
            Assert.Equal(new[] { oggi1.Id }, fatturaDoc.Lotti.Select(o => o.Id));
            Assert.Equal(new[] { oggi2.Id }, righe.Items.Cast<Stock>().Select(o => o.Lotto.Id));

            // Saving returns to the selection, and the invoice reaches the DDTIngresso data store
            // with its single lot.
            fattura.Children[0].ToolbarItems.First(t => t.Text == "Salva").Activate();
            Ui.Until(() => nav.CurrentPage == scelta);
            Ui.Until(() => SulServer(AppManager.DDTIngresso).Any(o => o.Id == fatturaDoc.Id));
            var salvata = SulServer(AppManager.DDTIngresso).Single(o => o.Id == fatturaDoc.Id);
            Assert.Equal((bianchi.Id, true, oggi1.Id), (salvata.Fornitore.Id, salvata.LottiInterni, salvata.Lotti.Single().Id));
        }
    }
}
