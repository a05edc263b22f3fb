/*
 * Drives the customer, supplier, payment and ledger screens through their real pages and checks
 * what each action stores on the server and shows in the in-memory stores. Every test starts the
 * app through Avvia, creates its own uniquely named records through Salva, which sends the same
 * MessagingCenter messages as the editors, then taps buttons and rows by their visible text.
 * Navigation is followed through the NavigationPage returned by Apri, and results are read back
 * with SulServer, which bypasses the cached lists. Fake location and printer services are
 * registered as DependencyService singletons so that "Naviga" and "Stampa" can be checked.
 * Confirmation dialogs go through Dialogs, whose handler some tests swap and then restore.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Views;
using MelleZo.Views.BW;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    // Liste di clienti e fornitori, situazione contabile, pagamenti, prima nota, scheda cliente con indirizzi e contatti
    [Collection("App")]
    public class SoggettiPagamentiTests
    {
        /// <summary>
        /// Fake location service: GetLocation yields no position and NavigaVerso only records the
        /// address it was asked to reach, so a test can read the city it received.
        /// </summary>
        class Posizione : IGetLocation
        {
            public IndirizzoSpedizione Navigato;
            public Task<string> GetLocation(Page parent) => Task.FromResult<string>(null);
            public Task<string> NavigaVerso(IndirizzoSpedizione indirizzo, Page parent) { Navigato = indirizzo; return Task.FromResult(""); }
        }

        /// <summary>
        /// Fake printer whose every method reports success; only the list overload keeps its title
        /// and rows for later assertions.
        /// </summary>
        class Stampante : IStampa
        {
            public string Titolo;
            public List<Item> Righe;
            public Task<bool> Stampa(Lotto page, Page parent, int numcopies) => Task.FromResult(true);
            public Task<bool> StampaEtichetta(DocumentoUscita doc, Page parent, int numcopies) => Task.FromResult(true);
            public Task<bool> Stampa(Item item, Contatto destinatario, Page parent) => Task.FromResult(true);
            public Task<bool> Invia(Item item, Contatto destinatario, Page parent) => Task.FromResult(true);
            public Task<bool> Stampa(List<Item> list, string titolo, string sottotitolo, Contatto destinatario, Page parent)
            {
                Titolo = titolo;
                Righe = list;
                return Task.FromResult(true);
            }
        }

        // Il programma parte come all'avvio (App con le sue risorse, archivi caricati dal server)
        static void Avvia()
        {
            AppManager.Postazione = TipoPostazione.Amministrativa;
            StoreTests.AvviaApp();
            Ui.Until(() => AppManager.Clienti.LoadComplete && AppManager.Fornitori.LoadComplete && AppManager.Conti.LoadComplete
                && AppManager.DDTUscita.LoadComplete && AppManager.DDTIngresso.LoadComplete && AppManager.Pagamenti.LoadComplete
                && AppManager.PrimaNota.LoadComplete && AppManager.Imballi.LoadComplete);
        }

        /// <summary>
        /// Clicks the first Button under the element whose text matches exactly; Vista decides what
        /// happens when none matches.
        /// </summary>
        static void Bottone(Element el, string testo) => Vista<Button>(el, b => b.Text == testo).SendClicked();

        /// <summary>
        /// Clicks a button inside the list row that shows the item with the given id, not the first
        /// matching button on the page.
        /// </summary>
        static void Riga(ListView lista, string id, string testo) => Bottone(lista.Rows[IndiceDi(lista, id)], testo);

        /// <summary>
        /// Gives -1 when the id is not in the list yet, which the waits below use as "not shown
        /// yet".
        /// </summary>
        static int IndiceDi(ListView lista, string id) => lista.Items.ToList().FindIndex(o => ((Item)o).Id == id);

        /// <summary>
        /// Reads straight from the data store rather than from the in-memory Items, so it shows
        /// what was actually saved.
        /// </summary>
        static List<T> SulServer<T>(ViewModels.ItemsViewModel<T> store) where T : Item => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null));

        /// <summary>
        /// Gives the item an Id if it has none, sends it with the given message and waits until
        /// NumCode on this same instance turns positive. The message handler therefore has to
        /// update the object it was sent rather than a copy.
        /// </summary>
        static T Salva<T>(T item, string messaggio) where T : Item
        {
            if (item.Id == null) item.Id = Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        static Cliente NuovoCliente(string nome) => Salva(new Cliente { Nome = nome }, "AddCliente");

        /// <summary>
        /// Reuses an account with that description if one exists, so tests sharing the collection
        /// do not create duplicate "Cassa" entries. A duplicate would make the picker lookups by
        /// text and the First() lookups ambiguous.
        /// </summary>
        static Conto NuovoConto(string descrizione) => AppManager.Conti.Items.FirstOrDefault(o => o.Descrizione == descrizione)
            ?? Salva(new Conto { Codice = descrizione.ToUpper(), Descrizione = descrizione }, "AddConto");

        /// <summary>
        /// Builds a service invoice with one line of quantity 1 at 22% VAT. A price of 100
        /// therefore leaves 122 to settle, and 50 leaves 61.
        /// </summary>
        static DocumentoUscita Fattura(Cliente cliente, decimal prezzo, CausaleDocumentoUscita causale = CausaleDocumentoUscita.Fattura)
        {
            var doc = new DocumentoUscita { IsServizio = true, Causale = causale, Data = DateTime.Today, Cliente = cliente };
            doc.Servizi.Add(new Servizio { CodiceIVA = new CodiceIVA { Codice = "22", PercentualeIVA = 22 }, Prezzo = prezzo, Quanto = 1 });
            return Salva(doc, "AddDocUscita");
        }

        [Fact]
        public void I_clienti_si_aggiungono_cercano_modificano_aprono_ed_eliminano_dalla_lista()
        {
            Ui.Start();
            Avvia();
            // false opens the list in browse mode; true (see the selection test) makes a tap send
            // the item back instead of opening it.
            var page = new ClientiPage(false);
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewClientePage>(nav.CurrentPage);
            Campo(editor, "Ragione sociale").Text = "Frutta Arancio";
            Campo(editor, "Indirizzo").Text = "Via Po 2";
            Campo(editor, "CAP").Text = "10100";
            Campo(editor, "Città").Text = "Torino";
            var prov = editor.FindByName<Picker>("prov");
            prov.SendSelect(prov.Items.IndexOf("TO"));
            Campo(editor, "Partita IVA").Text = "09876543210";
            // Each sub-editor (contact, address, address) must return to the client editor on
            // save, before the client itself has been saved.
            foreach (var (voce, nome) in new[] { ("Aggiungi Contatto", "Anna Arancio"), ("Aggiungi Indirizzo", "Magazzino"), ("Aggiungi Indirizzo", "Negozio") })
            {
                Tocca(editor, voce);
                Campo(nav.CurrentPage, "Nome").Text = nome;
                Tocca(nav.CurrentPage, "Salva");
                Assert.Same(editor, nav.CurrentPage);
            }
            Tocca(editor, "Salva");
            Assert.Same(page, nav.CurrentPage);
            var id = editor.Item.Id;
            // Waits both for the server to have the record and for the list to show it, because
            // the list refreshes on its own.
            Ui.Until(() => SulServer(AppManager.Clienti).Any(o => o.Id == id) && IndiceDi(lista, id) >= 0);
            var salvato = SulServer(AppManager.Clienti).Single(o => o.Id == id);
            Assert.Equal(("Anna Arancio", "Magazzino, Negozio"), (salvato.Contatti.Single().Nome, string.Join(", ", salvato.IndirizziSpedizione.Select(o => o.Nome))));

            // The lowercase search term must still match the mixed-case name, so the filter
            // ignores case.
            page.FindByName<SearchBar>("searchbar1").Text = "arancio";
            Assert.Equal(new[] { id }, lista.Items.OfType<Cliente>().Select(o => o.Id));

            // The test expects the editor opened by "Duplica" to write its changes to the same id,
            // as the check on the city shows.
            Riga(lista, id, "Duplica");
            editor = Assert.IsType<NewClientePage>(nav.CurrentPage);
            Campo(editor, "Città").Text = "Moncalieri";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Clienti).Single(o => o.Id == id).Citta == "Moncalieri");

            lista.TapRow(IndiceDi(lista, id));
            // Customers open the same SituazioneContabilePage as suppliers, and the subject is
            // exposed through its Fornitore property.
            Assert.Equal(id, Assert.IsType<SituazioneContabilePage>(nav.CurrentPage).Fornitore.Id);
            nav.PopAsync();

            // Accetta answers the deletion confirmation so the delete goes ahead.
            Accetta(() => Riga(lista, id, "Elimina"));
            Ui.Until(() => !SulServer(AppManager.Clienti).Any(o => o.Id == id));
        }

        [Fact]
        public void I_fornitori_si_aggiungono_cercano_modificano_ed_eliminano_e_ne_aprono_situazione_e_imballi()
        {
            Ui.Start();
            Avvia();
            var page = new FornitoriPage(false);
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewFornitorePage>(nav.CurrentPage);
            Campo(editor, "Nome").Text = "Serre Limone";
            Campo(editor, "Tag").Text = "agrumi";
            Tocca(editor, "Salva");
            var id = editor.Item.Id;
            Ui.Until(() => SulServer(AppManager.Fornitori).Any(o => o.Id == id) && IndiceDi(lista, id) >= 0);

            // Uppercase text that appears only in the Tag field, so the search covers tags and
            // ignores case.
            page.FindByName<SearchBar>("searchbar1").Text = "AGRUMI";
            Assert.Equal(new[] { id }, lista.Items.OfType<Fornitore>().Select(o => o.Id));

            Riga(lista, id, "Modifica");
            editor = Assert.IsType<NewFornitorePage>(nav.CurrentPage);
            Campo(editor, "Città").Text = "Sorrento";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Fornitori).Single(o => o.Id == id).Citta == "Sorrento");

            // In this list "Imballi" opens SituazioneImballiPage; the BW list opens
            // ImballiResiPage instead.
            Riga(lista, id, "Imballi");
            Assert.Equal(id, Assert.IsType<SituazioneImballiPage>(nav.CurrentPage).Fornitore.Id);
            nav.PopAsync();
            lista.TapRow(IndiceDi(lista, id));
            Assert.Equal(id, Assert.IsType<SituazioneContabilePage>(nav.CurrentPage).Fornitore.Id);
            nav.PopAsync();

            Accetta(() => Riga(lista, id, "Elimina"));
            Ui.Until(() => !SulServer(AppManager.Fornitori).Any(o => o.Id == id));
        }

        [Fact]
        public void Le_liste_BW_cercano_modificano_eliminano_e_raggiungono_resi_e_navigatore()
        {
            Ui.Start();
            Avvia();
            var posizione = new Posizione();
            // Registered before the BW pages are built, so their "Naviga" button reaches the fake
            // and the test can read the city passed in.
            DependencyService.RegisterSingleton<IGetLocation>(posizione);
            var fornitore = Salva(new Fornitore { Nome = "Cantina Glicine", Citta = "Asti", PartitaIVA = "55544433322" }, "AddFornitore");
            var cliente = Salva(new Cliente { Nome = "Bar Glicine", Citta = "Alba" }, "AddCliente");

            var fpage = new FornitoriBWPage(false);
            var nav = Apri(fpage);
            var lista = fpage.FindByName<ListView>("ItemsListView");
            // A fragment of the VAT number alone must be enough to find the supplier.
            fpage.FindByName<SearchBar>("searchbar1").Text = "555444";
            Assert.Equal(new[] { fornitore.Id }, lista.Items.OfType<Fornitore>().Select(o => o.Id));
            Riga(lista, fornitore.Id, "Naviga");
            Ui.Until(() => posizione.Navigato?.Citta == "Asti");
            Riga(lista, fornitore.Id, "Imballi");
            Assert.IsType<ImballiResiPage>(nav.CurrentPage);
            nav.PopAsync();
            Riga(lista, fornitore.Id, "Modifica");
            var editor = Assert.IsType<NewFornitorePage>(nav.CurrentPage);
            Campo(editor, "Telefono").Text = "0141000000";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Fornitori).Single(o => o.Id == fornitore.Id).Telefono == "0141000000");
            Accetta(() => Riga(lista, fornitore.Id, "Elimina"));
            Ui.Until(() => !SulServer(AppManager.Fornitori).Any(o => o.Id == fornitore.Id));

            var cpage = new ClientiBWPage(false);
            nav = Apri(cpage);
            lista = cpage.FindByName<ListView>("ItemsListView");
            cpage.FindByName<SearchBar>("searchbar1").Text = "glicine";
            Assert.Equal(new[] { cliente.Id }, lista.Items.OfType<Cliente>().Select(o => o.Id));
            Riga(lista, cliente.Id, "Naviga");
            Ui.Until(() => posizione.Navigato?.Citta == "Alba");
            Riga(lista, cliente.Id, "Resi");
            Assert.IsType<ImballiResiPage>(nav.CurrentPage);
            nav.PopAsync();
            // The search above leaves only this customer, so row 0 is it.
            lista.TapRow(0);
            Assert.Equal(cliente.Id, Assert.IsType<SituazioneContabilePage>(nav.CurrentPage).Fornitore.Id);
            nav.PopAsync();
            Accetta(() => Riga(lista, cliente.Id, "Elimina"));
            Ui.Until(() => !SulServer(AppManager.Clienti).Any(o => o.Id == cliente.Id));
        }

        [Fact]
        public void In_selezione_le_liste_mostrano_solo_i_soggetti_attivi_e_inviano_quello_toccato()
        {
            Ui.Start();
            Avvia();
            var attivo = Salva(new Cliente { Nome = "Selezione attivo" }, "AddCliente");
            var disattivo = Salva(new Cliente { Nome = "Selezione disattivo", Disabilitato = true }, "AddCliente");
            var fattivo = Salva(new Fornitore { Nome = "Selezione attivo" }, "AddFornitore");
            var fdisattivo = Salva(new Fornitore { Nome = "Selezione disattivo", Disabilitato = true }, "AddFornitore");

            // The tuples are typed as Fornitore and also hold Cliente values, so a customer must
            // be usable where a supplier is expected.
            var liste = new (Page pagina, string messaggio, Fornitore atteso, Fornitore escluso)[]
            {
                (new ClientiPage(true), "SelectCliente", attivo, disattivo),
                (new ClientiBWPage(true), "SelectCliente", attivo, disattivo),
                (new FornitoriPage(true), "SelectFornitore", fattivo, fdisattivo),
                (new FornitoriBWPage(true), "SelectFornitore", fattivo, fdisattivo),
            };
            foreach (var (pagina, messaggio, atteso, escluso) in liste)
            {
                // A plain root page sits under the selection list so that the list has a page to
                // pop back to after a tap.
                var nav = Apri(new ContentPage());
                nav.PushAsync(pagina);
                var lista = pagina.FindByName<ListView>("ItemsListView");
                // In selection mode disabled subjects are left out of the list.
                Assert.DoesNotContain(escluso.Id, lista.Items.OfType<Item>().Select(o => o.Id));
                Fornitore scelto = null;
                if (messaggio == "SelectCliente")
                    MessagingCenter.Subscribe<Cliente>(this, messaggio, c => scelto = c);
                else
                    MessagingCenter.Subscribe<Fornitore>(this, messaggio, f => scelto = f);
                lista.TapRow(IndiceDi(lista, atteso.Id));
                // Both message types are unsubscribed whichever was used, so no handler from this
                // pass catches the message sent in the next one.
                MessagingCenter.Unsubscribe<Cliente>(this, messaggio);
                MessagingCenter.Unsubscribe<Fornitore>(this, messaggio);
                Assert.Equal(atteso.Id, scelto?.Id);
                // A tap in selection mode must send the item and also close the list.
                Assert.Same(nav.RootPage, nav.CurrentPage);
            }
            // Fuori selezione anche il disattivo è in lista, per poterlo riattivare
            var tutti = new ClientiPage(false);
            Apri(tutti);
            Assert.Contains(disattivo.Id, tutti.FindByName<ListView>("ItemsListView").Items.OfType<Item>().Select(o => o.Id));
        }

        [Fact]
        public void L_incasso_sceglie_cliente_conto_e_fatture_e_ne_abbassa_il_da_saldare()
        {
            Ui.Start();
            Avvia();
            NuovoConto("Cassa");
            var cliente = NuovoCliente("Trattoria Pesca");
            var prima = Fattura(cliente, 100);
            var seconda = Fattura(cliente, 50);
            // 100 plus 22% gives 122 and 50 gives 61, which add up to the 183 expected after both
            // are selected.
            Assert.Equal((122m, 61m), (prima.ASaldare(), seconda.ASaldare()));

            // true with CausaleDocumenti.Fattura makes this a collection on invoices, shown by the
            // default reason and the "Cliente" label checked below.
            var page = new NewPagamentoPage(true, CausaleDocumenti.Fattura);
            var nav = Apri(new ContentPage());
            nav.PushAsync(page);
            Assert.Equal("Incasso Fattura", Campo(page, "Causale").Text);
            Assert.Equal("Cliente", page.FindByName<Label>("labelfornitore").Text);

            Bottone(page, "Cliente/Fornitore");
            var clienti = Assert.IsType<ClientiBWPage>(nav.CurrentPage);
            var lista = clienti.FindByName<ListView>("ItemsListView");
            lista.TapRow(IndiceDi(lista, cliente.Id));
            Assert.Same(page, nav.CurrentPage);
            Assert.Equal(cliente.Id, page.Item.Fornitore.Id);

            Bottone(page, "Documenti");
            var documenti = Assert.IsType<SelectDocumentiPage>(nav.CurrentPage);
            // The customer is new, so the only rows are its two invoices; switching both on
            // selects both.
            foreach (var riga in documenti.FindByName<ListView>("ItemsListView").Rows)
                Vista<Switch>(riga, s => true).SendToggle();
            Tocca(documenti, "Seleziona");
            Assert.Same(page, nav.CurrentPage);
            Assert.Equal(183m, page.Item.Importo);
            Assert.Equal(2, page.FindByName<ListView>("ItemsListView").Items.Count);

            var conto = Vista<Picker>(page, p => p.Title == "Conto");
            conto.SendSelect(conto.Items.IndexOf("Cassa"));
            // 150 is less than the 183 of the selected documents, so saving raises the coverage
            // question that is answered below.
            Campo(page, "Importo").Text = "150";
            Dialogs.Log.Clear();
            Dialogs.Handler = r => Task.FromResult(r.Cancel); // "Continuare comunque?" Si
            try { Tocca(page, "Salva"); }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Ui.Until(() => nav.CurrentPage == nav.RootPage);
            Assert.Equal("Copertura documenti", Dialogs.Log.Single().Title);

            Ui.Until(() => SulServer(AppManager.Pagamenti).Any(o => o.Id == page.Item.Id));
            var salvato = SulServer(AppManager.Pagamenti).Single(o => o.Id == page.Item.Id);
            Assert.Equal((150m, AppManager.Conti.Items.First(o => o.Descrizione == "Cassa").Id, true, cliente.Id),
                (salvato.Importo, salvato.IdConto, salvato.IsIncasso, salvato.Fornitore.Id));
            // The 150 paid is split over the linked documents, and their covered amounts must add
            // up to it.
            Assert.Equal(150m, salvato.Documenti.Sum(o => o.ImportoCoperto));
            // The invoices' residuals below come from the in-memory store, so the test waits for
            // the payment to reach it first.
            Ui.Until(() => AppManager.Pagamenti.GetItem(page.Item.Id) != null);
            var restano = new[] { AppManager.DDTUscita.GetItem(prima.Id).ASaldare(), AppManager.DDTUscita.GetItem(seconda.Id).ASaldare() };
            // 183 − 150 = 33 stays open. One invoice must be fully settled: 122 paid leaves 61 −
            // 28 = 33, or 61 paid leaves 122 − 89 = 33.
            Assert.Equal(33m, restano.Sum());
            Assert.Contains(0m, restano);
        }

        [Fact]
        public void La_situazione_del_cliente_mostra_documenti_pagamenti_saldo_e_imballi_e_vi_si_registra_la_prima_nota()
        {
            Ui.Start();
            Avvia();
            var stampante = new Stampante();
            DependencyService.RegisterSingleton<IStampa>(stampante);
            var cassa = NuovoConto("Cassa");
            var cliente = NuovoCliente("Osteria Fico");
            var fattura = Fattura(cliente, 100);
            var ddt = new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Data = DateTime.Today, Cliente = cliente };
            // A transport document that only carries 5 returnable crates; it should show on the
            // packaging tab but not in the accounting rows.
            ddt.Imballi.Add(new ImballoUsato { Imballo = new Imballo { Codice = "CASSA-FICO", Descrizione = "Cassa", CodiceIVA = new CodiceIVA { Codice = "0" } }, NumeroColli = 5, Causale = CausaleImballaggio.ResoConCauzione });
            Salva(ddt, "AddDocUscita");
            var incasso = new Pagamento { Fornitore = cliente, IsIncasso = true, Data = DateTime.Today, Importo = 100, IdConto = cassa.Id, Causale = "Incasso Fattura" };
            incasso.Documenti.Add(new PagamentoDocumento { IdDocumento = fattura.Id, IdFornitore = cliente.Id, ImportoDovuto = 122 });
            // The payment is saved directly, linked to the invoice with 122 due, instead of going
            // through the payment page.
            AppManager.Pagamenti.SalvaPagamento(incasso, true);
            Ui.Until(() => incasso.NumCode > 0 && AppManager.Pagamenti.GetItem(incasso.Id) != null);

            var situazione = new SituazioneTabbedPage(cliente);
            var nav = Apri(new ContentPage());
            nav.PushAsync(situazione);
            var contabile = Assert.IsType<SituazioneContabilePage>(situazione.Children[0]);
            Ui.Until(() => contabile.Items.Count == 2);
            // The invoice adds 122 to Dare and the payment 100 to Avere. Both sides are sorted by
            // type so the order of rows does not matter.
            Assert.Equal(new[] { ("PAGAMENTO", 0m, 100m), ("DOC_USCITA", 122m, 0m) }.OrderBy(o => o.Item1),
                contabile.Items.Select(o => (o.Tipo, o.Dare, o.Avere)).OrderBy(o => o.Item1));
            // Saldo is Avere minus Dare: 100 − 122 = −22.
            Assert.Equal((122m, 100m, -22m), (contabile.Dare, contabile.Avere, contabile.Saldo));

            // The switch leaves only documents still to settle: the invoice, with its 22 residual
            // as Dare.
            contabile.FindByName<Switch>("tog_saldare").SendToggle();
            Ui.Until(() => contabile.Items.Count == 1 && contabile.Items[0].Tipo == "DOC_USCITA");
            Assert.Equal(22m, contabile.Dare);
            // Printing goes through the fake printer, which records a title built from the
            // customer name and the one visible row.
            Tocca(contabile, "Stampa");
            Ui.Until(() => stampante.Righe != null);
            Assert.Equal(("Situazione contabile Osteria Fico", 1), (stampante.Titolo, stampante.Righe.Count));
            contabile.FindByName<Switch>("tog_saldare").SendToggle();
            Ui.Until(() => contabile.Items.Count == 2);

            var note = contabile.FindByName<ListView>("NoteListView");
            // The row index comes from Items, so the list must show rows in the same order as
            // Items.
            note.TapRow(contabile.Items.ToList().FindIndex(o => o.Tipo == "PAGAMENTO"));
            Assert.Equal(incasso.Id, Assert.IsType<NewPagamentoPage>(nav.CurrentPage).Item.Id);
            nav.PopAsync();

            // Abbuono del residuo in prima nota, per il cliente scelto dalla lista
            Tocca(contabile, "Nuovo");
            var nota = Assert.IsType<NewNotaPage>(nav.CurrentPage);
            var conto = Vista<Picker>(nota, p => p.Title == "Conto");
            conto.SendSelect(conto.Items.IndexOf("Cassa"));
            Campo(nota, "Causale").Text = "Abbuono";
            Campo(nota, "Avere").Text = "22";
            // The first Switch on the ledger page is toggled on.
            Vista<Switch>(nota, s => true).SendToggle();
            Bottone(nota, "Cliente/Fornitore");
            var clienti = Assert.IsType<ClientiPage>(nav.CurrentPage);
            var lista = clienti.FindByName<ListView>("ItemsListView");
            lista.TapRow(IndiceDi(lista, cliente.Id));
            // Choosing the customer from the list fills the name field of the ledger entry.
            Assert.Equal("Osteria Fico", nota.FindByName<Entry>("entry_fornitore").Text);
            Tocca(nota, "Salva");
            Assert.Same(situazione, nav.CurrentPage);
            Ui.Until(() => AppManager.PrimaNota.GetItem(nota.Item.Id) != null);
            Assert.Equal((22m, cliente.Id, cassa.Id), SulServer(AppManager.PrimaNota).Where(o => o.Id == nota.Item.Id).Select(o => (o.Avere, o.Fornitore.Id, o.IdConto)).Single());
            Tocca(contabile, "Aggiorna");
            // Three rows now: invoice, payment and ledger entry, and 100 + 22 − 122 = 0.
            Ui.Until(() => contabile.Items.Count == 3);
            Assert.Equal(0m, contabile.Saldo);

            note.TapRow(contabile.Items.ToList().FindIndex(o => o.Tipo == "PRIMA_NOTA"));
            nota = Assert.IsType<NewNotaPage>(nav.CurrentPage);
            Accetta(() => Tocca(nota, "Elimina"));
            Ui.Until(() => !SulServer(AppManager.PrimaNota).Any(o => o.Id == nota.Item.Id));

            var imballi = Assert.IsType<SituazioneImballiPage>(situazione.Children[1]);
            situazione.CurrentPage = imballi;
            Ui.Until(() => imballi.Items != null && imballi.Items.Count == 1);
            // Only the total of the two sides is checked, so the test holds whichever side the
            // returned crates land on.
            Assert.Equal(("CASSA-FICO", 5m), (imballi.Items[0].Codice, imballi.Items[0].Avere + imballi.Items[0].Dare));
        }

        [Fact]
        public void Pagamento_senza_importo_causale_o_soggetto_e_prima_nota_senza_conto_o_importo_non_si_salvano()
        {
            Ui.Start();
            Avvia();
            NuovoConto("Cassa");
            var nav = Apri(new ContentPage());
            // Cleared so that the log holds exactly the messages raised by this test, in order.
            Dialogs.Log.Clear();

            var pagamento = new NewPagamentoPage(true, CausaleDocumenti.Fattura);
            nav.PushAsync(pagamento);
            // Each save or button below fails validation and adds one message, matching the list
            // asserted at the end in the same order.
            Tocca(pagamento, "Salva");
            Campo(pagamento, "Importo").Text = "10";
            Campo(pagamento, "Causale").Text = "";
            Tocca(pagamento, "Salva");
            // Without a customer or supplier the documents button refuses to open and the page
            // stays on top.
            Bottone(pagamento, "Documenti");
            Assert.Same(pagamento, nav.CurrentPage);

            var nota = new NewNotaPage();
            nav.PushAsync(nota);
            Campo(nota, "Causale").Text = "Senza conto";
            // The first save fails for the missing account; after the account is chosen it fails
            // again because neither Dare nor Avere is set.
            Tocca(nota, "Salva");
            var conto = Vista<Picker>(nota, p => p.Title == "Conto");
            conto.SendSelect(conto.Items.IndexOf("Cassa"));
            Tocca(nota, "Salva");
            Assert.Same(nota, nav.CurrentPage);

            Assert.Equal(new[] { "Indicare l'importo.", "Inserire la causale.", "Occorre indicare il cliente/fornitore",
                "Inserire il conto dell'operazione.", "Impostare Dare o Avere" }, Dialogs.Log.Select(r => r.Message));
            Assert.DoesNotContain(SulServer(AppManager.Pagamenti), o => o.Id == pagamento.Item.Id);
            Assert.DoesNotContain(SulServer(AppManager.PrimaNota), o => o.Id == nota.Item.Id);
        }

        [Fact]
        public void Il_cliente_dalla_lista_BW_si_crea_e_poi_riceve_indirizzi_e_contatti_dalle_sue_schede_e_scrive_al_contatto()
        {
            Ui.Start();
            Avvia();
            var page = new ClientiBWPage(false);
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            // The BW list creates customers through a tabbed editor: details, addresses, contacts.
            var scheda = Assert.IsType<NewClienteTabbedPage>(nav.CurrentPage);
            var anagrafica = Assert.IsType<NewClientePage>(scheda.Children[0]);
            Assert.IsType<IndirizziPage>(scheda.Children[1]);
            Assert.IsType<ContattiPage>(scheda.Children[2]);
            Campo(anagrafica, "Ragione sociale").Text = "Gelateria Menta";
            Campo(anagrafica, "Indirizzo").Text = "Corso Italia 8";
            Campo(anagrafica, "CAP").Text = "16100";
            Campo(anagrafica, "Città").Text = "Genova";
            var prov = anagrafica.FindByName<Picker>("prov");
            prov.SendSelect(prov.Items.IndexOf("GE"));
            Campo(anagrafica, "Codice fiscale").Text = "MNTGLT80A01D969X";
            // due contatti dalla scheda Contatti e uno dalla prima scheda, prima del primo salvataggio
            foreach (var (dove, nome) in new Page[] { scheda.Children[2], scheda.Children[2], anagrafica }.Zip(new[] { "Rita Menta", "Ugo Menta", "Ivo Menta" }))
            {
                scheda.CurrentPage = dove;
                Tocca(dove, dove == anagrafica ? "Aggiungi Contatto" : "Aggiungi");
                Campo(nav.CurrentPage, "Nome").Text = nome;
                Tocca(nav.CurrentPage, "Salva");
                Assert.Same(scheda, nav.CurrentPage);
            }
            Tocca(anagrafica, "Salva");
            Assert.Same(page, nav.CurrentPage);
            var id = anagrafica.Item.Id;
            Ui.Until(() => SulServer(AppManager.Clienti).Any(o => o.Id == id) && IndiceDi(lista, id) >= 0);
            var nuovo = SulServer(AppManager.Clienti).Single(o => o.Id == id);
            // The province chosen in the picker is saved, and the three contacts keep their
            // insertion order.
            Assert.Equal(("GE", "Rita Menta, Ugo Menta, Ivo Menta"), (nuovo.Provincia, string.Join(", ", nuovo.Contatti.Select(o => o.Nome))));
            page.FindByName<SearchBar>("searchbar1").Text = "menta";
            Assert.Equal(new[] { id }, lista.Items.OfType<Cliente>().Select(o => o.Id));

            Riga(lista, id, "Modifica");
            scheda = Assert.IsType<NewClienteTabbedPage>(nav.CurrentPage);
            var indirizzi = (IndirizziPage)scheda.Children[1];
            scheda.CurrentPage = indirizzi;
            Tocca(indirizzi, "Aggiungi");
            var indirizzo = Assert.IsType<NewIndirizzoPage>(nav.CurrentPage);
            Campo(indirizzo, "Nome").Text = "Chiosco al porto";
            Tocca(indirizzo, "Salva");
            Assert.Same(scheda, nav.CurrentPage);
            // The client already exists now, so the new address reaches the server without saving
            // the whole form.
            Ui.Until(() => SulServer(AppManager.Clienti).Single(o => o.Id == id).IndirizziSpedizione.Count == 1);

            var contatti = (ContattiPage)scheda.Children[2];
            scheda.CurrentPage = contatti;
            Tocca(contatti, "Aggiungi");
            var contatto = Assert.IsType<NewContattoPage>(nav.CurrentPage);
            Campo(contatto, "Nome").Text = "Marta Menta";
            Campo(contatto, "Email personale").Text = "marta@menta.example";
            var sede = contatto.FindByName<Picker>("sede");
            // The contact's office is picked from the address added just before, which must
            // already be in the picker.
            sede.SendSelect(sede.Items.IndexOf("Chiosco al porto"));
            Tocca(contatto, "Salva");
            Assert.Same(scheda, nav.CurrentPage);
            // Three contacts from creation plus this one; it is the fourth, index 3.
            Ui.Until(() => SulServer(AppManager.Clienti).Single(o => o.Id == id).Contatti.Count == 4);
            var salvato = SulServer(AppManager.Clienti).Single(o => o.Id == id);
            Assert.Equal(("Marta Menta", "Chiosco al porto", "Chiosco al porto"), (salvato.Contatti[3].Nome, salvato.Contatti[3].Sede.Nome, salvato.IndirizziSpedizione[0].Nome));

            // La mail al contatto parte verso il server SMTP delle impostazioni
            using (var smtp = new PostaFinta())
            {
                AppManager.Impostazioni.SalvaImpostazione("EMAIL", "ufficio@mellezo.example");
                AppManager.Impostazioni.SalvaImpostazione("SMTP", AppManager.IP_Server);
                AppManager.Impostazioni.SalvaImpostazione("SMTP_PORT", smtp.Porta);
                // The mail sending reads these settings, so the test waits until the new port can
                // be read back.
                Ui.Until(() => AppManager.Impostazioni.GetImpostazione<int>("SMTP_PORT") == smtp.Porta);
                var righe = contatti.FindByName<ListView>("ItemsListView");
                Bottone(righe.Rows[3], "Email");
                var mail = Assert.IsType<MailPage>(nav.CurrentPage);
                // The first Entry of the mail page is filled with the contact's address; the
                // second is the subject.
                Assert.Equal("marta@menta.example", mail.Descendants().OfType<Entry>().First().Text);
                mail.Descendants().OfType<Entry>().ElementAt(1).Text = "Listino gelati";
                Tocca(mail, "Invia");
                // The longer timeout allows for the SMTP exchange with the fake server before the
                // mail page closes.
                Ui.Until(() => nav.CurrentPage == scheda, 20);
                // The fake server keeps the raw dialogue, so the recipient envelope and the
                // Subject header can be checked as text.
                Assert.Contains("RCPT TO:<marta@menta.example>", smtp.Ricevuto);
                Assert.Contains("Subject: Listino gelati", smtp.Ricevuto);
            }

            Tocca(contatti, "Salva");
            Assert.Same(page, nav.CurrentPage);
            // Saving the tabbed form of an existing client updates it; a second record with the
            // same id fails here.
            Assert.Equal(1, SulServer(AppManager.Clienti).Count(o => o.Id == id));
        }
    }
}
