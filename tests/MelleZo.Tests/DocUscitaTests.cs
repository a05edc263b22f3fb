/*
 * Sales-document tests. They seed clients, VAT codes, packaging, weighings, payment terms and
 * carriers through MessagingCenter, open the NewDocUscita pages, and drive pickers, switches,
 * steppers and list taps across the tabs. The saved document is then read back from the DDTUscita
 * data store. The facts cover numbering by causale and year, totals from weighings and packaging,
 * the deferred invoice built from unbilled DDTs, the services invoice, and refusals to save. Avvia
 * runs after Ui.Start and waits for the stores to load before any page is built.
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
    [Collection("App")]
    public class DocUscitaTests
    {
        /// <summary>
        /// All sales documents as read directly from the data store, bypassing the cached items.
        /// </summary>
        static List<DocumentoUscita> SulServer() => Ui.Wait(AppManager.DDTUscita.DataStore.GetItemsAsyncDirect(null));

        /// <summary>
        /// Always assigns a new Guid, replacing any Id already set, then waits until the store
        /// returns the item.
        /// </summary>
        static T Aggiungi<T>(ViewModels.ItemsViewModel<T> store, T item) where T : Item
        {
            item.Id = Guid.NewGuid().ToString();
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        /// <summary>
        /// Asserts that the picker page T is on top and taps the given item in its "ItemsListView";
        /// callers then check that the document page is back on top.
        /// </summary>
        static T Scegli<T>(NavigationPage nav, object item) where T : Page
        {
            var page = Assert.IsType<T>(nav.CurrentPage);
            page.FindByName<ListView>("ItemsListView").TapItem(item);
            return page;
        }

        static void Avvia()
        {
            // The workstation type is set before the app starts. Waiting for LoadComplete on the
            // eight stores these pages use keeps pages from being built over partly loaded lists.
            AppManager.Postazione = TipoPostazione.Amministrativa;
            StoreTests.AvviaApp();
            Ui.Until(() => AppManager.Clienti.LoadComplete && AppManager.CodiciIVA.LoadComplete && AppManager.Imballi.LoadComplete
                && AppManager.Pesate.LoadComplete && AppManager.DDTUscita.LoadComplete && AppManager.TerminiPagamento.LoadComplete
                && AppManager.Vettori.LoadComplete && AppManager.Servizi.LoadComplete);
        }

        static Cliente NuovoCliente(string nome)
        {
            // The client gets one shipping address, which the shipping tab later picks as the
            // destination.
            var cliente = new Cliente { Nome = nome, Attivo = true };
            cliente.IndirizziSpedizione.Add(new IndirizzoSpedizione { Id = Guid.NewGuid().ToString(), Nome = "Magazzino", Indirizzo = "Via Roma 1", Citta = "Padova" });
            return Aggiungi(AppManager.Clienti, cliente);
        }

        /// <summary>
        /// Italiano goes with the comma-decimal strings ("15,0", "250,00") asserted on the
        /// packaging tab.
        /// </summary>
        [Fact, Italiano]
        public void Il_documento_di_vendita_si_numera_prende_pesate_imballi_pagamenti_e_spedizione_si_salva_e_si_elimina()
        {
            Ui.Start();
            Avvia();
            int anno = DateTime.Today.Year;
            // Numbering seeds: DDT 7000 this year, DDT 8000 last year (not counted for this year),
            // and Fattura 9000 this year. The next DDT is therefore 7001 and the next Fattura
            // 9001.
            var aperto = Aggiungi(AppManager.DDTUscita, new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Numero = 7000, Data = new DateTime(anno, 1, 2), Cliente = new Cliente { Nome = "Altro" }, Nuovo = false });
            Aggiungi(AppManager.DDTUscita, new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Numero = 8000, Data = new DateTime(anno - 1, 6, 1), Cliente = new Cliente { Nome = "Altro" } });
            Aggiungi(AppManager.DDTUscita, new DocumentoUscita { Causale = CausaleDocumentoUscita.Fattura, Numero = 9000, Data = new DateTime(anno, 1, 3), Cliente = new Cliente { Nome = "Altro" } });
            var cliente = NuovoCliente("Frutta Rossi");
            var iva10 = Aggiungi(AppManager.CodiciIVA, new CodiceIVA { Codice = "10", PercentualeIVA = 10, Descrizione = "10%" });
            var iva22 = Aggiungi(AppManager.CodiciIVA, new CodiceIVA { Codice = "22", PercentualeIVA = 22, Descrizione = "22%" });
            var cassa = Aggiungi(AppManager.Imballi, new Imballo { Codice = "CP40", Descrizione = "Cassa plastica", Cauzione = 1, Prezzo = 0.5m, CodiceIVA = iva22 });
            // Both lots use cassa (deposit 1, price 0.5, 22% VAT): apples 100 at price 2 in 10
            // packages, pears 50 at price 1 in 5 packages, both at 10% VAT.
            var lotto = new Lotto { Id = Guid.NewGuid().ToString(), BarCode = "L0001", CodiceArticolo = "MEL", DescArticolo = "Mele", CodiceIVA = iva10, IdImballo = cassa.Id, Colli = 10, QuantoDisponibile = 100, Costo = 1 };
            var pesata = new Pesata { IdCliente = cliente.Id, Causale = CausalePesata.Vendita, Attivo = true, Data = DateTime.Today };
            pesata.Lotti.Add(new LottoOrdinato { Id = Guid.NewGuid().ToString(), Lotto = lotto, Netto = 100, NumeroColli = 10, Prezzo = 2 });
            var lotto2 = new Lotto { Id = Guid.NewGuid().ToString(), BarCode = "L0003", CodiceArticolo = "PER", DescArticolo = "Pere", CodiceIVA = iva10, IdImballo = cassa.Id, Colli = 5, QuantoDisponibile = 50, Costo = 1 };
            pesata.Lotti.Add(new LottoOrdinato { Id = Guid.NewGuid().ToString(), Lotto = lotto2, Netto = 50, NumeroColli = 5, Prezzo = 1 });
            Aggiungi(AppManager.Pesate, pesata);
            var contanti = Aggiungi(AppManager.TerminiPagamento, new TerminiPagamento { Codice = "contanti-f", Immediato = new AtomPagamento { Day = 0, ImportoPercentuale = 100 } });
            var vettore = Aggiungi(AppManager.Vettori, new Vettore { Nome = "Trasporti Veloci", Attivo = true });

            // nuovo documento dalla lista (DDT): prende il numero successivo della causale nell'anno
            var tab = new NewDocUscitaTabbedPage(CausaleDocumentoUscita.DDT);
            var nav = Apri(tab, true);
            var generale = Assert.IsType<NewDocUscitaPage>(tab.Children[0]);
            var doc = generale.Item;
            Assert.Equal(7001, doc.Numero);
            // Changing the causale on a new document renumbers it to the next Fattura.
            Vista<Picker>(generale, p => p.Title == "Causale").SendSelect((int)CausaleDocumentoUscita.Fattura);
            Assert.Equal(9001, doc.Numero);

            // un documento aperto tiene il suo numero; cambiata la causale, prende il successivo di quella
            var esistente = (NewDocUscitaPage)new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(aperto)).Children[0];
            Assert.Equal(7000, esistente.Item.Numero);
            Vista<Picker>(esistente, p => p.Title == "Causale").SendSelect((int)CausaleDocumentoUscita.Fattura);
            Assert.Equal(9001, esistente.Item.Numero);

            // le pesate del cliente danno cliente, righe e imballi
            Bottone(generale, "Pesate").SendClicked();
            var scelta = Assert.IsType<SelectPesatePage>(nav.CurrentPage);
            var righe = scelta.FindByName<ListView>("ItemsListView");
            Ui.Until(() => righe.Items.OfType<SelectPesate>().Any(o => o.Pesata.Id == pesata.Id));
            // The index found in Items is used on Rows, so the switch toggled is the one in the
            // weighing's row.
            int i = righe.Items.ToList().FindIndex(o => (o as SelectPesate)?.Pesata.Id == pesata.Id);
            Vista<Switch>(righe.Rows[i], s => true).SendToggle();
            Tocca(scelta, "Seleziona");
            Assert.Same(tab, nav.CurrentPage);
            Assert.Equal(cliente.Id, doc.Cliente.Id);
            Assert.Equal("Frutta Rossi", generale.FindByName<Entry>("entry_fornitore").Text);
            Assert.Equal(new[] { 100m, 50m }, doc.LottiOrdinati.Select(o => o.Netto));
            // 100 × 2 + 50 × 1 = 250 taxable; 10% gives 25 VAT; 15 packages × deposit 1 give 15
            // deposit; the total is 250 + 25 + 15 = 290.
            Assert.Equal((250m, 25m, 15m, 290m), (doc.Imponibile, doc.IVA, doc.Cauzione, doc.Totale));

            // la scheda degli imballi mostra gli imballi e i totali di entrambi i lotti
            var imballi = Assert.IsType<NewDocUscitaImballiPage>(tab.Children[1]);
            tab.CurrentPage = imballi;
            // One packaging row: code CP40 and the 15 packages summed across both lots. The labels
            // that follow repeat the quantities and the totals.
            Assert.Equal("CP40 15,0", string.Join(" ", imballi.FindByName<ListView>("ImbListView").Rows.Select(r => string.Join(" ", r.Descendants().OfType<Label>().Take(2).Select(l => l.Text)))));
            Assert.Equal(new[] { "15,0", "15,0", "250,00", "25,00", "290,00" }, ((StackLayout)imballi.Content).Children.OfType<Label>().Select(l => l.Text));

            // il prezzo di riga e la causale dell'imballo cambiano i totali
            Vista<Stepper>(generale.FindByName<ListView>("LottiListView").Rows[0], s => true).SendIncrement();
            Vista<Picker>(imballi.FindByName<ListView>("ImbListView").Rows[0], p => true).SendSelect((int)CausaleImballaggio.Venduto);
            Assert.Equal((258.5m, 26.75m, 0m, 285.25m), (doc.Imponibile, doc.IVA, doc.Cauzione, doc.Totale));

            // pagamento in contanti, saldato
            var pagamenti = Assert.IsType<NewDocUscitaPagamentiPage>(tab.Children[2]);
            // "..." opens the payment terms. Picking contanti-f (100% immediate) and toggling the
            // first instalment row set the immediate amount to the full 285.25.
            Bottone(pagamenti, "...").SendClicked();
            Scegli<TerminiPagamentoPage>(nav, AppManager.TerminiPagamento.GetItem(contanti.Id));
            Assert.Same(tab, nav.CurrentPage);
            var rate = pagamenti.FindByName<ListView>("PagamentiListView");
            Vista<Switch>(rate.Rows[0], s => true).SendToggle();
            Assert.Equal(285.25m, doc.Pagamenti.Immediato.Importo);

            // spedizione con vettore all'indirizzo del cliente
            var spedizione = Assert.IsType<NewDocUscitaSpedizionePage>(tab.Children[3]);
            // The Picker index is the Trasporto.Vettore value. The first button then picks the
            // address and the second the carrier, so the test relies on button order.
            Vista<Picker>(spedizione, p => true).SendSelect((int)Trasporto.Vettore);
            Assert.True(spedizione.IsVettore);
            var tasti = spedizione.Descendants().OfType<Button>().ToList();
            tasti[0].SendClicked();
            Scegli<IndirizziPage>(nav, AppManager.Clienti.GetItem(cliente.Id).IndirizziSpedizione[0]);
            tasti[1].SendClicked();
            Scegli<VettoriPage>(nav, AppManager.Vettori.GetItem(vettore.Id));
            Assert.Same(tab, nav.CurrentPage);

            // Saving from the shipping tab pops the tabbed page. The server copy must keep the new
            // causale, number 9001, the totals and the shipping data.
            Tocca(spedizione, "Salva");
            Assert.NotSame(tab, nav.CurrentPage);
            Ui.Until(() => AppManager.DDTUscita.GetItem(doc.Id) != null);
            var salvato = SulServer().Single(o => o.Id == doc.Id);
            Assert.Equal((CausaleDocumentoUscita.Fattura, 9001, cliente.Id), (salvato.Causale, salvato.Numero, salvato.Cliente.Id));
            Assert.Equal((258.5m, 26.75m, 285.25m), (salvato.Imponibile, salvato.IVA, salvato.Totale));
            Assert.Equal(285.25m, salvato.Pagamenti.Immediato.Importo);
            Assert.Equal((Trasporto.Vettore, vettore.Id, "Via Roma 1"), (salvato.DatiSpedizione.Trasporto, salvato.DatiSpedizione.Vettore.Id, salvato.DatiSpedizione.Spedizione.Indirizzo));

            // EliminaDocumento must remove the document from both the cached list and the data
            // store.
            AppManager.DDTUscita.EliminaDocumento(AppManager.DDTUscita.GetItem(doc.Id));
            Ui.Until(() => AppManager.DDTUscita.GetItem(doc.Id) == null);
            Assert.DoesNotContain(SulServer(), o => o.Id == doc.Id);
        }

        [Fact]
        public void La_fattura_differita_riprende_i_DDT_del_cliente_che_poi_non_sono_piu_da_fatturare()
        {
            Ui.Start();
            Avvia();
            var cliente = NuovoCliente("Verdure Neri");
            var iva4 = Aggiungi(AppManager.CodiciIVA, new CodiceIVA { Codice = "4", PercentualeIVA = 4, Descrizione = "4%" });
            var cassa = Aggiungi(AppManager.Imballi, new Imballo { Codice = "BIN", Descrizione = "Bins", Cauzione = 5, CodiceIVA = iva4 });
            var ddt = new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Numero = 1, Data = DateTime.Today, Cliente = cliente };
            var lotto = new Lotto { Id = Guid.NewGuid().ToString(), BarCode = "L0002", CodiceArticolo = "CAR", DescArticolo = "Carote", CodiceIVA = iva4 };
            // One DDT line of 50 × 1, plus 2 BIN boxes returned with deposit. GetDDTNonRegistrati
            // lists the DDT until an invoice references it.
            ddt.LottiOrdinati.Add(new LottoOrdinato { Id = Guid.NewGuid().ToString(), Lotto = lotto, Netto = 50, NumeroColli = 2, Prezzo = 1 });
            ddt.Imballi.Add(new ImballoUsato { Imballo = cassa, NumeroColli = 2, Causale = CausaleImballaggio.ResoConCauzione });
            Aggiungi(AppManager.DDTUscita, ddt);
            Assert.Contains(AppManager.DDTUscita.GetDDTNonRegistrati(), o => o.Id == ddt.Id);

            var tab = new NewDocUscitaTabbedPage(CausaleDocumentoUscita.FatturaDifferita);
            var nav = Apri(tab, true);
            var generale = (NewDocUscitaPage)tab.Children[0];
            Bottone(generale, "DDT").SendClicked();
            // For FatturaDifferita, the "DDT" button opens SelectDDTOutPage, filtered to this
            // client's unregistered DDTs.
            var scelta = Assert.IsType<SelectDDTOutPage>(nav.CurrentPage);
            var righe = scelta.FindByName<ListView>("ItemsListView");
            Ui.Until(() => righe.Items.OfType<SelectDDT>().Any(o => o.Documento.Id == ddt.Id));
            int i = righe.Items.ToList().FindIndex(o => (o as SelectDDT)?.Documento.Id == ddt.Id);
            Vista<Switch>(righe.Rows[i], s => true).SendToggle();
            Tocca(scelta, "Seleziona");
            var doc = generale.Item;
            Assert.Equal((cliente.Id, ddt.Id), (doc.Cliente.Id, doc.Riferiti.Single()));
            // 50 taxable; 4% gives 2 VAT; 2 × deposit 5 = 10; the total is 50 + 2 + 10 = 62.
            Assert.Equal((50m, 2m, 10m, 62m), (doc.Imponibile, doc.IVA, doc.Cauzione, doc.Totale));

            Tocca(generale, "Salva");
            Assert.NotSame(tab, nav.CurrentPage);
            Ui.Until(() => AppManager.DDTUscita.GetItem(doc.Id) != null);
            // Once the invoice that references it is saved, the DDT drops out of the unregistered
            // list.
            Assert.DoesNotContain(AppManager.DDTUscita.GetDDTNonRegistrati(), o => o.Id == ddt.Id);
        }

        [Fact]
        public void La_fattura_di_servizi_somma_le_righe_aggiunte_modificate_ed_eliminate()
        {
            Ui.Start();
            Avvia();
            var cliente = NuovoCliente("Studio Bianchi");
            // Code 22 is added only when missing, since another fact may already have created it
            // in the shared stores.
            if (!AppManager.CodiciIVA.Items.Any(o => o.Codice == "22"))
                Aggiungi(AppManager.CodiciIVA, new CodiceIVA { Codice = "22", PercentualeIVA = 22, Descrizione = "22%" });
            var page = new NewDocServiziUscitaPage();
            var nav = Apri(page, true);
            // A new services page starts with the next Fattura number for the current year.
            Assert.Equal(AppManager.DDTUscita.GetNextNumeroDocumento(CausaleDocumentoUscita.Fattura, DateTime.Today.Year), page.Item.Numero);

            Bottone(page, "Cliente").SendClicked();
            Scegli<ClientiPage>(nav, AppManager.Clienti.GetItem(cliente.Id));
            // Two lines: 2 × 100 + 1 × 50 = 250 taxable; 22% gives 55 VAT and a total of 305.
            foreach (var (descrizione, quanto, prezzo) in new[] { ("Consulenza", "2", "100"), ("Trasporto", "1", "50") })
            {
                Bottone(page, "Aggiungi servizio").SendClicked();
                var riga = Assert.IsType<NewServizioPage>(nav.CurrentPage);
                Vista<Entry>(riga, e => e.Placeholder == "Descrizione").Text = descrizione;
                Vista<Entry>(riga, e => e.Placeholder == "Quantità").Text = quanto;
                Vista<Entry>(riga, e => e.Placeholder == "Prezzo").Text = prezzo;
                Tocca(riga, "Salva");
            }
            Assert.Same(page, nav.CurrentPage);
            Assert.Equal((250m, 55m, 305m), (page.Item.Imponibile, page.Item.IVA, page.Item.Totale));

            var servizi = page.FindByName<ListView>("ServiziListView");
            // Tapping the second line (Trasporto) reopens it for editing; a price of 60 replaces
            // 50.
            servizi.TapItem(page.Item.Servizi[1]);
            var modifica = Assert.IsType<NewServizioPage>(nav.CurrentPage);
            Vista<Entry>(modifica, e => e.Placeholder == "Prezzo").Text = "60";
            Tocca(modifica, "Salva");
            // try/finally restores CancelAtOnce even if the wait fails, so later tests in the
            // collection don't keep auto-accepting dialogs.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try
            {
                // The Consulenza row is found by its description, because the edit above may have
                // changed the row order.
                int i = servizi.Items.ToList().FindIndex(o => ((Servizio)o).Descrizione == "Consulenza");
                Bottone(servizi.Rows[i], "Elimina").SendClicked();
                Ui.Until(() => page.Item.Servizi.Count == 1);
            }
            finally
            {
                Dialogs.Handler = Dialogs.CancelAtOnce;
            }
            // Only Trasporto at 60 is left: 60 taxable, 13.2 VAT, 73.2 total.
            Assert.Equal((60m, 13.2m, 73.2m), (page.Item.Imponibile, page.Item.IVA, page.Item.Totale));

            Tocca(page, "Salva");
            Assert.NotSame(page, nav.CurrentPage);
            Ui.Until(() => AppManager.DDTUscita.GetItem(page.Item.Id) != null);
            var salvata = SulServer().Single(o => o.Id == page.Item.Id);
            Assert.Equal((true, cliente.Id, "Trasporto", 73.2m), (salvata.IsServizio, salvata.Cliente.Id, salvata.Servizi.Single().Descrizione, salvata.Totale));
        }

        [Fact]
        public void Un_documento_senza_cliente_o_senza_righe_non_si_salva()
        {
            Ui.Start();
            Avvia();
            // The server count taken now is compared at the end to show that no refused save
            // reached the store.
            int prima = SulServer().Count;
            Dialogs.Log.Clear();
            var tab = new NewDocUscitaTabbedPage(CausaleDocumentoUscita.DDT);
            var nav = Apri(tab, true);
            // Tapping Salva on every tab of an empty DDT must raise the missing-client warning
            // each time and leave the page on top.
            foreach (var scheda in tab.Children)
                Tocca(scheda, "Salva");
            Assert.Same(tab, nav.CurrentPage);

            var servizi = new NewDocServiziUscitaPage();
            nav.PushAsync(servizi);
            Tocca(servizi, "Salva");
            // The client is set directly on the item, so the second save fails only because there
            // are no service lines.
            servizi.Item.Cliente = NuovoCliente("Senza righe");
            Tocca(servizi, "Salva");
            Assert.Same(servizi, nav.CurrentPage);

            // The dialogs are logged by the handler; the test waits for all six before comparing
            // their messages in order.
            Ui.Until(() => Dialogs.Log.Count == 6);
            Assert.Equal(new[] { "Inserire il cliente", "Inserire il cliente", "Inserire il cliente", "Inserire il cliente", "Inserire il cliente", "Inserire almeno un servizio" },
                Dialogs.Log.Select(o => o.Message));
            Assert.Equal(prima, SulServer().Count);
        }
    }
}
