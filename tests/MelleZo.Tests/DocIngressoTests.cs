/*
 * Exercises the purchase-document pages on a bare NavigationPage. Seed helpers publish items
 * through MessagingCenter and wait for a NumCode. The pages are pushed and driven by clicking
 * buttons, filling Entry fields and toggling switches in grouped lists. Results are read back from
 * the DDTIngresso data store. Lookups for VAT codes, packaging, products and payment terms reuse a
 * record with the same code when one is loaded, so repeated runs against the same stores don't
 * create duplicates.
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
    // Documenti di acquisto: fattura di servizi, DDT con arrivi, lotti e imballi, fattura differita dei DDT con i pagamenti
    [Collection("App")]
    public class DocIngressoTests
    {
        static NavigationPage Apri()
        {
            // A blank ContentPage as root gives pushed pages something to pop back to;
            // SendAppearing fires the navigation page's appearing event.
            var nav = new NavigationPage(new ContentPage());
            nav.SendAppearing();
            return nav;
        }

        static T Mostra<T>(NavigationPage nav, T page) where T : Page
        {
            // The push is not awaited; the wait on CurrentPage is what makes the page ready when
            // Mostra returns.
            nav.PushAsync(page);
            Ui.Until(() => nav.CurrentPage == page);
            return page;
        }

        static T Salva<T>(T item, string messaggio) where T : Item
        {
            // NumCode becoming positive is the signal that the store has handled the message, so
            // the message name must be one the store listens to ("AddCodIva", "AddFornitore",
            // "AddLotto", …).
            item.Id = item.Id ?? Guid.NewGuid().ToString();
            MessagingCenter.Send(item, messaggio);
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        /// <summary>
        /// Returns a loaded VAT code with that Codice, creating one only if none exists. When the
        /// code exists, the percentage argument is ignored.
        /// </summary>
        static CodiceIVA Iva(string codice, decimal percentuale)
            => AppManager.CodiciIVA.Items.FirstOrDefault(o => o.Codice == codice)
               ?? Salva(new CodiceIVA { Codice = codice, Descrizione = "IVA " + codice, PercentualeIVA = percentuale }, "AddCodIva");

        /// <summary>
        /// A six-character hex suffix from a new Guid makes each supplier name unique, so earlier
        /// runs leave no same-named supplier in the picker.
        /// </summary>
        static Fornitore NuovoFornitore(string nome) => Salva(new Fornitore { Nome = nome + " " + Guid.NewGuid().ToString("N").Substring(0, 6) }, "AddFornitore");

        /// <summary>
        /// Message of the most recent dialog in Dialogs.Log; Last throws if nothing was logged.
        /// </summary>
        static string UltimoAvviso => Dialogs.Log.Last().Message;

        /// <summary>
        /// Reads straight from the data store, not the cached Items, so it shows what was actually
        /// saved; it returns null when no document has that Id.
        /// </summary>
        static DocumentoIngresso SulServer(string id) => Ui.Wait(AppManager.DDTIngresso.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);

        /// <summary>
        /// Flattens a grouped ListView into the cells of all its groups.
        /// </summary>
        static IEnumerable<Cell> Righe(ListView lista) => lista.Groups.SelectMany(g => g.Cells);

        // La riga della lista raggruppata con quel contesto: accende il suo interruttore
        static void Scegli(ListView lista, Func<object, bool> riga)
            => ((ViewCell)Righe(lista).First(c => riga(c.BindingContext))).View.Descendants().OfType<Switch>().Single().SendToggle();

        [Fact]
        public void La_fattura_di_servizi_ricevuta_somma_le_righe_e_si_salva_sul_server()
        {
            // Ui.Start, then AvviaApp, then the seeds: every fact here keeps this order.
            Ui.Start();
            StoreTests.AvviaApp();
            Iva("22", 22);
            var fornitore = NuovoFornitore("Consulenze Neri");
            var nav = Apri();
            var page = Mostra(nav, new NewDocServiziIngressoPage());
            DocumentoIngresso salvata = null;
            // The SalvaNuovo handler captures the saved document, so it can be compared by
            // reference with page.Item.
            page.SalvaNuovo += (s, d) => salvata = d;

            // The supplier is picked on FornitoriPage: the test waits until the new supplier is
            // listed, taps it, and the page pops back with Item.Fornitore set.
            Bottone(page, "Fornitore").SendClicked();
            var fornitori = Assert.IsType<FornitoriPage>(nav.CurrentPage);
            Ui.Until(() => fornitori.FindByName<ListView>("ItemsListView").Items.OfType<Fornitore>().Any(f => f.Id == fornitore.Id));
            fornitori.FindByName<ListView>("ItemsListView").TapItem(AppManager.Fornitori.GetItem(fornitore.Id));
            Ui.Until(() => nav.CurrentPage == page);
            Assert.Equal(fornitore.Id, page.Item.Fornitore.Id);
            Campo(page, "Numero").Text = "41";

            // Three lines: 2 × 150, 1 × 80 and 1 × 5. The third is deleted below, so the totals
            // count only the first two.
            foreach (var (descrizione, quanto, prezzo) in new[] { ("Consulenza", "2", "150"), ("Trasferta", "1", "80"), ("Da togliere", "1", "5") })
            {
                Bottone(page, "Aggiungi servizio").SendClicked();
                var servizio = Assert.IsType<NewServizioPage>(nav.CurrentPage);
                Campo(servizio, "Descrizione").Text = descrizione;
                Campo(servizio, "Quantità").Text = quanto;
                Campo(servizio, "Prezzo").Text = prezzo;
                Tocca(servizio, "Salva");
                Ui.Until(() => nav.CurrentPage == page);
            }
            var lista = page.FindByName<ListView>("ServiziListView");
            Assert.Equal(3, lista.Items.Count());

            // The handler auto-accepts so the delete confirmation goes through; it is reset to
            // CancelAtOnce right after, so later dialogs are dismissed.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            Bottone(lista.Rows[2], "Elimina").SendClicked();
            Ui.Until(() => page.Item.Servizi.Count == 2);
            Dialogs.Handler = Dialogs.CancelAtOnce;
            // 300 + 80 = 380 taxable; 22% gives 83.6 VAT and a total of 463.6.
            Assert.Equal((380m, 83.6m, 463.6m), (page.Item.Imponibile, page.Item.IVA, page.Item.Totale));

            Tocca(page, "Salva");
            // Waits both for the page to be popped and for the document to reach the server, then
            // reloads it to check the fields after the round trip.
            Ui.Until(() => nav.CurrentPage != page && SulServer(page.Item.Id) != null);
            var letta = SulServer(page.Item.Id);
            Assert.Same(page.Item, salvata);
            Assert.True(letta.IsServizio);
            // The services invoice is stored with causale FatturaAcquisto and the number typed as
            // the text "41".
            Assert.Equal((41, fornitore.Id, CausaleDocumentoIngresso.FatturaAcquisto), (letta.Numero, letta.Fornitore.Id, letta.Causale));
            Assert.Equal(new[] { "Consulenza", "Trasferta" }, letta.Servizi.Select(s => s.Descrizione));
            Assert.Equal(463.6m, letta.Totale);
        }

        [Fact]
        public void Il_DDT_prende_lotti_dagli_arrivi_e_imballi_e_la_fattura_differita_lo_riferisce_con_i_pagamenti()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            var iva = Iva("4", 4);
            var ivaImb = Iva("22", 22);
            // "contanti" terms are looked up case-insensitively and created with a 100% immediate
            // payment if missing; the deferred invoice's payment field is later expected to show
            // them.
            if (!AppManager.TerminiPagamento.Items.Any(o => o.Codice.ToLower() == "contanti"))
                Salva(new TerminiPagamento { Codice = "contanti", Descrizione = "Contanti", Immediato = new AtomPagamento { ImportoPercentuale = 100 } }, "AddTP");
            var cassa = AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == "CASSA10")
                ?? Salva(new Imballo { Codice = "CASSA10", Descrizione = "Cassa legno", Prezzo = 0.5m, CodiceIVA = ivaImb }, "AddImballo");
            var fornitore = NuovoFornitore("Ortofrutta Rossi");
            var susina = AppManager.Prodotti.Items.FirstOrDefault(o => o.Codice == "SUSINA") ?? Salva(new Prodotto { Codice = "SUSINA", Descrizione = "Susina", GiorniScadenza = 10, CodiceIVA = iva }, "AddProdotto");
            // The lot holds 100 units at cost 1.5 in 10 packages at 4% VAT. It is tied by Id to
            // the new supplier and the product, and its BarCode carries a random suffix.
            var lotto = Salva(new Lotto
            {
                BarCode = "ING-" + Guid.NewGuid().ToString("N").Substring(0, 6), IdFornitore = fornitore.Id, IdArticolo = susina.Id, CodiceArticolo = "SUSINA",
                Costo = 1.5m, QuantoDisponibile = 100, Colli = 10, CodiceIVA = iva, DataCreazione = DateTime.Today, DataScadenza = DateTime.Today.AddDays(5)
            }, "AddLotto");
            // A purchase arrival listing only that lot; choosing it in the DDT brings in the
            // supplier and the lot.
            var arrivo = Salva(new Arrivo { IdFornitore = fornitore.Id, DataArrivo = DateTime.Today, Causale = CausaleArrivo.Acquisto, IdLotti = { lotto.Id } }, "AddArrivo");
            var nav = Apri();

            // DDT: fornitore e lotti dall'arrivo scelto
            var ddt = Mostra(nav, new NewDocIngressoTabbedPage(CausaleDocumentoIngresso.DDTAcquisto));
            var ddtDoc = ((NewDocIngressoPage)ddt.Children[0]).Item;
            // The DDT page must have exactly these tabs, because later lines reach them by index:
            // 0 general, 1 packaging, 2 payments.
            Assert.Equal(new[] { "Generale", "Imballi", "Pagamenti" }, ddt.Children.Select(c => c.Title));
            var generale = (NewDocIngressoPage)ddt.Children[0];
            Bottone(generale, "Arrivi").SendClicked();
            var arrivi = Assert.IsType<SelectArriviPage>(nav.CurrentPage);
            var listaArrivi = arrivi.FindByName<ListView>("ItemsListView");
            Ui.Until(() => Righe(listaArrivi).Any(c => (c.BindingContext as SelectArrivi)?.Arrivo.Id == arrivo.Id));
            // Toggles the switch in the arrival's row; "Seleziona" then returns to the DDT with
            // the selection applied.
            Scegli(listaArrivi, o => (o as SelectArrivi)?.Arrivo.Id == arrivo.Id);
            Tocca(arrivi, "Seleziona");
            Ui.Until(() => nav.CurrentPage == ddt);
            Assert.Equal(fornitore.Id, ddtDoc.Fornitore.Id);
            Assert.Equal(new[] { lotto.BarCode }, ddtDoc.Lotti.Select(l => l.BarCode));

            // il costo del lotto si corregge nella sua scheda
            var lotti = generale.FindByName<ListView>("LottiListView");
            // The lot's cost is raised to 2 and confirmed with "Assegna": 100 × 2 = 200 taxable,
            // and 4% gives 8 VAT.
            lotti.TapItem(ddtDoc.Lotti[0]);
            var scheda = Assert.IsType<NewLotto>(nav.CurrentPage);
            Campo(scheda, "Costo").Text = "2";
            Tocca(scheda, "Assegna");
            Ui.Until(() => nav.CurrentPage == ddt);
            Assert.Equal((200m, 8m), (ddtDoc.Imponibile, ddtDoc.IVA));

            // imballi acquistati
            var imballi = (NewDocIngressoImballiPage)ddt.Children[1];
            ddt.CurrentPage = imballi;
            Tocca(imballi, "Aggiungi");
            var riga = Assert.IsType<NewtImballoUsatoPage>(nav.CurrentPage);
            // The code is typed in lower case and still resolves to CASSA10, as the saved document
            // shows. The Picker index is the numeric value of CausaleImballaggio.Acquisto.
            Campo(riga, "Imballo").Text = "cassa10";
            riga.Descendants().OfType<Picker>().First().SendSelect((int)CausaleImballaggio.Acquisto);
            Campo(riga, "Colli").Text = "10";
            Campo(riga, "Prezzo").Text = "0.5";
            Tocca(riga, "Salva");
            Ui.Until(() => nav.CurrentPage == ddt && ddtDoc.Imballi.Count == 1);
            // 10 boxes × 0.5 add 5 taxable at 22% (1.1 VAT): 205 taxable, 9.1 VAT, 214.1 total.
            Assert.Equal((205m, 9.1m, 214.1m), (ddtDoc.Imponibile, ddtDoc.IVA, ddtDoc.Totale));

            // Saving from the packaging tab stores the whole document, with the lot cost and
            // packaging lines.
            Tocca(imballi, "Salva");
            Ui.Until(() => nav.CurrentPage != ddt && SulServer(ddtDoc.Id) != null);
            var letto = SulServer(ddtDoc.Id);
            Assert.Equal((fornitore.Id, 2m, "CASSA10", 214.1m), (letto.Fornitore.Id, letto.Lotti.Single().Costo, letto.Imballi.Single().CodiceImballo, letto.Totale));

            // l'arrivo registrato nel DDT ne porta il riferimento e non si offre più
            Ui.Until(() => AppManager.Arrivi.GetItem(arrivo.Id).IdDocumento == ddtDoc.Id);
            Assert.EndsWith($"Documento: Acquisto n° {ddtDoc.NumeroDocumento} del {ddtDoc.Data:d}", AppManager.Arrivi.GetItem(arrivo.Id).Description);
            Assert.DoesNotContain(AppManager.Arrivi.GetArriviNonRegistrati(), o => o.Id == arrivo.Id);

            // fattura differita: il DDT si sceglie tra quelli non registrati, i pagamenti seguono il totale
            var fattura = Mostra(nav, new NewDocIngressoTabbedPage(CausaleDocumentoIngresso.FatturaDifferitaAcquisto));
            var fatturaDoc = ((NewDocIngressoPage)fattura.Children[0]).Item;
            Bottone(fattura.Children[0], "DDT").SendClicked();
            var scelta = Assert.IsType<SelectDDTPage>(nav.CurrentPage);
            var listaDDT = scelta.FindByName<ListView>("ItemsListView");
            Ui.Until(() => Righe(listaDDT).Any(c => (c.BindingContext as SelectDDT)?.Documento.Id == ddtDoc.Id));
            // Choosing the saved DDT copies its supplier and total into the invoice and records
            // the DDT Id in Riferiti.
            Scegli(listaDDT, o => (o as SelectDDT)?.Documento.Id == ddtDoc.Id);
            Tocca(scelta, "Seleziona");
            Ui.Until(() => nav.CurrentPage == fattura);
            Assert.Equal(new[] { ddtDoc.Id }, fatturaDoc.Riferiti);
            Assert.Equal((fornitore.Id, 214.1m), (fatturaDoc.Fornitore.Id, fatturaDoc.Totale));

            var pagamenti = (NewDocIngressoPagamentiPage)fattura.Children[2];
            fattura.CurrentPage = pagamenti;
            Assert.Equal("contanti", pagamenti.FindByName<Entry>("entry_pagamenti").Text);
            // "Allinea" sets the single payment's amount due to the 214.1 total.
            Tocca(pagamenti, "Allinea");
            Assert.Equal(214.1m, fatturaDoc.Pagamenti.AtomPagamenti.Single().ImportoDovuto);
            Tocca(pagamenti, "Salva");
            Ui.Until(() => nav.CurrentPage != fattura && SulServer(fatturaDoc.Id) != null);
            var registrata = SulServer(fatturaDoc.Id);
            Assert.Equal(new[] { ddtDoc.Id }, registrata.Riferiti);
            Assert.Equal(214.1m, registrata.Pagamenti.AtomPagamenti.Single().ImportoDovuto);

            // il DDT registrato non si offre più
            scelta = Mostra(nav, new SelectDDTPage(new List<string>(), CausaleDocumentoIngresso.DDTAcquisto));
            Assert.DoesNotContain(Righe(scelta.FindByName<ListView>("ItemsListView")), c => (c.BindingContext as SelectDDT)?.Documento.Id == ddtDoc.Id);
        }

        [Fact]
        public void Il_documento_senza_fornitore_o_gia_registrato_non_si_salva()
        {
            Ui.Start();
            StoreTests.AvviaApp();
            Iva("22", 22);
            var fornitore = NuovoFornitore("Servizi Gialli");
            // An existing services invoice number 12 from this supplier, dated today; a new one
            // with the same number must be refused.
            var registrata = Salva(new DocumentoIngresso { Fornitore = fornitore, Causale = CausaleDocumentoIngresso.FatturaAcquisto, Numero = 12, Data = DateTime.Today, IsServizio = true }, "AddDocIngresso");
            var nav = Apri();

            var ddt = Mostra(nav, new NewDocIngressoTabbedPage(CausaleDocumentoIngresso.DDTAcquisto));
            var ddtDoc = ((NewDocIngressoPage)ddt.Children[0]).Item;
            // With no supplier, saving shows the warning and the DDT stays on top; it is popped
            // without awaiting before the next push.
            Tocca(ddt.Children[0], "Salva");
            Assert.Equal("Inserire il fornitore", UltimoAvviso);
            Assert.Same(ddt, nav.CurrentPage);
            nav.PopAsync();

            var page = Mostra(nav, new NewDocServiziIngressoPage());
            Tocca(page, "Salva");
            Assert.Equal("Inserire il fornitore", UltimoAvviso);
            Bottone(page, "Fornitore").SendClicked();
            var fornitori = Assert.IsType<FornitoriPage>(nav.CurrentPage);
            Ui.Until(() => fornitori.FindByName<ListView>("ItemsListView").Items.OfType<Fornitore>().Any(f => f.Id == fornitore.Id));
            fornitori.FindByName<ListView>("ItemsListView").TapItem(AppManager.Fornitori.GetItem(fornitore.Id));
            Ui.Until(() => nav.CurrentPage == page);
            // Number 12 with the same supplier hits the "Documento già registrato" warning, and
            // the page stays open.
            Campo(page, "Numero").Text = "12";
            Tocca(page, "Salva");
            Assert.StartsWith("Documento già registrato", UltimoAvviso);
            Assert.Same(page, nav.CurrentPage);

            // Number 13 saves, and the earlier invoice is still on the server after the refusal.
            Campo(page, "Numero").Text = "13";
            Tocca(page, "Salva");
            Ui.Until(() => SulServer(page.Item.Id) != null);
            Assert.NotNull(SulServer(registrata.Id));
        }
    }
}
