/*
 * End-to-end xUnit tests that drive the real pages of the quotes, contracts, outgoing documents
 * and appointments screens, with every archive loaded as at start-up. Each test calls Avvia first,
 * seeds data through the same messages the stores listen to, then taps buttons, fills fields and
 * picks rows through the Ui helpers, following the editor's navigation stack from list to editor
 * to picker pages and back. The checks compare the editor's live item, the in-memory stores and
 * the data read back from each store's data store with SulServer. Printing and CSV export go to
 * the two fakes below, registered with DependencyService and reset at the end of those tests.
 */
using MelleZo.Models;
using MelleZo.Models.BW;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Views;
using MelleZo.Views.BW;
using MelleZo.Views.GARVEVEX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    /// <summary>
    /// Every test here changes the static AppManager archives and DependencyService, so the xUnit
    /// collection keeps them from running in parallel with other tests in the same collection.
    /// </summary>
    [Collection("App")]
    public class DocumentiBWTests
    {
        /// <summary>
        /// Fake printer: each method reports success and prints nothing. Only the single-item
        /// Stampa overload records its argument, which the print-from-row test polls for.
        /// </summary>
        class Stampante : IStampa
        {
            /// <summary>
            /// Set by Stampa(Item, Contatto, Page) and stays null until a single item is printed.
            /// </summary>
            public Item Stampato;
            public Task<bool> Stampa(Lotto page, Page parent, int numcopies) => Task.FromResult(true);
            public Task<bool> StampaEtichetta(DocumentoUscita doc, Page parent, int numcopies) => Task.FromResult(true);
            public Task<bool> Stampa(Item item, Contatto destinatario, Page parent) { Stampato = item; return Task.FromResult(true); }
            public Task<bool> Invia(Item item, Contatto destinatario, Page parent) => Task.FromResult(true);
            public Task<bool> Stampa(List<Item> list, string titolo, string sottotitolo, Contatto destinatario, Page parent) => Task.FromResult(true);
        }

        /// <summary>
        /// Fake exporter that keeps the text of the last CSV export so the test can split it into
        /// rows and columns. Plain-text export is ignored.
        /// </summary>
        class Esportatore : IFileExporter
        {
            /// <summary>
            /// Holds builder.ToString() from the last ExportCSVAsync call; null until an export
            /// runs.
            /// </summary>
            public string Csv;
            public Task ExportTxtAsync(StringBuilder builder) => Task.CompletedTask;
            public Task ExportCSVAsync(StringBuilder builder) { Csv = builder.ToString(); return Task.CompletedTask; }
        }

        /// <summary>
        /// Adds an item to a store the same way the app does: it sends an "Add" message on the
        /// store's subscribe string, then blocks until the store can find the item by Id. The same
        /// instance is returned, so callers keep the Id. An Id already set is kept; only a null one
        /// gets a new Guid, because the wait and every later GetItem need a key.
        /// </summary>
        static T Aggiungi<T>(ViewModels.ItemsViewModel<T> store, T item) where T : Item
        {
            item.Id ??= Guid.NewGuid().ToString();
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        // sceglie la riga nella lista aperta sopra l'editor
        static void Scegli<T>(NavigationPage nav, object item) where T : Page
        {
            // Fails the test if the page on top is not the expected picker, then taps the given
            // row, which is expected to pop the picker and hand the item to the editor below.
            var page = Assert.IsType<T>(nav.CurrentPage);
            page.FindByName<ListView>("ItemsListView").TapItem(item);
        }

        // il programma parte come all'avvio, con tutti gli archivi caricati dal server
        static void Avvia()
        {
            // Postazione is set after Ui.Start and before the app starts, so the app comes up as
            // the administrative station.
            Ui.Start();
            AppManager.Postazione = TipoPostazione.Amministrativa;
            StoreTests.AvviaApp();
            // Reflection collects every AppManager property whose type exposes LoadComplete, so
            // archives added to AppManager are waited for without listing them here.
            var archivi = typeof(AppManager).GetProperties().Where(p => p.PropertyType.GetProperty("LoadComplete") != null).ToList();
            // The properties are static, so GetValue(null) reads them. The wait ends only when
            // every archive reports LoadComplete as true.
            Ui.Until(() => archivi.All(p => (bool)p.PropertyType.GetProperty("LoadComplete").GetValue(p.GetValue(null))));
            // NuovoServizio and several tests look up VAT code "22" with First, which throws if it
            // is missing, so it is created once when the loaded archive lacks it.
            if (!AppManager.CodiciIVA.Items.Any(o => o.Codice == "22"))
                Aggiungi(AppManager.CodiciIVA, new CodiceIVA { Codice = "22", PercentualeIVA = 22, Descrizione = "22%" });
        }

        static Cliente NuovoCliente(string nome)
        {
            // The tax code is just "CF" plus the name length, for example "Hotel Aurora" gives
            // "CF12". It does not need to be unique.
            var cliente = new Cliente { Nome = nome, Attivo = true, CodiceFiscale = "CF" + nome.Length };
            // The single shipping address is the one the shipping tab picks as
            // IndirizziSpedizione[0] and the one checked as "Via Verdi 3" after saving.
            cliente.IndirizziSpedizione.Add(new IndirizzoSpedizione { Id = Guid.NewGuid().ToString(), Nome = "Sede", Indirizzo = "Via Verdi 3", Citta = "Treviso" });
            return Aggiungi(AppManager.Clienti, cliente);
        }

        /// <summary>
        /// Codice is the upper-cased description ("Consulenza" gives "CONSULENZA"), with quantity 1
        /// at 22% VAT, so a line is worth exactly its price before VAT.
        /// </summary>
        static Servizio NuovoServizio(string descrizione, decimal prezzo) =>
            Aggiungi(AppManager.Servizi, new Servizio { Codice = descrizione.ToUpper(), Descrizione = descrizione, UM = "n.", Quanto = 1, Prezzo = prezzo, CodiceIVA = AppManager.CodiciIVA.Items.First(o => o.Codice == "22") });

        /// <summary>
        /// Reads the whole list through the data store's GetItemsAsyncDirect and blocks with
        /// Ui.Wait, so assertions see the stored copy and not the view model's Items.
        /// </summary>
        static List<T> SulServer<T>(ViewModels.ItemsViewModel<T> store) where T : Item => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null));

        [Fact]
        public void Il_preventivo_con_due_servizi_condizioni_e_rate_si_numera_si_salva_e_diventa_un_contratto_con_le_sue_righe()
        {
            // Checks the full quote flow: numbering, lines, totals, conditions, planned payments,
            // saving, and turning the quote into a contract only once.
            Avvia();
            int anno = DateTime.Today.Year;
            var cliente = NuovoCliente("Hotel Aurora");
            var consulenza = NuovoServizio("Consulenza", 100);
            // The number is set 40 above the next free one so the seeded quotes clearly decide the
            // next number.
            int ultimo = AppManager.Preventivi.GetNextNumeroDocumento(anno) + 40;
            // Numero ultimo in the current year must make the new quote ultimo + 1.
            Aggiungi(AppManager.Preventivi, new PreventivoServizi { Numero = ultimo, Data = new DateTime(anno, 1, 5), Cliente = new Cliente { Nome = "Altro" } });
            // A higher number dated in the previous year must not count toward this year's
            // numbering, or the new quote would get ultimo + 501.
            Aggiungi(AppManager.Preventivi, new PreventivoServizi { Numero = ultimo + 500, Data = new DateTime(anno - 1, 3, 1), Cliente = new Cliente { Nome = "Altro" } });

            var lista = new PreventiviPage();
            var nav = Apri(lista);
            Tocca(lista, "Aggiungi");
            var tab = Assert.IsType<NewPreventivoTabbedPage>(nav.CurrentPage);
            var generale = Assert.IsType<NewPreventivoPage>(tab.Children[0]);
            var preventivo = generale.Item;
            // Expects the editor to number the new quote when it opens, before any save.
            Assert.Equal(ultimo + 1, preventivo.Numero);

            // cliente e servizi: uno dall'elenco, uno nuovo creato dall'elenco stesso
            Bottone(generale, "Cliente").SendClicked();
            // GetItem returns the store's own instance, which is the object the list rows hold.
            Scegli<ClientiBWPage>(nav, AppManager.Clienti.GetItem(cliente.Id));
            Bottone(generale, "Aggiungi servizio").SendClicked();
            Scegli<ServiziPage>(nav, consulenza);
            Bottone(generale, "Aggiungi servizio").SendClicked();
            var servizi = Assert.IsType<ServiziPage>(nav.CurrentPage);
            // The second service is created from inside the picker, so after saving, the test
            // waits for it in the store before picking it.
            Tocca(servizi, "Aggiungi");
            var nuovo = Assert.IsType<NewServizioPage>(nav.CurrentPage);
            Campo(nuovo, "Descrizione").Text = "Formazione";
            Campo(nuovo, "Quantità").Text = "3";
            Campo(nuovo, "Prezzo").Text = "50";
            Tocca(nuovo, "Salva");
            Ui.Until(() => AppManager.Servizi.Items.Any(o => o.Descrizione == "Formazione"));
            Scegli<ServiziPage>(nav, AppManager.Servizi.Items.First(o => o.Descrizione == "Formazione"));
            Assert.Same(tab, nav.CurrentPage);
            // Worked totals: Consulenza 1 × 100 plus Formazione 3 × 50 gives 250; 22% VAT gives
            // 55; total 305.
            Assert.Equal((250m, 55m, 305m), (preventivo.Imponibile, preventivo.IVA, preventivo.Totale));

            // condizioni e rate previste sugli stessi dati
            var condizioni = Assert.IsType<CondizioniPage>(tab.Children[1]);
            condizioni.FindByName<Editor>("condizioni_list").Text = "Validità 30 giorni\rAnticipo alla firma";
            var rate = Assert.IsType<NewPagamentiPage>(tab.Children[2]);
            Tocca(rate, "Aggiungi");
            var voce = Assert.IsType<VociPagamentoPage>(nav.CurrentPage);
            Campo(voce, "Descrizione").Text = "Anticipo";
            // The planned payment of 105 does not have to match the total; the test only checks
            // that it is stored.
            Campo(voce, "Importo").Text = "105";
            Tocca(voce, "Salva");
            Assert.Equal(new[] { "Anticipo" }, preventivo.PagamentiPrevisti.Select(o => o.Cosa));

            // Saving from the first tab must close the whole tabbed editor and return to the list.
            Tocca(generale, "Salva");
            Assert.Same(lista, nav.CurrentPage);
            Ui.Until(() => AppManager.Preventivi.GetItem(preventivo.Id) != null);
            // Checks the stored copy, not the editor's object, for number, client, total,
            // conditions and payment.
            var salvato = SulServer(AppManager.Preventivi).Single(o => o.Id == preventivo.Id);
            Assert.Equal((ultimo + 1, cliente.Id, 305m), (salvato.Numero, salvato.Cliente.Id, salvato.Totale));
            Assert.Equal(new[] { "Validità 30 giorni", "Anticipo alla firma" }, salvato.Condizioni);
            Assert.Equal(105m, salvato.PagamentiPrevisti.Single().Importo);
            // Raising Appearing makes the list reload so the new quote shows up among its rows.
            lista.SendAppearing();
            Assert.Contains(lista.FindByName<ListView>("ItemsListView").Items.OfType<PreventivoServizi>(), o => o.Id == preventivo.Id);

            // riaperto dalla lista, diventa un contratto con le sue righe; una seconda volta no
            lista.FindByName<ListView>("ItemsListView").TapItem(AppManager.Preventivi.GetItem(preventivo.Id));
            var riaperto = Assert.IsType<NewPreventivoPage>(Assert.IsType<NewPreventivoTabbedPage>(nav.CurrentPage).Children[0]);
            Assert.Equal(preventivo.Id, riaperto.Item.Id);
            // The reopened quote shows the client name in a read-only Entry.
            Assert.Equal("Hotel Aurora", Vista<Entry>(riaperto, e => e.IsReadOnly).Text);
            Tocca(riaperto, "Contratto");
            var contrattoTab = Assert.IsType<NewContrattoTabbedPage>(nav.CurrentPage);
            var contratto = Assert.IsType<NewContrattoPage>(contrattoTab.Children[0]).Item;
            // The contract keeps the quote Id in RiferimentoPreventivo and copies the client and
            // the 305 total.
            Assert.Equal((preventivo.Id, cliente.Id, 305m), (contratto.RiferimentoPreventivo, contratto.Cliente.Id, contratto.Totale));
            // The descriptions are sorted because the test does not depend on the order of the
            // copied lines.
            Assert.Equal(new[] { "Consulenza", "Formazione" }, contratto.Servizi.Select(o => o.Descrizione).OrderBy(o => o));
            Tocca(contrattoTab.Children[0], "Salva");
            Ui.Until(() => AppManager.Contratti.GetItem(contratto.Id) != null);
            Assert.Equal(2, SulServer(AppManager.Contratti).Single(o => o.Id == contratto.Id).Servizi.Count);
            // The log is cleared so that only dialogs from the second attempt are checked.
            Dialogs.Log.Clear();
            Tocca(riaperto, "Contratto");
            // A second Contratto tap on the same quote raises a dialog titled "Creazione
            // contratto". The test checks only that the dialog appears.
            Assert.Contains(Dialogs.Log, r => r.Title == "Creazione contratto");
        }

        [Fact]
        public void Il_contratto_si_elenca_le_sue_rate_si_aggiungono_e_fatturano_le_condizioni_restano_sul_contratto_e_la_lista_si_esporta()
        {
            // Checks the contract list, its planned payments, invoicing one of them, conditions
            // saved on the contract, and the CSV export.
            Avvia();
            var esportatore = new Esportatore();
            DependencyService.RegisterSingleton<IFileExporter>(esportatore);
            var cliente = NuovoCliente("Palestra Sole");
            // A 10% code is needed for the second line so the invoice below has to split across
            // two VAT rates.
            if (!AppManager.CodiciIVA.Items.Any(o => o.Codice == "10"))
                Aggiungi(AppManager.CodiciIVA, new CodiceIVA { Codice = "10", PercentualeIVA = 10, Descrizione = "10%" });
            // The contract is seeded directly in the store, already signed, with two lines and one
            // planned payment.
            var contratto = new Contratto { Numero = 9, Data = DateTime.Today, DataScadenza = DateTime.Today.AddYears(1), Cliente = cliente, IsServizio = true, Stato = Stato.Firmato };
            contratto.Servizi.Add(new Servizio { Id = Guid.NewGuid().ToString(), Codice = "MAN", Descrizione = "Manutenzione", Quanto = 1, Prezzo = 100, CodiceIVA = AppManager.CodiciIVA.Items.First(o => o.Codice == "22") });
            contratto.Servizi.Add(new Servizio { Id = Guid.NewGuid().ToString(), Codice = "COR", Descrizione = "Corso", Quanto = 1, Prezzo = 150, CodiceIVA = AppManager.CodiciIVA.Items.First(o => o.Codice == "10") });
            // Acconto of 87 is later invoiced. It is below the 287 total so the proposed next
            // payment is not zero.
            contratto.PagamentiPrevisti.Add(new VocePagamento { Id = Guid.NewGuid().ToString(), Cosa = "Acconto", Importo = 87 });
            Aggiungi(AppManager.Contratti, contratto);

            var lista = new ContrattiPage();
            var nav = Apri(lista);
            var righe = lista.FindByName<ListView>("ItemsListView");
            Assert.Contains(righe.Items.OfType<Contratto>(), o => o.Id == contratto.Id);
            righe.TapItem(AppManager.Contratti.GetItem(contratto.Id));
            var tab = Assert.IsType<NewContrattoTabbedPage>(nav.CurrentPage);
            Assert.Equal(Stato.Firmato, ((NewContrattoPage)tab.Children[0]).Item.Stato);

            // la nuova rata propone quanto manca al totale
            var rate = Assert.IsType<PagamentiContrattoPage>(tab.Children[1]);
            Tocca(rate, "Aggiungi");
            var voce = Assert.IsType<VociPagamentoPage>(nav.CurrentPage);
            // The new payment proposes what is still missing: total 287 (250 + 22 + 15 VAT) minus
            // the 87 deposit gives 200.
            Assert.Equal(200m, voce.Item.Importo);
            Campo(voce, "Descrizione").Text = "Saldo";
            Tocca(voce, "Salva");
            var elenco = rate.FindByName<ListView>("PagamentiListView");
            // After saving, the list holds the deposit and the new "Saldo".
            Assert.Equal(2, elenco.Items.Count());

            // le condizioni si salvano sul contratto, non tra i preventivi
            var condizioni = Assert.IsType<CondizioniPage>(tab.Children[2]);
            condizioni.FindByName<Editor>("condizioni_list").Text = "Rinnovo tacito";
            // Saving from the conditions tab must update the contract record.
            Tocca(condizioni, "Salva");
            Ui.Until(() => SulServer(AppManager.Contratti).Single(o => o.Id == contratto.Id).Condizioni.Contains("Rinnovo tacito"));
            // The contract Id must not show up among the quotes, so the conditions page did not
            // save into that archive.
            Assert.Null(AppManager.Preventivi.GetItem(contratto.Id));
            Assert.Equal(2, SulServer(AppManager.Contratti).Single(o => o.Id == contratto.Id).PagamentiPrevisti.Count);

            // la rata selezionata diventa una fattura pro forma che la riferisce
            righe.TapItem(AppManager.Contratti.GetItem(contratto.Id));
            rate = Assert.IsType<PagamentiContrattoPage>(Assert.IsType<NewContrattoTabbedPage>(nav.CurrentPage).Children[1]);
            var acconto = rate.Item.PagamentiPrevisti.First(o => o.Cosa == "Acconto");
            // The row is found by the deposit's position in PagamentiPrevisti, assuming the list
            // rows follow that order. Ticking its CheckBox selects it for invoicing.
            Vista<CheckBox>(rate.FindByName<ListView>("PagamentiListView").Rows[rate.Item.PagamentiPrevisti.IndexOf(acconto)], c => true).IsChecked = true;
            Tocca(rate, "Fattura");
            var fatturaTab = Assert.IsType<NewDocUscitaBWTabbedPage>(nav.CurrentPage);
            var fattura = Assert.IsType<NewDocServiziUscitaBWPage>(fatturaTab.Children[0]).Item;
            // una riga per codice IVA, in proporzione: la fattura vale la rata
            Assert.Equal((CausaleDocumentoUscita.Fattura, cliente.Id, 75.78m, 87.00m), (fattura.Causale, fattura.Cliente.Id, fattura.Imponibile, Math.Round(fattura.Totale, 2)));
            // One line per VAT code: 100 × 87 / 287 = 30.31 at 22% and 150 × 87 / 287 = 45.47 at
            // 10%.
            Assert.Equal(new[] { (30.31m, "22"), (45.47m, "10") }, fattura.Servizi.Select(o => (o.Prezzo, o.CodiceIVA.Codice)));
            // The invoice lists the Id of the payment it bills in Riferiti.
            Assert.Equal(new[] { acconto.Id }, fattura.Riferiti);
            Tocca(fatturaTab.Children[0], "Salva");
            Ui.Until(() => AppManager.FattureProForma.GetItem(fattura.Id) != null);
            // Once invoiced, the deposit can no longer be selected for another invoice.
            Assert.False(acconto.Selezionabile);

            // esportazione CSV della lista
            Assert.Same(lista, nav.CurrentPage.Navigation.NavigationStack.First());
            Tocca(lista, "Esporta");
            // The CSV uses CRLF rows and ";" columns. The contract row is the one whose first two
            // columns are the document kind and the client name.
            var riga = esportatore.Csv.Split("\r\n").Single(o => o.StartsWith("Contratto;Palestra Sole;")).Split(';');
            // Columns 6 to 9 hold the document number wrapped in single quotes, then imponibile
            // 250, VAT 37 (22 + 15) and total 287.
            Assert.Equal(($"'{contratto.NumeroDocumento}'", 250m, 37m, 287m), (riga[6], decimal.Parse(riga[7]), decimal.Parse(riga[8]), decimal.Parse(riga[9])));
            // The fake exporter is removed so later tests get the registered services back.
            DependencyService.Reset();
        }

        [Fact]
        public void La_fattura_BW_di_servizi_e_prodotti_prende_il_numero_paga_spedisce_si_salva_si_elenca_e_scarica_il_magazzino()
        {
            // Checks a pro forma invoice with a service and a warehouse product: numbering by
            // causale, payment, shipping, planned payment, saving, search and unloading the
            // warehouse.
            Avvia();
            int anno = DateTime.Today.Year;
            var cliente = NuovoCliente("Ditta Neri");
            var servizio = NuovoServizio("Assistenza", 200);
            var iva = AppManager.CodiciIVA.Items.First(o => o.Codice == "22");
            var prodotto = Aggiungi(AppManager.MagazzinoBW, new ProdottoBW { Codice = "PC1", Descrizione = "Portatile", Matricola = "SN1", Quanto = 1, Prezzo = 800, Costo = 600, CodiceIVA = iva, DataCreazione = DateTime.Now });
            // The gap of 70 makes the seeded invoice below decide the next number.
            int ultimo = AppManager.FattureProForma.GetNextNumeroDocumento(CausaleDocumentoUscita.Fattura, anno) + 70;
            Aggiungi(AppManager.FattureProForma, new DocumentoUscita { Causale = CausaleDocumentoUscita.Fattura, Numero = ultimo, Data = new DateTime(anno, 1, 2), Cliente = new Cliente { Nome = "Altro" } });
            // A credit note with a higher number must not affect invoice numbering, so the new
            // invoice gets ultimo + 1 and not ultimo + 101.
            Aggiungi(AppManager.FattureProForma, new DocumentoUscita { Causale = CausaleDocumentoUscita.NotaCredito, Numero = ultimo + 100, Data = new DateTime(anno, 1, 2), Cliente = new Cliente { Nome = "Altro" } });
            if (!AppManager.TerminiPagamento.Items.Any(o => o.Codice == "contanti"))
                Aggiungi(AppManager.TerminiPagamento, new TerminiPagamento { Codice = "contanti", Immediato = new AtomPagamento { Day = 0, ImportoPercentuale = 100 } });
            var vettore = Aggiungi(AppManager.Vettori, new Vettore { Nome = "Corriere Rapido", Attivo = true });

            var lista = new DocUscitaBWPage(CausaleDocumentoUscita.Fattura);
            var nav = Apri(lista);
            Tocca(lista, "Aggiungi");
            var tab = Assert.IsType<NewDocUscitaBWTabbedPage>(nav.CurrentPage);
            var generale = Assert.IsType<NewDocServiziUscitaBWPage>(tab.Children[0]);
            var doc = generale.Item;
            // The list was opened for Fattura, so the new document gets that causale and its next
            // number at once.
            Assert.Equal((CausaleDocumentoUscita.Fattura, ultimo + 1), (doc.Causale, doc.Numero));

            // cliente, un servizio e un prodotto del magazzino
            Bottone(generale, "Cliente").SendClicked();
            Scegli<ClientiBWPage>(nav, AppManager.Clienti.GetItem(cliente.Id));
            Bottone(generale, "Aggiungi servizio").SendClicked();
            Scegli<ServiziPage>(nav, servizio);
            Bottone(generale, "Prodotti").SendClicked();
            Scegli<MagazzinoBWPage>(nav, AppManager.MagazzinoBW.GetItem(prodotto.Id));
            Assert.Same(tab, nav.CurrentPage);
            // Picking from MagazzinoBW adds the product to ListaProdotti as well as to the lines.
            Assert.Equal(new[] { prodotto.Id }, doc.ListaProdotti.Select(o => o.Id));
            // Service 200 plus product 800 gives 1000, 22% VAT gives 220, total 1220.
            Assert.Equal((1000m, 220m, 1220m), (doc.Imponibile, doc.IVA, doc.Totale));
            // un prodotto tolto dalle righe non si scarica
            var tolto = Aggiungi(AppManager.MagazzinoBW, new ProdottoBW { Codice = "PC2", Descrizione = "Tablet", Matricola = "SN2", Quanto = 1, Prezzo = 300, Costo = 200, CodiceIVA = iva, DataCreazione = DateTime.Now });
            Bottone(generale, "Prodotti").SendClicked();
            Scegli<MagazzinoBWPage>(nav, AppManager.MagazzinoBW.GetItem(tolto.Id));
            var righe = generale.FindByName<ListView>("ServiziListView");
            // The row is found by the tablet's index among the ServiziListView items; deleting it
            // there must also drop it from ListaProdotti.
            Accetta(() => Bottone(righe.Rows[righe.Items.Cast<Servizio>().ToList().FindIndex(o => o.Id == tolto.Id)], "Elimina").SendClicked());
            Assert.Equal(new[] { prodotto.Id }, doc.ListaProdotti.Select(o => o.Id));

            // pagamento in contanti saldato
            var pagamenti = Assert.IsType<NewDocUscitaPagamentiBWPage>(tab.Children[1]);
            Bottone(pagamenti, "...").SendClicked();
            Scegli<TerminiPagamentoPage>(nav, AppManager.TerminiPagamento.Items.First(o => o.Codice == "contanti"));
            // Toggling the first payment row's switch marks the immediate payment as paid for the
            // full 1220 total.
            Vista<Switch>(pagamenti.FindByName<ListView>("PagamentiListView").Rows[0], s => true).SendToggle();
            Assert.Equal(1220m, doc.Pagamenti.Immediato.Importo);

            // spedizione con vettore alla sede del cliente
            var spedizione = Assert.IsType<NewDocUscitaSpedizioneBWPage>(tab.Children[2]);
            // The picker index is taken to equal the Trasporto enum value.
            Vista<Picker>(spedizione, p => p.Title == "Trasporto").SendSelect((int)Trasporto.Vettore);
            Bottone(spedizione, "Indirizzo").SendClicked();
            Scegli<IndirizziPage>(nav, AppManager.Clienti.GetItem(cliente.Id).IndirizziSpedizione[0]);
            Bottone(spedizione, "Vettore").SendClicked();
            Scegli<VettoriPage>(nav, AppManager.Vettori.GetItem(vettore.Id));

            // rata prevista: propone il totale da incassare; sotto la lista il pagato e il residuo
            var rate = Assert.IsType<PagmentiUscitaPage>(tab.Children[3]);
            // The payments tab is made current before its toolbar item is activated.
            tab.CurrentPage = rate;
            rate.FindByName<ToolbarItem>("aggiungi").Activate();
            var voce = Assert.IsType<VociPagamentoPage>(nav.CurrentPage);
            // The new planned payment proposes the whole 1220, since nothing is planned yet.
            Assert.Equal(1220m, voce.Item.Importo);
            Campo(voce, "Descrizione").Text = "Saldo";
            Campo(voce, "Importo").Text = "1000";
            Tocca(voce, "Salva");
            Assert.Single(rate.FindByName<ListView>("PagamentiListView").Items);
            // The labels next to "Annulla" show paid 1000, total 1220 and remaining 220 (1220 −
            // 1000), formatted "n2". The "/" separator and the "Residuo" caption are left out.
            Assert.Equal(new[] { 1000m, 1220m, 220m }.Select(o => o.ToString("n2")), Bottone(rate, "Annulla").Parent.Descendants().OfType<Label>().Select(l => l.Text).Where(t => t != "/" && t != "Residuo"));

            // Saving from the last tab also closes the tabbed editor.
            Tocca(spedizione, "Salva");
            Assert.Same(lista, nav.CurrentPage);
            // Both conditions are awaited because the invoice and the product moving into Storico
            // may be stored at different times.
            Ui.Until(() => AppManager.FattureProForma.GetItem(doc.Id) != null && AppManager.MagazzinoBW.Storico.GetItem(prodotto.Id) != null);
            var salvata = SulServer(AppManager.FattureProForma).Single(o => o.Id == doc.Id);
            Assert.Equal((ultimo + 1, cliente.Id, 1220m, 1220m), (salvata.Numero, salvata.Cliente.Id, salvata.Totale, salvata.Pagamenti.Immediato.Importo));
            Assert.Equal((Trasporto.Vettore, vettore.Id, "Via Verdi 3"), (salvata.DatiSpedizione.Trasporto, salvata.DatiSpedizione.Vettore.Id, salvata.DatiSpedizione.Spedizione.Indirizzo));
            Assert.Equal("Saldo", salvata.PagamentiPrevisti.Single().Cosa);
            // The sold product leaves the live warehouse and moves to Storico, while the removed
            // tablet stays available.
            Assert.DoesNotContain(SulServer(AppManager.MagazzinoBW), o => o.Id == prodotto.Id);
            Assert.Contains(SulServer(AppManager.MagazzinoBW.Storico), o => o.Id == prodotto.Id);
            Assert.Contains(SulServer(AppManager.MagazzinoBW), o => o.Id == tolto.Id);
            // Lower-case "neri" must still find "Ditta Neri". The list opened for Fattura must not
            // show the credit note.
            lista.FindByName<SearchBar>("searchbar1").Text = "neri";
            Assert.Contains(lista.FindByName<ListView>("ItemsListView").Items.OfType<DocumentoUscita>(), o => o.Id == doc.Id);
            Assert.DoesNotContain(lista.FindByName<ListView>("ItemsListView").Items.OfType<DocumentoUscita>(), o => o.Causale == CausaleDocumentoUscita.NotaCredito);
        }

        [Fact]
        public void Il_documento_BW_nuovo_prende_il_numero_della_causale_scelta()
        {
            // Checks that a document created from the all-causali list gets the number of the
            // causale chosen in the editor.
            Avvia();
            var cliente = NuovoCliente("Hotel Laguna");
            var servizio = NuovoServizio("Sopralluogo", 80);
            // Read before the loop. The first save must use this number and the second the next
            // one.
            int prossima = AppManager.FattureProForma.GetNextNumeroDocumento(CausaleDocumentoUscita.Fattura, DateTime.Today.Year);
            var lista = new DocUscitaBWPage(CausaleDocumentoUscita.Tutti);
            var nav = Apri(lista);
            foreach (var numero in new[] { prossima, prossima + 1 })
            {
                Tocca(lista, "Aggiungi");
                var generale = Assert.IsType<NewDocServiziUscitaBWPage>(Assert.IsType<NewDocUscitaBWTabbedPage>(nav.CurrentPage).Children[0]);
                // With CausaleDocumentoUscita.Tutti the new document starts as DDT.
                Assert.Equal(CausaleDocumentoUscita.DDT, generale.Item.Causale);
                Vista<Picker>(generale, p => p.Title == "Causale").SendSelect((int)CausaleDocumentoUscita.Fattura);
                // Choosing Fattura renumbers the document and changes the page title to "Fattura
                // Pro Forma".
                Assert.Equal((numero, "Fattura Pro Forma"), (generale.Item.Numero, generale.Title));
                Bottone(generale, "Cliente").SendClicked();
                Scegli<ClientiBWPage>(nav, AppManager.Clienti.GetItem(cliente.Id));
                Bottone(generale, "Aggiungi servizio").SendClicked();
                Scegli<ServiziPage>(nav, servizio);
                Tocca(generale, "Salva");
                // The Id is copied into a local so the wait lambda does not depend on generale
                // after the loop moves on.
                var id = generale.Item.Id;
                // Saving a Fattura also creates an entry in FattureCModel linked by
                // IdFatturaAssociata. The wait covers both stores.
                Ui.Until(() => AppManager.FattureProForma.GetItem(id) != null && AppManager.FattureCModel.Items.Any(o => o.IdFatturaAssociata == id));
                // The linked entry must carry the same number as the pro forma invoice.
                Assert.Equal(numero, AppManager.FattureCModel.Items.Single(o => o.IdFatturaAssociata == id).Numero);
            }
        }

        [Fact]
        public void Preventivo_contratto_e_fattura_si_aprono_si_stampano_e_si_eliminano_dalla_loro_riga()
        {
            // Checks open, print and delete from the row buttons of the three list pages, driven
            // by one loop.
            Avvia();
            var stampante = new Stampante();
            // The row Stampa button prints into this fake, which records the item.
            DependencyService.RegisterSingleton<IStampa>(stampante);
            var cliente = NuovoCliente("Studio Viola");
            // Fixed numbers are used because numbering is not under test here.
            var preventivo = Aggiungi(AppManager.Preventivi, new PreventivoServizi { Numero = 70, Data = DateTime.Today, Cliente = cliente });
            var contratto = Aggiungi(AppManager.Contratti, new Contratto { Numero = 71, Data = DateTime.Today, Cliente = cliente });
            var fattura = Aggiungi(AppManager.FattureProForma, new DocumentoUscita { Causale = CausaleDocumentoUscita.Fattura, Numero = 72, Data = DateTime.Today, Cliente = cliente });
            // Each tuple holds a list page, the item expected in its rows, and a check that is
            // true once that item is gone from its store.
            var righe = new (Page, Item, Func<bool>)[]
            {
                (new PreventiviPage(), preventivo, () => AppManager.Preventivi.GetItem(preventivo.Id) == null),
                (new ContrattiPage(), contratto, () => AppManager.Contratti.GetItem(contratto.Id) == null),
                (new DocUscitaBWPage(CausaleDocumentoUscita.Tutti), fattura, () => AppManager.FattureProForma.GetItem(fattura.Id) == null)
            };
            foreach (var (lista, item, eliminato) in righe)
            {
                var nav = Apri(lista);
                var elenco = lista.FindByName<ListView>("ItemsListView");
                // The row is looked up again on every call, because coming back from the editor or
                // printing can rebuild the rows.
                Cell Riga() => elenco.Rows[elenco.Items.Cast<Item>().ToList().FindIndex(o => o.Id == item.Id)];
                Bottone(Riga(), "Modifica").SendClicked();
                // Modifica must open a tabbed editor; it is popped straight away to return to the
                // list.
                Assert.IsAssignableFrom<TabbedPage>(nav.CurrentPage);
                Ui.Wait(nav.PopAsync());
                Bottone(Riga(), "Stampa").SendClicked();
                // Waits on Stampato because printing may finish after the click returns.
                Ui.Until(() => stampante.Stampato?.Id == item.Id);
                // The delete click is run inside Accetta.
                Accetta(() => Bottone(Riga(), "Elimina").SendClicked());
                Ui.Until(eliminato);
            }
            // The fake printer is removed so later tests get the registered printing service back.
            DependencyService.Reset();
        }

        [Fact]
        public void Gli_editor_dei_documenti_BW_rifiutano_il_documento_senza_cliente_o_senza_servizi()
        {
            // Checks that the quote, contract and BW document editors refuse to save without a
            // client and then without services.
            Avvia();
            var cliente = NuovoCliente("Bar Centrale");
            var editori = new Page[] { new NewPreventivoPage(), new NewContrattoPage(), new NewDocServiziUscitaBWPage() };
            foreach (var editor in editori)
            {
                // A blank ContentPage is the root so each editor sits directly on the stack,
                // without a list page.
                var nav = Apri(new ContentPage());
                // The push is not awaited; the following steps expect the editor to be the current
                // page.
                nav.PushAsync(editor);
                Dialogs.Log.Clear();
                Tocca(editor, "Salva");
                // The first refusal is about the missing client.
                Assert.Equal("Inserire il cliente", Dialogs.Log.Last().Message);
                Bottone(editor, "Cliente").SendClicked();
                Scegli<ClientiBWPage>(nav, AppManager.Clienti.GetItem(cliente.Id));
                Tocca(editor, "Salva");
                // With a client but no lines the message changes, and the editor stays open.
                Assert.Equal("Inserire almeno un servizio", Dialogs.Log.Last().Message);
                Assert.Same(editor, nav.CurrentPage);
            }
            // No editor may have stored its item in its archive after the refused saves.
            Assert.Null(AppManager.Preventivi.GetItem(((NewPreventivoPage)editori[0]).Item.Id));
            Assert.Null(AppManager.Contratti.GetItem(((NewContrattoPage)editori[1]).Item.Id));
            Assert.Null(AppManager.FattureProForma.GetItem(((NewDocServiziUscitaBWPage)editori[2]).Item.Id));
        }

        [Fact]
        public void L_appuntamento_con_cliente_fornitore_e_partner_si_salva_appare_nel_mese_si_modifica_e_si_elimina()
        {
            // Checks an appointment with client, supplier and partner through save, month list,
            // edit and delete.
            Avvia();
            var cliente = NuovoCliente("Agenzia Blu");
            var fornitore = Aggiungi(AppManager.Fornitori, new Fornitore { Nome = "Forniture Gialle", Attivo = true });
            var partner = Aggiungi(AppManager.Partners, new Partner { Nome = "Studio Rosa" });

            var lista = new AppuntamentiPage();
            var nav = Apri(lista);
            Tocca(lista, "Aggiungi");
            var editor = Assert.IsType<NewAppuntamentoPage>(nav.CurrentPage);
            var appuntamento = editor.Item;
            Campo(editor, "Oggetto").Text = "Visita in sede";
            editor.FindByName<DatePicker>("startdata").SendDate(DateTime.Today);
            editor.FindByName<TimePicker>("starttime").SendTime(new TimeSpan(10, 0, 0));
            editor.FindByName<DatePicker>("enddata").SendDate(DateTime.Today);
            editor.FindByName<TimePicker>("endtime").SendTime(new TimeSpan(11, 30, 0));
            Bottone(editor, "Cliente").SendClicked();
            // The appointment editor picks from ClientiPage, not ClientiBWPage as the BW editors
            // do.
            Scegli<ClientiPage>(nav, AppManager.Clienti.GetItem(cliente.Id));
            Bottone(editor, "Fornitore").SendClicked();
            Scegli<FornitoriPage>(nav, AppManager.Fornitori.GetItem(fornitore.Id));
            Bottone(editor, "Partner").SendClicked();
            Scegli<PartnersPage>(nav, AppManager.Partners.GetItem(partner.Id));
            Assert.Same(editor, nav.CurrentPage);
            // After picking, the editor shows the client name in a Label.
            Assert.Equal("Agenzia Blu", Vista<Label>(editor, l => l.Text == "Agenzia Blu").Text);
            Tocca(editor, "Salva");
            Ui.Until(() => AppManager.Appuntamenti.GetItem(appuntamento.Id) != null);
            var salvato = SulServer(AppManager.Appuntamenti).Single(o => o.Id == appuntamento.Id);
            Assert.Equal((DateTime.Today.AddHours(10), DateTime.Today.AddHours(11.5), "Visita in sede"), (salvato.ScheduleAppointment.StartTime, salvato.ScheduleAppointment.EndTime, salvato.ScheduleAppointment.Subject));
            // The appointment stores the Ids of client, supplier and partner, not the objects.
            Assert.Equal((cliente.Id, fornitore.Id, partner.Id), (salvato.Cliente, salvato.Fornitore, salvato.Partner));

            // la lista del mese si ricarica scegliendo le date
            var righe = lista.FindByName<ListView>("ItemsListView");
            // Moving the start date back one day reloads the list so today's appointment is
            // included.
            lista.FindByName<DatePicker>("datadal").SendDate(DateTime.Today.AddDays(-1));
            // The row index is kept and reused for Modifica and Elimina below, so the rows must
            // keep their order after the edit.
            int i = righe.Items.ToList().FindIndex(o => ((Appuntamento)o).Id == appuntamento.Id);
            Assert.True(i >= 0);
            Assert.Contains(righe.Rows[i].Descendants().OfType<Label>(), l => l.Text == "Agenzia Blu");

            Bottone(righe.Rows[i], "Modifica").SendClicked();
            editor = Assert.IsType<NewAppuntamentoPage>(nav.CurrentPage);
            // The "X" button clears the linked client. The first such button is taken to be the
            // client's.
            editor.Descendants().OfType<Button>().First(b => b.Text == "X").SendClicked();
            Tocca(editor, "Salva");
            // After saving, the stored appointment must have a null Cliente.
            Ui.Until(() => SulServer(AppManager.Appuntamenti).Single(o => o.Id == appuntamento.Id).Cliente == null);

            Accetta(() => Bottone(righe.Rows[i], "Elimina").SendClicked());
            Ui.Until(() => AppManager.Appuntamenti.GetItem(appuntamento.Id) == null);
            // After deletion the appointment must be gone from both the store and the data store.
            Assert.DoesNotContain(SulServer(AppManager.Appuntamenti), o => o.Id == appuntamento.Id);
        }
    }
}
