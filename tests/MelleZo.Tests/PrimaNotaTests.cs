/*
 * xUnit tests drive the prima nota and scadenziario pages headlessly through the Ui helpers: they
 * tap buttons, fill fields, pick items and poll with Until. Each test calls Ui.Start and then
 * Avvia, which boots the app as an administrative workstation, waits for every store the pages
 * read and pushes the page under test. Test data is created either by MessagingCenter messages
 * (Salva) or through Pagamenti.SalvaPagamento (Registra), and each save is awaited by polling
 * until the item gets a positive NumCode. Assertions compare the page's items and totals with what
 * the store returns directly (SulServer).
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    // Prima nota (movimenti di conto, spostamenti tra conti, differiti, report giornaliero) e pagamenti (scadenziario, sospesi)
    [Collection("App")]
    public class PrimaNotaTests
    {
        // Il programma parte come all'avvio; poi la pagina, costruita sugli archivi caricati, è aperta sopra una radice
        static NavigationPage Avvia(Func<Page> pagina)
        {
            AppManager.Postazione = TipoPostazione.Amministrativa;
            StoreTests.AvviaApp();
            // The page is built only after these loads complete, so it starts from fully loaded
            // archives.
            Ui.Until(() => AppManager.Clienti.LoadComplete && AppManager.Fornitori.LoadComplete && AppManager.Conti.LoadComplete
                && AppManager.DDTUscita.LoadComplete && AppManager.DDTIngresso.LoadComplete && AppManager.Pagamenti.LoadComplete
                && AppManager.PrimaNota.LoadComplete);
            // The page is pushed over an empty root, so a page that closes itself after saving
            // leaves the root as CurrentPage. The first test checks this after the transfer.
            var nav = new NavigationPage(new ContentPage());
            nav.SendAppearing();
            // The page comes from a factory, so it is built only now. The last test relies on this
            // to create an account before SpostaSoldiPage fills its pickers.
            nav.PushAsync(pagina());
            return nav;
        }

        static void Scegli(Page page, string titolo, string voce)
        {
            var picker = Vista<Picker>(page, p => p.Title == titolo);
            // The item is selected by the index of its visible text in the picker.
            picker.SendSelect(picker.Items.IndexOf(voce));
        }

        /// <summary>
        /// The button is looked up by its text only inside the row at index riga, so every row can
        /// have its own Conferma, Paga or Annulla.
        /// </summary>
        static void Bottone(ListView lista, int riga, string testo) => Vista<Button>(lista.Rows[riga], b => b.Text == testo).SendClicked();

        // Il periodo scelto sui due DatePicker della pagina, attendendo ogni ricarica
        static void Periodo(Page page, DateTime dal, DateTime al)
        {
            // Each date change starts a reload. Waiting for the indicator before each change and
            // once after the last keeps one read at a time and leaves the final items in place for
            // the assertions. A page with no "indicatore" element is not waited on.
            var indicatore = page.FindByName<ActivityIndicator>("indicatore");
            foreach (var (nome, data) in new[] { ("datala", al), ("datadal", dal) })
            {
                Ui.Until(() => indicatore == null || !indicatore.IsRunning);
                page.FindByName<DatePicker>(nome).SendDate(data);
            }
            Ui.Until(() => indicatore == null || !indicatore.IsRunning);
        }

        /// <summary>
        /// This reads through the store's DataStore instead of its local Items, so it shows what
        /// was actually persisted.
        /// </summary>
        static List<T> SulServer<T>(ViewModels.ItemsViewModel<T> store) where T : Item => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null));

        static T Salva<T>(T item, string messaggio) where T : Item
        {
            // An Id is given before sending, so the caller can find the saved item afterwards. The
            // message name picks the store handler.
            if (item.Id == null) item.Id = Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        /// <summary>
        /// Accounts are reused by description because tests in this class share the app's stores,
        /// so repeated runs do not pile up duplicates. Codice is the description in uppercase.
        /// </summary>
        static Conto NuovoConto(string descrizione) => AppManager.Conti.Items.FirstOrDefault(o => o.Descrizione == descrizione)
            ?? Salva(new Conto { Codice = descrizione.ToUpper(), Descrizione = descrizione }, "AddConto");

        /// <summary>
        /// A single service line at quantity 1 and 22%, so a document's total is prezzo × 1.22. For
        /// example, 100 gives 122 and 50 gives 61, the amounts asserted below.
        /// </summary>
        static Servizio Riga(decimal prezzo) => new Servizio { CodiceIVA = new CodiceIVA { Codice = "22", PercentualeIVA = 22 }, Prezzo = prezzo, Quanto = 1 };

        static DocumentoUscita Vendita(Fornitore cliente, decimal prezzo, DateTime data, CausaleDocumentoUscita causale = CausaleDocumentoUscita.Fattura, TerminiPagamento rate = null)
        {
            var doc = new DocumentoUscita { IsServizio = true, Causale = causale, Data = data, Cliente = cliente, Pagamenti = rate };
            doc.Servizi.Add(Riga(prezzo));
            return Salva(doc, "AddDocUscita");
        }

        static DocumentoIngresso Acquisto(Fornitore fornitore, decimal prezzo, DateTime data, TerminiPagamento rate = null)
        {
            var doc = new DocumentoIngresso { IsServizio = true, Causale = CausaleDocumentoIngresso.FatturaAcquisto, Data = data, Fornitore = fornitore, Pagamenti = rate };
            doc.Servizi.Add(Riga(prezzo));
            return Salva(doc, "AddDocIngresso");
        }

        static Pagamento Registra(Fornitore soggetto, bool incasso, DocumentoBase doc, decimal importo, DateTime data, Conto conto, CausaleDocumenti causale)
        {
            var pag = new Pagamento { Id = Guid.NewGuid().ToString(), Fornitore = soggetto, IsIncasso = incasso, Data = data, Importo = importo, IdConto = conto.Id, CausaleDocumenti = causale, Causale = "Registrato" };
            // The payment covers one document and owes that document's whole Totale.
            pag.Documenti.Add(new PagamentoDocumento { IdDocumento = doc.Id, IdFornitore = soggetto.Id, ImportoDovuto = doc.Totale });
            AppManager.Pagamenti.SalvaPagamento(pag, true);
            // Both the server number and the local store are waited on, so pages that read
            // Pagamenti already see this payment.
            Ui.Until(() => pag.NumCode > 0 && AppManager.Pagamenti.GetItem(pag.Id) != null);
            return pag;
        }

        [Fact]
        public void La_prima_nota_mostra_i_movimenti_e_il_saldo_del_periodo_ne_registra_uno_nuovo_e_sposta_soldi_tra_due_conti()
        {
            Ui.Start();
            var giorno = new DateTime(2031, 3, 10);
            var nav = Avvia(() => new PrimaNotaTabbedPage());
            var hub = (PrimaNotaTabbedPage)nav.CurrentPage;
            var cassa = NuovoConto("Cassa PN");
            var banca = NuovoConto("Banca PN");
            // The later Children[i] casts depend on this tab order: 0 prima nota, 1 and 2 the two
            // deferred lists (incassi, then pagamenti), 3 transfer, 4 daily report.
            Assert.Equal(new[] { typeof(PrimaNotaPage), typeof(PagamentiDifferitiPage), typeof(PagamentiDifferitiPage), typeof(SpostaSoldiPage), typeof(ReportGiornalieroPage) },
                hub.Children.Select(o => o.GetType()));
            var prima = (PrimaNotaPage)hub.Children[0];
            Periodo(prima, giorno, giorno);
            Assert.Empty(prima.Items);

            Tocca(prima, "Nuovo");
            var nota = Assert.IsType<NewNotaPage>(nav.CurrentPage);
            Vista<DatePicker>(nota, d => true).SendDate(giorno);
            Scegli(nota, "Conto", "Cassa PN");
            Campo(nota, "Causale").Text = "Fondo cassa";
            // A 500 credit (Avere) with no debit gives a balance of 500. The balance is Avere −
            // Dare, as checked in the loop below.
            Campo(nota, "Avere").Text = "500";
            Tocca(nota, "Salva");
            Assert.Same(hub, nav.CurrentPage);
            // The test waits for the store before Aggiorna, so the reload includes the new entry.
            Ui.Until(() => AppManager.PrimaNota.GetItem(nota.Item.Id) != null);
            Tocca(prima, "Aggiorna");
            Assert.Equal(("Fondo cassa", 500m), prima.Items.Select(o => (o.Causale, o.Avere)).Single());
            Assert.Equal(500m, prima.Saldo);

            // Versamento in banca: prelievo dalla cassa e versamento sulla banca
            var sposta = (SpostaSoldiPage)hub.Children[3];
            hub.CurrentPage = sposta;
            Vista<DatePicker>(sposta, d => true).SendDate(giorno);
            Scegli(sposta, "Conto", "Cassa PN");
            Scegli(sposta, "Conto destinazione", "Banca PN");
            Campo(sposta, "Importo").Text = "200";
            Tocca(sposta, "Salva");
            // After a transfer the hub closes itself, because here it sits over the root. The next
            // test covers the case where the hub is the root.
            Assert.Same(nav.RootPage, nav.CurrentPage);
            // No causale was typed, so the transfer writes two movements with "Versamento Banca".
            // The day then has three local movements: the fund plus that pair.
            Ui.Until(() => SulServer(AppManager.PrimaNota).Count(o => o.Data == giorno && o.Causale == "Versamento Banca") == 2
                && AppManager.PrimaNota.Items.Count(o => o.Data == giorno) == 3);

            // The bank receives 200 as Avere. The cash account keeps its 500 Avere and shows the
            // 200 withdrawal as Dare, for a balance of 300.
            foreach (var (conto, dare, avere) in new[] { (banca, 0m, 200m), (cassa, 200m, 500m) })
            {
                // The constructor with an account limits the movements to that account.
                var page = new PrimaNotaPage(conto);
                nav.PushAsync(page);
                Periodo(page, giorno, giorno);
                Assert.Equal((dare, avere, avere - dare), (page.Dare, page.Avere, page.Saldo));
                Assert.Equal(page.Saldo, page.Items.Last().Saldo); // il saldo progressivo dell'ultima riga è quello del periodo
            }
            // Senza le uscite, in cassa resta il solo fondo
            var cassaPage = (PrimaNotaPage)nav.CurrentPage;
            // The cash page was pushed last, so it is current here. Hiding outflows drops the 200
            // Dare row and leaves only the fund.
            cassaPage.FindByName<Switch>("uscite_switch").SendToggle();
            Assert.Equal(500m, cassaPage.Items.Single().Avere);
        }

        [Fact]
        public void Due_spostamenti_nella_stessa_visita_sono_due_coppie_di_movimenti_e_rimuoverne_uno_lascia_l_altro()
        {
            Ui.Start();
            var giorno = new DateTime(2031, 4, 2);
            // A blank page is enough here, because Avvia is used only to boot the app and wait for
            // its stores.
            Avvia(() => new ContentPage());
            // l'hub come lo apre il menu: radice della navigazione, che Salva non chiude
            var hub = new PrimaNotaTabbedPage();
            var nav = new NavigationPage(hub);
            nav.SendAppearing();
            NuovoConto("Cassa PN");
            NuovoConto("Banca PN");
            var sposta = (SpostaSoldiPage)hub.Children[3];
            hub.CurrentPage = sposta;
            // Both transfers are entered in full on the same page instance, one after the other.
            foreach (var (causale, importo) in new[] { ("Giroconto A", "100"), ("Giroconto B", "30") })
            {
                Vista<DatePicker>(sposta, d => true).SendDate(giorno);
                Campo(sposta, "Causale").Text = causale;
                Scegli(sposta, "Conto", "Cassa PN");
                Scegli(sposta, "Conto destinazione", "Banca PN");
                Campo(sposta, "Importo").Text = importo;
                Tocca(sposta, "Salva");
            }
            // Sorting by causale and then by Avere gives the fixed order that the final assertion
            // compares against.
            List<(string, decimal, decimal)> Movimenti() => SulServer(AppManager.PrimaNota).Where(o => o.Data == giorno)
                .OrderBy(o => o.Causale).ThenBy(o => o.Avere).Select(o => (o.Causale, o.Dare, o.Avere)).ToList();
            Ui.Until(() => Movimenti().Count == 4);
            // Four distinct Ids prove that the second transfer wrote new movements instead of
            // overwriting the first pair.
            Assert.Equal(4, SulServer(AppManager.PrimaNota).Where(o => o.Data == giorno).Select(o => o.Id).Distinct().Count());

            // rimosso dalla prima nota il versamento in banca di B, restano i due movimenti di A
            var prima = (PrimaNotaPage)hub.Children[0];
            hub.CurrentPage = prima;
            Periodo(prima, giorno, giorno);
            // Tapping a movement opens NewNotaPage on it.
            prima.FindByName<ListView>("NoteListView").TapItem(prima.Items.Single(o => o.Causale == "Giroconto B" && o.Avere == 30));
            // The handler accepts the delete confirmation. It is reset in finally, so later
            // dialogs are cancelled again even if the tap throws.
            Dialogs.Handler = r => System.Threading.Tasks.Task.FromResult(r.Accept);
            try { Tocca(Assert.IsType<NewNotaPage>(nav.CurrentPage), "Elimina"); }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Ui.Until(() => Movimenti().Count == 3);
            // Only the bank side of B was deleted. Its cash withdrawal (Dare 30) remains, and both
            // sides of A are untouched.
            Assert.Equal(new[] { ("Giroconto A", 100m, 0m), ("Giroconto A", 0m, 100m), ("Giroconto B", 30m, 0m) }, Movimenti());
        }

        [Fact]
        public void Gli_incassi_differiti_si_confermano_e_annullano_e_il_report_giornaliero_riassume_incassi_e_non_pagati()
        {
            Ui.Start();
            var giorno = new DateTime(2019, 2, 11);
            var nav = Avvia(() => new PrimaNotaTabbedPage());
            var hub = (PrimaNotaTabbedPage)nav.CurrentPage;
            var cassa = NuovoConto("Cassa PN");
            var cliente = Salva(new Cliente { Nome = "Bottega Differita" }, "AddCliente");
            var fornitore = Salva(new Fornitore { Nome = "Serra Differita" }, "AddFornitore");
            // The invoice totals 100 × 1.22 = 122 and the DDT 50 × 1.22 = 61. The DDT is then paid
            // in full in cash, and the purchase totals 200 × 1.22 = 244.
            var fattura = Vendita(cliente, 100, giorno);
            var ddt = Vendita(cliente, 50, giorno, CausaleDocumentoUscita.DDT);
            Registra(cliente, true, ddt, 61, giorno, cassa, CausaleDocumenti.DDT);
            Acquisto(fornitore, 200, giorno);

            // Report del giorno: il DDT incassato in contanti, la fattura fra i non pagati
            var report = (ReportGiornalieroPage)hub.Children[4];
            hub.CurrentPage = report;
            Periodo(report, giorno, giorno);
            string Etichetta(string nome) => report.FindByName<Label>(nome).Text;
            // Cash collected on the DDT is 61, on invoices 0, for 61 in total and 61 in cash. The
            // labels are compared as strings built with the same culture and the same "c" currency
            // format.
            Assert.Equal(new[] { 61m, 0m, 61m, 61m }.Select(o => o.ToString("c")),
                new[] { "ddtlabel", "fatturelabel", "totalelabel", "contantelabel" }.Select(Etichetta));
            var nonpagati = report.FindByName<ListView>("NoteListView").Items.Cast<PrimaNotaItem>();
            // The unpaid item carries the invoice's Id and shows its 122 as Dare.
            Assert.Equal((fattura.Id, 122m), nonpagati.Select(o => (o.Id, o.Dare)).Single());
            Assert.Equal(122m.ToString("c"), Etichetta("toto"));

            // Incassi differiti: la fattura da incassare è proposta in sospeso; confermata diventa un incasso, annullata torna in sospeso
            var incassi = (PagamentiDifferitiPage)hub.Children[1];
            hub.CurrentPage = incassi;
            Periodo(incassi, giorno, giorno);
            var lista = incassi.FindByName<ListView>("NoteListView");
            // The unpaid invoice is proposed as a single pending (InSospeso) receipt for its full
            // 122.
            var proposta = Assert.Single(incassi.Items);
            Assert.Equal((true, 122m, cliente.Id, 122m), (proposta.InSospeso, proposta.Importo, proposta.Fornitore.Id, incassi.Totale));
            // Conferma saves the proposal as a payment with the same Id, which brings what is left
            // to pay on the invoice to zero.
            Bottone(lista, 0, "Conferma");
            Ui.Until(() => SulServer(AppManager.Pagamenti).Any(o => o.Id == proposta.Id) && AppManager.Pagamenti.GetItem(proposta.Id) != null);
            Assert.Equal(0m, fattura.ASaldare());
            Tocca(incassi, "Aggiorna");
            Assert.Equal((proposta.Id, false), incassi.Items.Select(o => (o.Id, o.InSospeso)).Single());
            // Annulla removes that payment from both the server and the local store, so the
            // invoice owes 122 again.
            Bottone(lista, 0, "Annulla");
            Ui.Until(() => !SulServer(AppManager.Pagamenti).Any(o => o.Id == proposta.Id) && AppManager.Pagamenti.GetItem(proposta.Id) == null);
            Assert.Equal(122m, fattura.ASaldare());

            var pagamenti = (PagamentiDifferitiPage)hub.Children[2];
            hub.CurrentPage = pagamenti;
            Periodo(pagamenti, giorno, giorno);
            // The payments tab proposes the purchase's 244 as an outgoing payment (IsIncasso
            // false).
            Assert.Equal((fornitore.Id, false, 244m), pagamenti.Items.Select(o => (o.Fornitore.Id, o.IsIncasso, o.Importo)).Single());
            pagamenti.FindByName<ListView>("NoteListView").TapRow(0);
            // Tapping the row opens a new payment already filled in with the proposed amount.
            Assert.Equal(244m, Assert.IsType<NewPagamentoPage>(nav.CurrentPage).Item.Importo);
        }

        /// <summary>
        /// One instalment is built per entry of giorni, each due data + g days, with the total and
        /// the percentage split evenly. For example, (122, 30, 60) gives two instalments of 61 at
        /// 50% each, and (244, 30) gives one of 244.
        /// </summary>
        static TerminiPagamento Rate(DateTime data, decimal totale, params int[] giorni)
        {
            var termini = new TerminiPagamento { Codice = "RD" };
            foreach (var g in giorni)
                termini.Pagamenti.Add(new AtomPagamento { Id = Guid.NewGuid().ToString(), Day = g, ImportoPercentuale = 100m / giorni.Length, ImportoDovuto = totale / giorni.Length, Scadenza = data.AddDays(g) });
            return termini;
        }

        [Fact]
        public void Lo_scadenziario_mostra_le_rate_da_pagare_e_incassare_e_la_rata_pagata_lascia_le_scadenze_finche_non_si_annulla()
        {
            Ui.Start();
            var nav = Avvia(() => new ScadenziarioTabbedPage());
            var hub = (ScadenziarioTabbedPage)nav.CurrentPage;
            Assert.Equal(new[] { typeof(ScadenziarioPage), typeof(SospesiPage), typeof(SospesiFornitoriPage) }, hub.Children.Select(o => o.GetType()));
            var data = new DateTime(2033, 1, 15);
            var cliente = Salva(new Cliente { Nome = "Enoteca Rata" }, "AddCliente");
            var fornitore = Salva(new Fornitore { Nome = "Vivaio Rata" }, "AddFornitore");
            var vendita = Vendita(cliente, 100, data, rate: Rate(data, 122, 30, 60));
            Acquisto(fornitore, 200, data, Rate(data, 244, 30));

            var scadenze = (ScadenziarioPage)hub.Children[0];
            Periodo(scadenze, new DateTime(2033, 1, 1), new DateTime(2033, 12, 31));
            // The three instalments are the sale's two of 61 and the purchase's one of 244, so 244
            // is to pay and 122 to collect.
            Assert.Equal(3, scadenze.Items.Count);
            Assert.Equal((244m, 122m), (scadenze.Pagare, scadenze.Incassare));
            var incassi = Vista<Switch>(scadenze, s => true);
            // The page's first switch hides the client instalments. Only the supplier row then
            // remains and the amount to collect drops to 0. The second toggle restores the list.
            incassi.SendToggle();
            Assert.Equal((fornitore.Id, 0m), scadenze.Items.Select(o => (o.Fornitore.Id, scadenze.Incassare)).Single());
            incassi.SendToggle();

            var lista = scadenze.FindByName<ListView>("NoteListView");
            // Indice finds the first of the client's two instalments, and gives -1 once it has
            // left the list.
            int Indice(IEnumerable<PagamentoItem> righe) => righe.ToList().FindIndex(o => o.IsCliente && o.Rata == "1/2");
            lista.TapRow(Indice(scadenze.Items));
            Assert.IsType<EditPagamentoPage>(nav.CurrentPage);
            nav.PopAsync();

            // Paga removes the instalment from the open list, leaving 2 rows and 61 to collect. On
            // the server its AtomPagamento now records 61 paid.
            Bottone(lista, Indice(scadenze.Items), "Paga");
            Assert.Equal(-1, Indice(scadenze.Items));
            Assert.Equal((2, 61m), (scadenze.Items.Count, scadenze.Incassare));
            Ui.Until(() => SulServer(AppManager.DDTUscita).Single(o => o.Id == vendita.Id).Pagamenti.AtomPagamenti[0].Importo == 61m);

            // Fra tutte le rate quella pagata c'è, e lì si annulla
            var tutte = new ScadenziarioPage(true);
            nav.PushAsync(tutte);
            Periodo(tutte, new DateTime(2033, 1, 1), new DateTime(2033, 12, 31));
            Assert.Equal((3, 61m), (tutte.Items.Count, tutte.Incassato));
            // Annulla on the paid instalment sets its recorded payment back to 0 on the server.
            // After Aggiorna, the open list again has 3 rows and 122 to collect.
            Bottone(tutte.FindByName<ListView>("NoteListView"), Indice(tutte.Items), "Annulla");
            Assert.Equal(0m, tutte.Incassato);
            Ui.Until(() => SulServer(AppManager.DDTUscita).Single(o => o.Id == vendita.Id).Pagamenti.AtomPagamenti[0].Importo == 0m);
            nav.PopAsync();
            Tocca(scadenze, "Aggiorna");
            Assert.Equal((3, 122m), (scadenze.Items.Count, scadenze.Incassare));
        }

        [Fact]
        public void I_sospesi_riassumono_per_cliente_e_per_fornitore_il_da_saldare_del_periodo()
        {
            Ui.Start();
            var giorno = new DateTime(2032, 6, 7);
            var nav = Avvia(() => new ScadenziarioTabbedPage());
            var hub = (ScadenziarioTabbedPage)nav.CurrentPage;
            var cassa = NuovoConto("Cassa PN");
            var cliente = Salva(new Cliente { Nome = "Osteria Sospesa", Codice = "7310001" }, "AddCliente");
            var altro = Salva(new Cliente { Nome = "Bar Nota", Codice = "7310002" }, "AddCliente");
            var fornitore = Salva(new Fornitore { Nome = "Frutteto Sospeso", Codice = "7310003" }, "AddFornitore");
            // The first client has an invoice of 122 and a credit note of 12.2. The other client
            // has only a credit note of 24.4. The supplier's 244 purchase is 44 paid, leaving 200.
            Vendita(cliente, 100, giorno);
            Vendita(cliente, 10, giorno, CausaleDocumentoUscita.NotaCredito);
            Vendita(altro, 20, giorno, CausaleDocumentoUscita.NotaCredito);
            var acquisto = Acquisto(fornitore, 200, giorno);
            Registra(fornitore, false, acquisto, 44, giorno, cassa, CausaleDocumenti.Fattura);

            var clienti = (SospesiPage)hub.Children[1];
            hub.CurrentPage = clienti;
            Periodo(clienti, giorno, giorno);
            // Client balances net invoices against credit notes: 122 − 12.2 = 109.8, and the
            // credit-only client shows −24.4. Together they total 85.4.
            Assert.Equal(new[] { (cliente.Id, 109.8m), (altro.Id, -24.4m) }.OrderBy(o => o.Item1),
                clienti.Items.Select(o => (o.Fornitore.Id, o.Importo)).OrderBy(o => o.Item1));
            Assert.Equal(85.4m, clienti.Totale);
            var lista = clienti.FindByName<ListView>("NoteListView");
            lista.TapRow(clienti.Items.ToList().FindIndex(o => o.Fornitore.Id == cliente.Id));
            Assert.Equal(cliente.Id, Assert.IsType<SituazioneContabilePage>(nav.CurrentPage).Fornitore.Id);
            nav.PopAsync();

            // Ai fornitori: il residuo della fattura d'acquisto; le note di credito ai clienti
            var fornitori = (SospesiFornitoriPage)hub.Children[2];
            hub.CurrentPage = fornitori;
            Periodo(fornitori, giorno, giorno);
            // On the supplier side, credit notes appear as positive amounts owed to the clients,
            // next to the supplier's residual 200.
            Assert.Equal(new[] { (fornitore.Id, 200m), (cliente.Id, 12.2m), (altro.Id, 24.4m) }.OrderBy(o => o.Item1),
                fornitori.Items.Select(o => (o.Fornitore.Id, o.Importo)).OrderBy(o => o.Item1));
            // A lowercase search still finds the supplier, and only that row stays in the list.
            fornitori.FindByName<SearchBar>("searchbar1").Text = "frutteto";
            Assert.Equal(new[] { fornitore.Id }, fornitori.FindByName<ListView>("NoteListView").Items.Cast<Pagamento>().Select(o => o.Fornitore.Id));
        }

        [Fact]
        public void Lo_spostamento_tra_conti_vuole_causale_importo_e_un_conto_di_destinazione_diverso_dal_prelievo()
        {
            Ui.Start();
            // The account is created inside the factory, so it exists before the page fills its
            // account pickers.
            var nav = Avvia(() => { NuovoConto("Cassa PN"); return new SpostaSoldiPage(); });
            var sposta = (SpostaSoldiPage)nav.CurrentPage;
            // The log is cleared so that only this test's messages are compared.
            Dialogs.Log.Clear();
            Scegli(sposta, "Conto", "Cassa PN");
            Campo(sposta, "Causale").Text = "";
            // Each Salva below fails one check, in this order: empty causale, zero amount, no
            // destination, then destination equal to source. Each failure adds one message to the
            // log and keeps the page open.
            Tocca(sposta, "Salva");
            Campo(sposta, "Causale").Text = "Versamento";
            Campo(sposta, "Importo").Text = "0";
            Tocca(sposta, "Salva");
            Campo(sposta, "Importo").Text = "10";
            Tocca(sposta, "Salva");
            Scegli(sposta, "Conto destinazione", "Cassa PN");
            Tocca(sposta, "Salva");
            Assert.Same(sposta, nav.CurrentPage);
            Assert.Equal(new[] { "Inserire la causale.", "Impostare Dare o Avere", "Impostare il conto su cui versare.",
                "Il conto di destinazione non può essere quello di prelievo." }, Dialogs.Log.Select(r => r.Message));
            // None of the refused saves reached the server.
            Assert.DoesNotContain(SulServer(AppManager.PrimaNota), o => o.Id == sposta.Item.Id);
        }
    }
}
