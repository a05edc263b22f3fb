/*
 * UI tests for the registry pages (VAT codes, accounts, payment terms, suppliers) and for the
 * payment and document pickers. Each test starts the app as the administrative workstation and
 * drives pages through the Ui helpers: it taps toolbar items, fills fields, presses row buttons
 * and flips switches. Saving completes asynchronously, so results are awaited with Ui.Until
 * against the stored copy read through SulServer, and then against the page's list. Dialog answers
 * and MessagingCenter subscriptions are global, so each test sets them inside try and restores or
 * removes them in finally.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, which these tests need because
    /// AppManager, Dialogs.Handler and MessagingCenter are shared static state.
    /// </summary>
    [Collection("App")]
    public class AnagraficheATests
    {
        /// <summary>
        /// Finds the row index of the item with the given Id in the list's current, possibly
        /// filtered, Items, then presses the button with the given text in the row at that index;
        /// Rows must line up with Items.
        /// </summary>
        static void TastoRiga(ListView lista, string id, string testo)
        {
            int i = lista.Items.ToList().FindIndex(o => ((Item)o).Id == id);
            Vista<Button>(lista.Rows[i], b => b.Text == testo).SendClicked();
        }

        /// <summary>
        /// Asks the store's DataStore through GetItemsAsyncDirect(null) and blocks on it with
        /// Ui.Wait; the tests use this as the stored copy, as opposed to what the page's list
        /// shows.
        /// </summary>
        static List<T> SulServer<T>(ViewModels.ItemsViewModel<T> store) where T : Item
        {
            return Ui.Wait(store.DataStore.GetItemsAsyncDirect(null));
        }

        // Il programma parte come all'avvio (App con le sue risorse, archivi caricati dal server)
        static void Avvia()
        {
            // Must be set before AvviaApp so that the app starts as the administrative
            // workstation.
            AppManager.Postazione = TipoPostazione.Amministrativa;
            StoreTests.AvviaApp();
            // Waits for all six stores to finish their first load, so the test steps do not race
            // the startup loading.
            Ui.Until(() => AppManager.CodiciIVA.LoadComplete && AppManager.Conti.LoadComplete && AppManager.TerminiPagamento.LoadComplete
                && AppManager.Fornitori.LoadComplete && AppManager.DDTUscita.LoadComplete && AppManager.DDTIngresso.LoadComplete);
        }

        [Fact]
        public void I_codici_IVA_si_aggiungono_cercano_duplicano_ed_eliminano_dalla_lista()
        {
            Ui.Start();
            Avvia();
            var page = new CodIVAPage(false);
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewCodiceIvaPage>(nav.CurrentPage);
            Campo(editor, "Codice").Text = "74";
            Campo(editor, "Descrizione").Text = "Aliquota ridotta";
            Campo(editor, "Percentuale IVA").Text = "4";
            Tocca(editor, "Salva");
            // The editor closes itself on a valid save, returning to the list page before the
            // stored copy is updated.
            Assert.Same(page, nav.CurrentPage);
            Ui.Until(() => SulServer(AppManager.CodiciIVA).Any(o => o.Codice == "74"));
            var iva = SulServer(AppManager.CodiciIVA).First(o => o.Codice == "74");
            // The text "4" typed in the percentage field is stored as the decimal 4.
            Assert.Equal(4m, iva.PercentualeIVA);
            Ui.Until(() => lista.Items.OfType<CodiceIVA>().Any(o => o.Id == iva.Id));

            // The list is filtered as soon as the text is set, so it can be checked without
            // waiting; "ridotta" matches the description.
            page.FindByName<SearchBar>("searchbar1").Text = "ridotta";
            Assert.Equal(new[] { iva.Id }, lista.Items.OfType<CodiceIVA>().Select(o => o.Id));

            lista.TapRow(0);
            Assert.IsType<ItemDetailPage>(nav.CurrentPage);
            nav.PopAsync();

            // Duplica opens the editor on the existing record: the check below expects the record
            // with the original Id to carry the new description, not a second record.
            TastoRiga(lista, iva.Id, "Duplica");
            editor = Assert.IsType<NewCodiceIvaPage>(nav.CurrentPage);
            Campo(editor, "Descrizione").Text = "Aliquota minima ridotta";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.CodiciIVA).Single(o => o.Id == iva.Id).Descrizione == "Aliquota minima ridotta");

            // Every confirmation is accepted so the deletion goes ahead; the finally block puts
            // back CancelAtOnce, which the other tests rely on.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                // Clears the filter so that the row is looked up in the full list.
                page.FindByName<SearchBar>("searchbar1").Text = "";
                TastoRiga(lista, iva.Id, "Elimina");
                Ui.Until(() => !SulServer(AppManager.CodiciIVA).Any(o => o.Id == iva.Id));
                Ui.Until(() => !lista.Items.OfType<CodiceIVA>().Any(o => o.Id == iva.Id));
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
        }

        [Fact]
        public void I_conti_si_aggiungono_cercano_per_coordinate_duplicano_ed_eliminano()
        {
            Ui.Start();
            Avvia();
            var page = new ContiPage(false);
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewContoPage>(nav.CurrentPage);
            Campo(editor, "Codice").Text = "BANCA1";
            Campo(editor, "Descrizione").Text = "Banca del Veneto";
            Campo(editor, "Coordinate").Text = "IT60X0542811101000000123456";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Conti).Any(o => o.Codice == "BANCA1"));
            var conto = SulServer(AppManager.Conti).First(o => o.Codice == "BANCA1");
            Assert.Equal("IT60X0542811101000000123456", conto.Coordinate);

            // The lower-case text matches the upper-case IBAN, so the search covers Coordinate and
            // ignores case.
            page.FindByName<SearchBar>("searchbar1").Text = "x0542811";
            Assert.Equal(new[] { conto.Id }, lista.Items.OfType<Conto>().Select(o => o.Id));

            lista.TapRow(0);
            Assert.IsType<ItemDetailPage>(nav.CurrentPage);
            nav.PopAsync();

            TastoRiga(lista, conto.Id, "Duplica");
            editor = Assert.IsType<NewContoPage>(nav.CurrentPage);
            Campo(editor, "Descrizione").Text = "Banca delle Dolomiti";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Conti).Single(o => o.Id == conto.Id).Descrizione == "Banca delle Dolomiti");

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                TastoRiga(lista, conto.Id, "Elimina");
                Ui.Until(() => !SulServer(AppManager.Conti).Any(o => o.Id == conto.Id));
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
        }

        [Fact]
        public void I_conti_si_importano_da_un_file_CSV()
        {
            Ui.Start();
            Avvia();
            // A unique name in the temp folder keeps runs apart; the file is deleted in the
            // finally block.
            var file = Path.Combine(Path.GetTempPath(), "conti-" + Guid.NewGuid().ToString("N") + ".csv");
            // The header counts as row 1, so the bad "abc" balance sits on row 2, as the expected
            // message says.
            File.WriteAllLines(file, new[] { "Codice;Descrizione;SaldoIniziale", "IMP0;Cassa errata;abc" });
            try
            {
                var page = new ContiPage(false);
                var nav = Apri(page);
                Tocca(page, "Importa");
                var importer = Assert.IsType<ImporterPage>(nav.CurrentPage);
                importer.FindByName<Entry>("percorso").Text = file;
                Vista<Button>(importer, b => b.Text == "Importa").SendClicked();
                // The import is refused with this dialog and nothing is stored; the importer stays
                // open for a second try.
                Assert.Equal("Riga 2: valore non valido per SaldoIniziale (abc)", Dialogs.Log.Last().Message);

                // New content with a Coordinate column; an empty last field on IMP1 is accepted.
                File.WriteAllLines(file, new[] { "Codice;Descrizione;Coordinate", "IMP1;Cassa negozio;", "IMP2;Banca importata;IT02L1234512345123456789012" });
                Vista<Button>(importer, b => b.Text == "Importa").SendClicked();

                Ui.Until(() => SulServer(AppManager.Conti).Count(o => o.Codice == "IMP1" || o.Codice == "IMP2") == 2);
                Assert.Equal("IT02L1234512345123456789012", SulServer(AppManager.Conti).First(o => o.Codice == "IMP2").Coordinate);
                // After a successful import the importer closes itself and the list page shows the
                // new accounts.
                Ui.Until(() => nav.CurrentPage == page);
                Assert.Contains(page.FindByName<ListView>("ItemsListView").Items.OfType<Conto>(), o => o.Codice == "IMP1");
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void I_termini_di_pagamento_si_aggiungono_allineati_modificano_scelgono_ed_eliminano()
        {
            Ui.Start();
            Avvia();
            var cassa = new Conto { Codice = "CASSA-TP", Descrizione = "Cassa termini" };
            // Adds the account through the app's own message; a NumCode above zero marks it as
            // stored.
            MessagingCenter.Send(cassa, "AddConto");
            Ui.Until(() => cassa.NumCode > 0);

            var page = new TerminiPagamentoPage(false);
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");
            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewTPPage>(nav.CurrentPage);
            Campo(editor, "Codice").Text = "rd3060";
            Campo(editor, "Descrizione").Text = "Rimessa diretta 30/60";
            // Enables the 30- and 60-day rows, each found through its label's parent, and picks
            // the new account on both by its description.
            foreach (var giorni in new[] { "30 giorni", "60 giorni" })
            {
                var riga = Vista<Label>(editor, l => l.Text == giorni).Parent;
                Vista<Switch>(riga, s => true).SendToggle();
                var conto = Vista<Picker>(riga, p => true);
                conto.SendSelect(conto.Items.IndexOf("Cassa termini"));
            }
            Tocca(editor, "Allinea");
            // Allinea spreads 100% over the enabled rows: with two rows each gets 100 / 2 = 50,
            // which the 60-day entry shows.
            Assert.Equal("50", Vista<Entry>(Vista<Label>(editor, l => l.Text == "60 giorni").Parent, e => true).Text);
            Tocca(editor, "Salva");

            // The code was typed as "rd3060" and is looked up as "RD3060": the save stores it
            // upper-case.
            Ui.Until(() => SulServer(AppManager.TerminiPagamento).Any(o => o.Codice == "RD3060"));
            var tp = SulServer(AppManager.TerminiPagamento).First(o => o.Codice == "RD3060");
            // Each enabled row becomes one installment of (days, percentage, account Id), in day
            // order.
            Assert.Equal(new[] { (30, 50m, cassa.Id), (60, 50m, cassa.Id) }, tp.Pagamenti.Select(o => (o.Day, o.ImportoPercentuale, o.IdConto)));
            Ui.Until(() => lista.Items.OfType<TerminiPagamento>().Any(o => o.Id == tp.Id));

            TastoRiga(lista, tp.Id, "Modifica");
            editor = Assert.IsType<NewTPPage>(nav.CurrentPage);
            Vista<Switch>(Vista<Label>(editor, l => l.Text == "Fine mese").Parent, s => true).SendToggle();
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.TerminiPagamento).Single(o => o.Id == tp.Id).FineMese);

            TerminiPagamento scelto = null;
            // In selection mode, tapping an item sends "SelectTP" with that item and closes the
            // picker, returning to the list page.
            MessagingCenter.Subscribe<TerminiPagamento>(this, "SelectTP", t => scelto = t);
            try
            {
                var scelta = new TerminiPagamentoPage(true);
                nav.PushAsync(scelta);
                var righe = scelta.FindByName<ListView>("ItemsListView");
                righe.TapItem(righe.Items.OfType<TerminiPagamento>().First(o => o.Id == tp.Id));
                Ui.Until(() => scelto != null);
                Assert.Equal(tp.Id, scelto.Id);
                Assert.Same(page, nav.CurrentPage);
            }
            finally
            {
                MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");
            }

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                TastoRiga(lista, tp.Id, "Elimina");
                Ui.Until(() => !SulServer(AppManager.TerminiPagamento).Any(o => o.Id == tp.Id));
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
        }

        [Fact]
        public void Il_fornitore_nuovo_prende_il_codice_successivo_e_la_provincia_si_salva_per_sigla()
        {
            Ui.Start();
            Avvia();
            // Seven-digit numeric code 950 makes the next code at least 951; other suppliers
            // already stored may push it higher, so the check only asks for more than 950.
            var precedente = new Fornitore { Codice = "0000950", Nome = "Fornitore precedente" };
            MessagingCenter.Send(precedente, "AddFornitore");
            Ui.Until(() => precedente.NumCode > 0);
            var siglato = new Fornitore { Codice = "AGR", Nome = "Fornitore con una sigla per codice" }; // un codice non numerico non conta
            MessagingCenter.Send(siglato, "AddFornitore");
            Ui.Until(() => siglato.NumCode > 0);

            var nav = Apri(new ContentPage());
            var editor = new NewFornitorePage();
            nav.PushAsync(editor);
            var codice = Campo(editor, "Codice").Text;
            // The new editor proposes the code itself, derived from the highest numeric supplier
            // code; "AGR" is not a number and is skipped.
            Assert.True(int.Parse(codice) > 950);
            Campo(editor, "Nome").Text = "Agrumi Siciliani";
            var prov = editor.FindByName<Picker>("prov");
            // The picker lists province abbreviations, and the abbreviation picked is what gets
            // stored.
            prov.SendSelect(prov.Items.IndexOf("CT"));
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Fornitori).Any(o => o.Codice == codice));
            var nuovo = SulServer(AppManager.Fornitori).First(o => o.Codice == codice);
            Assert.Equal(("Agrumi Siciliani", "CT"), (nuovo.Nome, nuovo.Provincia));

            // Edits a copy of the stored supplier, which keeps its Id, so saving updates the same
            // record.
            var modifica = AppManager.Fornitori.Duplica(AppManager.Fornitori.GetItem(nuovo.Id));
            modifica.Provincia = "Padova";
            editor = new NewFornitorePage(modifica);
            nav.PushAsync(editor);
            // A province held as the full name "Padova" is shown in the picker as "PD", and saved
            // that way too.
            Assert.Equal("PD", editor.FindByName<Picker>("prov").SelectedItem);
            Campo(editor, "Città").Text = "Padova";
            Tocca(editor, "Salva");
            Ui.Until(() => SulServer(AppManager.Fornitori).Single(o => o.Id == nuovo.Id).Citta == "Padova");
            Assert.Equal("PD", SulServer(AppManager.Fornitori).Single(o => o.Id == nuovo.Id).Provincia);
        }

        /// <summary>
        /// One service at 22% VAT, price 100 and quantity 1, so the immediate installment is 100%
        /// of 100 + 22 = 122 owed to idConto; a null idConto gives the case with no account.
        /// </summary>
        static DocumentoUscita Fattura(Cliente cliente, CausaleDocumentoUscita causale, string idConto)
        {
            var doc = new DocumentoUscita { Id = Guid.NewGuid().ToString(), IsServizio = true, Causale = causale, Data = DateTime.Today, Cliente = cliente };
            doc.Servizi.Add(new Servizio { CodiceIVA = new CodiceIVA { Codice = "22", PercentualeIVA = 22 }, Prezzo = 100, Quanto = 1 });
            doc.Pagamenti = new TerminiPagamento { Codice = "RD", Immediato = new AtomPagamento { Day = 0, ImportoPercentuale = 100, ImportoDovuto = 122, IdConto = idConto } };
            return doc;
        }

        /// <summary>
        /// Adds the documents through the app's message and waits until every one has a NumCode
        /// above zero, that is, has been stored.
        /// </summary>
        static void Aggiungi(params DocumentoUscita[] documenti)
        {
            foreach (var doc in documenti)
                MessagingCenter.Send(doc, "AddDocUscita");
            Ui.Until(() => documenti.All(o => o.NumCode > 0));
        }

        /// <summary>
        /// Reads the document's immediate installment from the stored copy of the outgoing
        /// documents.
        /// </summary>
        static AtomPagamento RataSulServer(string idDocumento)
        {
            return SulServer(AppManager.DDTUscita).Single(o => o.Id == idDocumento).Pagamenti.Immediato;
        }

        [Fact]
        public void La_rata_di_un_documento_si_registra_pagata_oggi_e_si_annulla()
        {
            Ui.Start();
            Avvia();
            var fattura = Fattura(new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Bar Centrale" }, CausaleDocumentoUscita.Fattura, "conto-cassa");
            Aggiungi(fattura);
            var rata = new PagamentoItem { IsCliente = true, Riferimento = new RiferimentoDocumento { IdDocumento = fattura.Id }, Day = 0, ImportoDovuto = 122 };
            var nav = Apri(new ContentPage());

            nav.PushAsync(new EditPagamentoPage(rata));
            Tocca(nav.CurrentPage, "Salva");
            // Saving an installment with no date records it as paid today.
            Ui.Until(() => RataSulServer(fattura.Id).DataPagamento == DateTime.Today);
            // The stored document is updated in place and not added to the list a second time.
            Assert.Single(AppManager.DDTUscita.Items, o => o.Id == fattura.Id);

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                nav.PushAsync(new EditPagamentoPage(rata));
                Tocca(nav.CurrentPage, "Elimina");
                Ui.Until(() => RataSulServer(fattura.Id).DataPagamento == null);
                // Eliminating the payment clears its date and sets the paid amount back to 0.
                Assert.Equal(0m, RataSulServer(fattura.Id).Importo);
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
        }

        [Fact]
        public void Per_un_incasso_si_scelgono_le_fatture_non_saldate_del_cliente()
        {
            Ui.Start();
            Avvia();
            var cliente = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Hotel Miramare" };
            var fattura = Fattura(cliente, CausaleDocumentoUscita.Fattura, "c");
            var ddt = Fattura(cliente, CausaleDocumentoUscita.DDT, "c");
            var altroCliente = Fattura(new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Altro" }, CausaleDocumentoUscita.Fattura, "c");
            Aggiungi(fattura, ddt, altroCliente);
            var incasso = new Pagamento { Fornitore = cliente, IsIncasso = true, CausaleDocumenti = CausaleDocumenti.Fattura };

            var nav = Apri(new ContentPage());
            var page = new SelectDocumentiPage(incasso);
            nav.PushAsync(page);
            var lista = page.FindByName<ListView>("ItemsListView");
            // Only the customer's invoice is listed: the DDT has another causale and the third
            // invoice another customer.
            Assert.Equal(new[] { fattura.Id }, lista.Items.OfType<DocumentoBase>().Select(o => o.Id));

            // Reloading the list leaves the same single document.
            Tocca(page, "Aggiorna");
            Ui.Until(() => AppManager.DDTUscita.LoadComplete && lista.Items.Count == 1);

            List<DocumentoBase> scelti = null;
            MessagingCenter.Subscribe<List<DocumentoBase>>(this, "GruppoDocumenti", l => scelti = l);
            try
            {
                Vista<Switch>(lista.Rows[0], s => true).SendToggle();
                Tocca(page, "Seleziona");
                // Seleziona sends "GruppoDocumenti" with the switched-on documents and leaves the
                // page.
                Assert.Equal(new[] { fattura.Id }, scelti.Select(o => o.Id));
                Assert.NotSame(page, nav.CurrentPage);
            }
            finally
            {
                MessagingCenter.Unsubscribe<List<DocumentoBase>>(this, "GruppoDocumenti");
            }
        }

        [Fact]
        public void Le_pesate_segnate_CLD_lo_comunicano_al_documento()
        {
            Ui.Start();
            Avvia();
            var pesate = new ObservableCollection<Pesata> { new Pesata { Causale = CausalePesata.Vendita }, new Pesata { Causale = CausalePesata.Vendita } };
            var nav = Apri(new ContentPage());
            var page = new CLDPesatePage(pesate);
            nav.PushAsync(page);
            bool avvisato = false;
            MessagingCenter.Subscribe<Item>(this, "ChangeCLD", i => avvisato = true);
            try
            {
                // Only the second weighing is marked; the page's single toolbar item confirms.
                Vista<Switch>(page.FindByName<ListView>("ItemsListView").Rows[1], s => true).SendToggle();
                page.ToolbarItems.Single().Activate();

                // The marks are written back to the same Pesata objects and announced with
                // "ChangeCLD".
                Assert.Equal(new[] { false, true }, pesate.Select(o => o.IsCLD));
                Assert.True(avvisato);
                Assert.NotSame(page, nav.CurrentPage);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Item>(this, "ChangeCLD");
            }
        }

        [Fact]
        public void Gli_editor_rifiutano_i_dati_incompleti()
        {
            Ui.Start();
            Avvia();
            var nav = Apri(new ContentPage());
            // Clearing the log leaves only the messages from the four editors below, in the order
            // they are checked.
            Dialogs.Log.Clear();

            var iva = new NewCodiceIvaPage();
            nav.PushAsync(iva);
            Campo(iva, "Descrizione").Text = "Senza codice";
            Tocca(iva, "Salva");
            // An invalid save keeps the editor open; the same holds for each editor below.
            Assert.Same(iva, nav.CurrentPage);

            var conto = new NewContoPage();
            nav.PushAsync(conto);
            Campo(conto, "Codice").Text = "SENZADESC";
            Tocca(conto, "Salva");
            Assert.Same(conto, nav.CurrentPage);

            var tp = new NewTPPage();
            nav.PushAsync(tp);
            Campo(tp, "Codice").Text = "X";
            Campo(tp, "Descrizione").Text = "Percentuali sbagliate";
            var riga = Vista<Label>(tp, l => l.Text == "30 giorni").Parent;
            Vista<Switch>(riga, s => true).SendToggle();
            // A single enabled row at 80% does not add up to 100%.
            Vista<Entry>(riga, e => true).Text = "80";
            Tocca(tp, "Salva");
            Assert.Same(tp, nav.CurrentPage);

            // No account on the installment, so the payment editor must refuse to save it.
            var fattura = Fattura(new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Senza conto" }, CausaleDocumentoUscita.Fattura, null);
            Aggiungi(fattura);
            var pagamento = new EditPagamentoPage(new PagamentoItem { IsCliente = true, Riferimento = new RiferimentoDocumento { IdDocumento = fattura.Id }, Day = 0 });
            nav.PushAsync(pagamento);
            Tocca(pagamento, "Salva");
            Assert.Same(pagamento, nav.CurrentPage);

            Assert.Equal(new[] { "Inserire il codice.", "Inserire la descrizione", "Le percentuali inserite non formano il 100%", "Inserire il conto dell'operazione." },
                Dialogs.Log.Select(r => r.Message));
            // None of the refused saves has reached the stored data.
            Assert.Null(RataSulServer(fattura.Id).DataPagamento);
            Assert.DoesNotContain(SulServer(AppManager.CodiciIVA), o => o.Descrizione == "Senza codice");
            Assert.DoesNotContain(SulServer(AppManager.Conti), o => o.Codice == "SENZADESC");
            Assert.DoesNotContain(SulServer(AppManager.TerminiPagamento), o => o.Descrizione == "Percentuali sbagliate");
        }
    }
}
