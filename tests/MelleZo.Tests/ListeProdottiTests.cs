/*
 * Drives the product-menu list pages the way a user would: arrivals, weighings, and outgoing and
 * incoming documents. Each test saves its data through MessagingCenter with Salva and opens a page
 * with Apri. It then works the search bar, taps rows, toolbar items and row buttons. Finally it
 * checks both the in-memory AppManager stores and what GetItemsAsyncDirect reads from the data
 * store. Rows are narrowed by the test's own supplier, client or search text because the stores
 * are shared by every test of the collection, so other tests' records can be listed too.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    // Le liste del menu dei prodotti: arrivi, pesate, documenti in entrata e in uscita, guidate come un utente
    [Collection("App")]
    public class ListeProdottiTests
    {
        /// <summary>
        /// Gives the item a new GUID only when it has none and sends it under the given message
        /// name. It then blocks until NumCode turns positive, which the tests take as the sign that
        /// the save has gone through. The same instance is returned, so callers keep a reference
        /// whose Id matches the stored record.
        /// </summary>
        static T Salva<T>(T item, string messaggio) where T : Item
        {
            item.Id = item.Id ?? Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        /// <summary>
        /// Every list page here names its list ItemsListView, so one lookup serves all of them.
        /// </summary>
        static ListView Lista(Page page) => page.FindByName<ListView>("ItemsListView");

        // il pulsante della riga dell'oggetto, con la conferma di chi elimina
        static void Premi(ListView lista, object item, string testo)
        {
            // The item must be among the list's items. Its index picks the matching ViewCell row,
            // and the first button in that row with the given text is clicked.
            int i = lista.Items.ToList().IndexOf(item);
            // Every dialog is accepted while the button runs, so a delete confirmation answers
            // yes. The finally restores the handler that cancels dialogs, even when no such button
            // is found.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                ((ViewCell)lista.Rows[i]).View.Descendants().OfType<Button>().First(b => b.Text == testo).SendClicked();
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
        }

        /// <summary>
        /// Text of the most recent logged dialog, used to read a warning raised by a tap.
        /// </summary>
        static string UltimoAvviso => Dialogs.Log.Last().Message;

        [Fact]
        public void Gli_arrivi_si_mostrano_dal_piu_recente_si_cercano_si_aprono_e_si_eliminano()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var fornitore = Salva(new Fornitore { Nome = "Agricola Viola", Attivo = true }, "AddFornitore");
            // Two days old, so it must be listed after today's arrival.
            var vecchio = Salva(new Arrivo { IdFornitore = fornitore.Id, DataArrivo = DateTime.Today.AddDays(-2), Peso = 10 }, "AddArrivo");
            var lotto = Salva(new Lotto { BarCode = "VIOLA-1", IdFornitore = fornitore.Id, CodiceArticolo = "PERA", Attivo = true }, "AddLotto");
            // The new arrival carries the lot, which is expected to be removed together with it.
            var nuovo = Salva(new Arrivo { IdFornitore = fornitore.Id, DataArrivo = DateTime.Today, Peso = 20, IdLotti = { lotto.Id } }, "AddArrivo");

            var page = new ArriviPage();
            var nav = Apri(page, true);
            // Only this supplier's arrivals are compared, since the shared store may hold others.
            var righe = Lista(page).Items.Cast<Arrivo>().Where(o => o.IdFornitore == fornitore.Id);
            // Newest first: today's arrival, then the one from two days ago.
            Assert.Equal(new[] { nuovo.Id, vecchio.Id }, righe.Select(o => o.Id));

            var cerca = page.FindByName<SearchBar>("searchbar1");
            // The search bar starts hidden. Cerca shows it, and the same toolbar item hides it
            // again further down.
            Assert.False(cerca.IsVisible);
            Tocca(page, "Cerca");
            // Lower-case text still finds both arrivals of the supplier.
            cerca.Text = "viola";
            Assert.Equal(2, Lista(page).Items.Count());
            Lista(page).TapItem(nuovo);
            var aperto = Assert.IsType<NewArrivoPage>(nav.CurrentPage);
            Assert.Equal((nuovo.Id, fornitore.Id), (aperto.Item.Id, aperto.Item.IdFornitore));
            // The edit page works on a copy, not on the listed instance.
            Assert.NotSame(nuovo, aperto.Item);
            Ui.Wait(nav.PopAsync());
            Tocca(page, "Aggiungi");
            // Aggiungi opens a blank arrival with no lots.
            Assert.True(Assert.IsType<NewArrivoPage>(nav.CurrentPage).Item.Lotti.Count == 0);
            Ui.Wait(nav.PopAsync());
            Tocca(page, "Cerca");
            Assert.False(cerca.IsVisible);

            Premi(Lista(page), nuovo, "Elimina");
            // Deleting the arrival must also remove its lot from the lots store. Both removals
            // complete asynchronously, hence the wait on both.
            Ui.Until(() => AppManager.Arrivi.GetItem(nuovo.Id) == null && AppManager.Lotti.GetItem(lotto.Id) == null);
            Assert.Equal(new[] { vecchio.Id }, Lista(page).Items.Cast<Arrivo>().Where(o => o.IdFornitore == fornitore.Id).Select(o => o.Id));
            // Checks the data store itself, not only the in-memory list.
            Assert.DoesNotContain(Ui.Wait(AppManager.Arrivi.DataStore.GetItemsAsyncDirect(null)), o => o.Id == nuovo.Id);
        }

        [Fact]
        public void La_lista_delle_pesate_cerca_apre_ed_elimina()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var cliente = Salva(new Cliente { Nome = "Osteria Grigia", Attivo = true }, "AddCliente");
            var nuova = Salva(new Pesata { IdCliente = cliente.Id, Causale = CausalePesata.Vendita, Attivo = true, Data = DateTime.Today }, "AddPesata");

            var page = new PesatePage();
            var nav = Apri(page, true);
            // The client's name in lower case is enough to find the weighing.
            page.FindByName<SearchBar>("searchbar1").Text = "grigia";
            var pesata = Assert.IsType<Pesata>(Assert.Single(Lista(page).Items));
            Assert.Equal(nuova.Id, pesata.Id);
            Lista(page).TapItem(pesata);
            var aperta = Assert.IsType<SelectStockPage>(nav.CurrentPage);
            Assert.Equal(pesata.Id, aperta.Pesata.Id);
            // Tapping opens stock selection on a copy of the weighing.
            Assert.NotSame(pesata, aperta.Pesata);
            Ui.Wait(nav.PopAsync());
            Tocca(page, "Aggiungi");
            // Aggiungi starts a different weighing, so its Id differs from the listed one.
            Assert.NotEqual(pesata.Id, Assert.IsType<SelectStockPage>(nav.CurrentPage).Pesata.Id);
            Ui.Wait(nav.PopAsync());

            Premi(Lista(page), pesata, "Elimina");
            // The delete is asynchronous, so the test waits for the store before reading the data
            // store.
            Ui.Until(() => AppManager.Pesate.GetItem(pesata.Id) == null);
            Assert.DoesNotContain(Ui.Wait(AppManager.Pesate.DataStore.GetItemsAsyncDirect(null)), o => o.Id == pesata.Id);
        }

        [Fact]
        public void La_pesata_messa_in_un_DDT_non_e_piu_da_registrare_e_il_DDT_sta_nella_sua_causale()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var cliente = Salva(new Cliente { Nome = "Mercato Azzurro", Attivo = true }, "AddCliente");
            // A crate the lot refers to through IdImballo, with VAT code 0.
            var cassa = Salva(new Imballo { Codice = "CP-AZZ", Descrizione = "Cassa", CodiceIVA = new CodiceIVA { Codice = "0" } }, "AddImballo");
            var pesata = new Pesata { IdCliente = cliente.Id, Causale = CausalePesata.Vendita, Attivo = true, Data = DateTime.Today };
            // One crate of 10 net at price 2, on a lot built in place rather than saved on its
            // own.
            pesata.Lotti.Add(new LottoOrdinato { Id = Guid.NewGuid().ToString(), Lotto = new Lotto { Id = Guid.NewGuid().ToString(), BarCode = "AZZ-1", IdImballo = cassa.Id }, NumeroColli = 1, Netto = 10, Prezzo = 2 });
            Salva(pesata, "AddPesata");

            // nuovo DDT dalla lista dei DDT, con la pesata del cliente
            var ddt = new DocUscitaPage(CausaleDocumentoUscita.DDT);
            var nav = Apri(ddt, true);
            Tocca(ddt, "Aggiungi");
            // The first tab of the new document holds its general data and the document being
            // edited.
            var generale = (NewDocUscitaPage)Assert.IsType<NewDocUscitaTabbedPage>(nav.CurrentPage).Children[0];
            var doc = generale.Item;
            Assert.Equal(CausaleDocumentoUscita.DDT, doc.Causale);
            // The Pesate button opens the selection of weighings, which loads asynchronously,
            // hence the wait before looking for this weighing's row.
            generale.Descendants().OfType<Button>().First(b => b.Text == "Pesate").SendClicked();
            var scelta = Lista(Assert.IsType<SelectPesatePage>(nav.CurrentPage));
            Ui.Until(() => scelta.Items.OfType<SelectPesate>().Any(o => o.Pesata.Id == pesata.Id));
            int i = scelta.Items.ToList().FindIndex(o => (o as SelectPesate)?.Pesata.Id == pesata.Id);
            ((ViewCell)scelta.Rows[i]).View.Descendants().OfType<Switch>().Single().SendToggle();
            Tocca((Page)nav.CurrentPage, "Seleziona");
            Tocca(generale, "Salva");
            // Saving returns to the DDT list and stamps the weighing with the document's Id.
            Ui.Until(() => nav.CurrentPage == ddt && AppManager.Pesate.GetItem(pesata.Id)?.IdDocumento == doc.Id);
            Assert.DoesNotContain(AppManager.Pesate.GetPesateNonRegistrati(), o => o.Id == pesata.Id);
            var registrata = Ui.Wait(AppManager.Pesate.DataStore.GetItemsAsyncDirect(null)).Single(o => o.Id == pesata.Id);
            // The stored weighing carries the document's Id, its DDT type and its number.
            Assert.Equal((doc.Id, CausaleDocumentoUscita.DDT, doc.NumeroDocumento), (registrata.IdDocumento, registrata.TipoDocumento, registrata.NumeroDocumento));

            // sta tra i DDT, non tra le fatture; si cerca e si riapre con il suo numero
            Assert.DoesNotContain(Lista(new DocUscitaPage(CausaleDocumentoUscita.Fattura)).Items.Cast<DocumentoUscita>(), o => o.Id == doc.Id);
            // The search matches on the client's name.
            ddt.FindByName<SearchBar>("searchbar1").Text = "azzurro";
            var salvato = Assert.IsType<DocumentoUscita>(Assert.Single(Lista(ddt).Items));
            Lista(ddt).TapItem(salvato);
            var riaperto = (NewDocUscitaPage)Assert.IsType<NewDocUscitaTabbedPage>(nav.CurrentPage).Children[0];
            // Reopening from the list yields the same document, with the same number.
            Assert.Equal((doc.Id, doc.Numero), (riaperto.Item.Id, riaperto.Item.Numero));
            Ui.Wait(nav.PopAsync());

            // in scelta manda il documento toccato
            DocumentoUscita mandato = null;
            // In choice mode the page sends the tapped document on this message. The finally
            // unsubscribes so the handler doesn't outlive the test.
            MessagingCenter.Subscribe<DocumentoUscita>(this, "SelectDocUscita", d => mandato = d);
            try
            {
                var scegli = new DocUscitaPage(true);
                nav.PushAsync(scegli);
                Lista(scegli).TapItem(salvato);
                // The very instance from the list is sent, and the choice page closes itself,
                // leaving the DDT list on top.
                Assert.Same(salvato, mandato);
                Assert.Same(ddt, nav.CurrentPage);
            }
            finally
            {
                MessagingCenter.Unsubscribe<DocumentoUscita>(this, "SelectDocUscita");
            }

            // eliminato il DDT, la pesata torna da registrare
            Premi(Lista(ddt), salvato, "Elimina");
            // Deleting the DDT clears IdDocumento on its weighing, which therefore becomes
            // unregistered again.
            Ui.Until(() => AppManager.DDTUscita.GetItem(doc.Id) == null && AppManager.Pesate.GetItem(pesata.Id)?.IdDocumento == null);
            Assert.Contains(AppManager.Pesate.GetPesateNonRegistrati(), o => o.Id == pesata.Id);
            Assert.DoesNotContain(Ui.Wait(AppManager.DDTUscita.DataStore.GetItemsAsyncDirect(null)), o => o.Id == doc.Id);
        }

        [Fact]
        public void Il_DDT_gia_fatturato_non_si_riapre_se_non_dall_amministrazione()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var cliente = Salva(new Cliente { Nome = "Bar Indaco", Attivo = true }, "AddCliente");
            // A DDT, then a deferred invoice listing it among Riferiti, which makes it an invoiced
            // DDT.
            var ddt = Salva(new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Numero = 501, Data = DateTime.Today, Cliente = cliente }, "AddDocUscita");
            var fattura = new DocumentoUscita { Causale = CausaleDocumentoUscita.FatturaDifferita, Numero = 502, Data = DateTime.Today, Cliente = cliente };
            fattura.Riferiti.Add(ddt.Id);
            Salva(fattura, "AddDocUscita");

            var page = new DocUscitaPage();
            var nav = Apri(page, true);
            // Postazione is global state, so the finally sets it back to Amministrativa whatever
            // the assertions do.
            AppManager.Postazione = TipoPostazione.Dirigente;
            try
            {
                Lista(page).TapItem(AppManager.DDTUscita.GetItem(ddt.Id));
                // From a Dirigente post, tapping the invoiced DDT only shows this warning and
                // stays on the list.
                Assert.Equal("Non è possibile modificare un DDT già fatturato!", UltimoAvviso);
                Assert.Same(page, nav.CurrentPage);
            }
            finally
            {
                AppManager.Postazione = TipoPostazione.Amministrativa;
            }
            // From the administrative post, the same tap opens the DDT for editing.
            Lista(page).TapItem(AppManager.DDTUscita.GetItem(ddt.Id));
            Assert.Equal(ddt.Id, ((NewDocUscitaPage)Assert.IsType<NewDocUscitaTabbedPage>(nav.CurrentPage).Children[0]).Item.Id);
        }

        [Fact]
        public void I_documenti_in_entrata_della_causale_si_cercano_si_aprono_si_scelgono_e_si_eliminano()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var fornitore = Salva(new Fornitore { Nome = "Agricola Ocra", Attivo = true }, "AddFornitore");
            var ddt = Salva(new DocumentoIngresso { Causale = CausaleDocumentoIngresso.DDTAcquisto, Numero = 11, Data = DateTime.Today, Fornitore = fornitore }, "AddDocIngresso");
            var servizi = Salva(new DocumentoIngresso { Causale = CausaleDocumentoIngresso.FatturaAcquisto, Numero = 12, Data = DateTime.Today, Fornitore = fornitore, IsServizio = true }, "AddDocIngresso");

            // The page is limited to DDTAcquisto, so the same supplier's service invoice is not
            // listed.
            var page = new DocIngressoPage(CausaleDocumentoIngresso.DDTAcquisto);
            var nav = Apri(page, true);
            Assert.Contains(ddt, Lista(page).Items.Cast<DocumentoIngresso>());
            Assert.DoesNotContain(servizi, Lista(page).Items.Cast<DocumentoIngresso>());
            page.FindByName<SearchBar>("searchbar1").Text = "ocra";
            // The search leaves exactly this document.
            Assert.Equal(new object[] { ddt }, Lista(page).Items);
            Lista(page).TapItem(ddt);
            var aperto = Assert.IsType<NewDocIngressoTabbedPage>(nav.CurrentPage);
            var apertoDoc = ((NewDocIngressoPage)aperto.Children[0]).Item;
            Assert.Equal(ddt.Id, apertoDoc.Id);
            // The edit page works on a copy of the listed document.
            Assert.NotSame(ddt, apertoDoc);
            Ui.Wait(nav.PopAsync());
            Tocca(page, "Aggiungi");
            // Aggiungi starts a document with the list's causale.
            Assert.Equal(CausaleDocumentoIngresso.DDTAcquisto, ((NewDocIngressoPage)Assert.IsType<NewDocIngressoTabbedPage>(nav.CurrentPage).Children[0]).Item.Causale);
            Ui.Wait(nav.PopAsync());

            // tutti i documenti: quello di servizi si apre nella sua pagina; in scelta si manda il documento
            var tutti = new DocIngressoPage();
            nav.PushAsync(tutti);
            Lista(tutti).TapItem(servizi);
            Assert.Equal(servizi.Id, Assert.IsType<NewDocServiziIngressoPage>(nav.CurrentPage).Item.Id);
            Ui.Wait(nav.PopAsync());
            // Two pops: the first closes the service page, the second closes the all-documents
            // list, returning to the DDT list.
            Ui.Wait(nav.PopAsync());
            DocumentoIngresso mandato = null;
            // Choice mode sends the tapped document on SelectDocIngresso and then closes itself.
            // The finally unsubscribes the handler.
            MessagingCenter.Subscribe<DocumentoIngresso>(this, "SelectDocIngresso", d => mandato = d);
            try
            {
                var scegli = new DocIngressoPage(true);
                nav.PushAsync(scegli);
                Lista(scegli).TapItem(ddt);
                Assert.Same(ddt, mandato);
                Assert.Same(page, nav.CurrentPage);
            }
            finally
            {
                MessagingCenter.Unsubscribe<DocumentoIngresso>(this, "SelectDocIngresso");
            }

            // Deletes through the row button with confirmation accepted, then waits for the
            // asynchronous removal.
            Premi(Lista(page), ddt, "Elimina");
            Ui.Until(() => AppManager.DDTIngresso.GetItem(ddt.Id) == null);
            Assert.DoesNotContain(Ui.Wait(AppManager.DDTIngresso.DataStore.GetItemsAsyncDirect(null)), o => o.Id == ddt.Id);
        }
    }
}
