/*
 * Exercises the administrative registries (bodies, services, collaborators, partners), the service
 * and product editors, payment entries and quote terms through their pages. Anagrafica is one
 * shared script for a registry list: add, search, edit, reload, pick from selection mode, then
 * delete, with a hook for extra steps before the delete. Each step is checked against both the
 * in-memory store and a direct read of the data store. A fake IGetLocation stands in for location
 * and navigation, and Iva22 makes sure the VAT code that services default to exists.
 */
using MelleZo.Models;
using MelleZo.Models.BW;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.ViewModels;
using MelleZo.Views;
using MelleZo.Views.BW;
using MelleZo.Views.GARVEVEX;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    [Collection("App")]
    public class AnagraficheBWTests
    {
        /// <summary>
        /// Fake location service: GetLocation always returns a fixed position, and NavigaVerso
        /// records the address it was asked to reach so the test can inspect it.
        /// </summary>
        class Navigatore : IGetLocation
        {
            public IndirizzoSpedizione Verso;
            public Task<string> GetLocation(Page parent) => Task.FromResult("45.41,11.87");
            public Task<string> NavigaVerso(IndirizzoSpedizione indirizzo, Page parent) { Verso = indirizzo; return Task.FromResult<string>(null); }
        }

        /// <summary>
        /// Finds the displayed row whose item has the given id, so steps survive other records
        /// being present in shared state.
        /// </summary>
        static Cell Riga(ListView list, string id) => list.Rows[list.Items.ToList().FindIndex(o => ((Item)o).Id == id)];

        static T SulServer<T>(ItemsViewModel<T> store, string id) where T : Item
            => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);

        // I servizi prendono l'IVA dall'archivio dei codici IVA: che ci sia il 22
        static void Iva22()
        {
            // Waits for the VAT codes to load before checking, so code 22 is added only when it is
            // really absent.
            Ui.Until(() => AppManager.CodiciIVA.LoadComplete);
            if (!AppManager.CodiciIVA.Items.Any(o => o.Codice == "22"))
            {
                MessagingCenter.Send(new CodiceIVA { Codice = "22", PercentualeIVA = 22 }, "AddCodIva");
                Ui.Until(() => AppManager.CodiciIVA.Items.Any(o => o.Codice == "22"));
            }
        }

        static string UltimoAvviso() => Dialogs.Log.Last().Message;

        // Una lista di anagrafica come la usa l'utente: aggiungi, cerca, modifica, aggiorna, scelta, elimina
        static void Anagrafica<T, TEditor>(Func<bool, ContentPage> apri, ItemsViewModel<T> store, string select,
            Action<TEditor, string> compila, Func<T, string> nome, Action<NavigationPage, ListView, string> altro = null)
            where T : Item where TEditor : Page
        {
            // apri(false) builds the list for managing records. apri(true) later builds it in
            // selection mode.
            var lista = apri(false);
            var nav = Apri(lista);
            Ui.Until(() => store.LoadComplete);
            var list = lista.FindByName<ListView>("ItemsListView");
            // A random suffix makes the name unique, so searching and lookups match only this
            // run's record even with leftovers from earlier runs.
            var testo = "Prova " + Guid.NewGuid().ToString("N").Substring(0, 8);

            Tocca(lista, "Aggiungi");
            var editor = Assert.IsType<TEditor>(nav.CurrentPage);
            compila(editor, testo);
            Tocca(editor, "Salva");
            Ui.Until(() => nav.CurrentPage == lista && store.Items.Any(o => nome(o) == testo));
            var id = store.Items.First(o => nome(o) == testo).Id;
            Ui.Until(() => list.Items.Any(o => ((Item)o).Id == id));
            Assert.Equal(testo, nome(SulServer(store, id)));

            var cerca = lista.FindByName<SearchBar>("searchbar1");
            // Searching in upper case must still match, and must leave exactly this record.
            cerca.Text = testo.ToUpper();
            Assert.Equal(new[] { id }, list.Items.Select(o => ((Item)o).Id));
            // The filter is cleared so Riga can find the row among all items.
            cerca.Text = "";

            Bottone(Riga(list, id), "Modifica").SendClicked();
            var modifica = Assert.IsType<TEditor>(nav.CurrentPage);
            compila(modifica, testo + " bis");
            Tocca(modifica, "Salva");
            Ui.Until(() => nav.CurrentPage == lista && nome(store.GetItem(id)) == testo + " bis");
            Assert.Equal(testo + " bis", nome(SulServer(store, id)));

            Tocca(lista, "Aggiorna");
            Ui.Until(() => store.LoadComplete && list.Items.Any(o => ((Item)o).Id == id));

            T scelto = null;
            // A fresh subscriber object keeps this subscription separate from any other.
            var subscriber = new object();
            MessagingCenter.Subscribe<T>(subscriber, select, o => scelto = o);
            var scelta = apri(true);
            nav.PushAsync(scelta);
            var righe = scelta.FindByName<ListView>("ItemsListView");
            righe.TapRow(righe.Items.ToList().FindIndex(o => ((Item)o).Id == id));
            // Tapping a row in selection mode must publish the item under the select message and
            // pop back to the list.
            Ui.Until(() => scelto != null && nav.CurrentPage == lista);
            MessagingCenter.Unsubscribe<T>(subscriber, select);
            Assert.Equal(id, scelto.Id);

            altro?.Invoke(nav, list, id);

            // Answers dialogs with accept, or with cancel when there is no accept button, and
            // restores the auto-cancel handler afterwards.
            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                Bottone(Riga(list, id), "Elimina").SendClicked();
                Ui.Until(() => store.GetItem(id) == null && !list.Items.Any(o => ((Item)o).Id == id));
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Assert.Null(SulServer(store, id));
        }

        [Fact]
        public void Gli_enti_si_aggiungono_cercano_modificano_scelgono_ed_eliminano()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // Bodies are identified by name; the editor also needs an email.
            Anagrafica<Ente, NewEntePage>(s => new EntiPage(s), AppManager.Enti, "SelectEnte",
                (p, testo) => { Campo(p, "Nome").Text = testo; Campo(p, "Email").Text = "ente@example.it"; }, o => o.Nome);
        }

        [Fact]
        public void I_servizi_si_aggiungono_cercano_modificano_scelgono_ed_eliminano()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // The service editor proposes VAT 22, so the code must exist first.
            Iva22();
            Anagrafica<Servizio, NewServizioPage>(s => new ServiziPage(s), AppManager.Servizi, "SelectServizio",
                (p, testo) => { Campo(p, "Descrizione").Text = testo; Campo(p, "Prezzo").Text = "40"; }, o => o.Descrizione);
        }

        [Fact]
        public void I_collaboratori_si_gestiscono_e_si_raggiunge_il_loro_indirizzo()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var gps = new Navigatore();
            // Registering the fake as singleton makes the pages resolve it when they ask
            // DependencyService for IGetLocation.
            DependencyService.RegisterSingleton<IGetLocation>(gps);
            Anagrafica<Collaboratore, NewCollaboratorePage>(s => new CollaboratoriBWPage(s), AppManager.Collaboratori, "SelectCollaboratore",
                (p, testo) => { Campo(p, "Nome").Text = testo; Campo(p, "Indirizzo").Text = "Via Roma 1"; Campo(p, "Città").Text = "Padova"; },
                o => o.Nome,
                (nav, list, id) =>
                {
                    // "Naviga" must pass the collaborator's saved address and city to the
                    // navigation service.
                    Bottone(Riga(list, id), "Naviga").SendClicked();
                    Ui.Until(() => gps.Verso != null);
                    Assert.Equal(("Via Roma 1", "Padova"), (gps.Verso.Indirizzo, gps.Verso.Citta));

                    Bottone(Riga(list, id), "Modifica").SendClicked();
                    var editor = (NewCollaboratorePage)nav.CurrentPage;
                    // "Posizione" fills the position from GetLocation, and after saving, the
                    // stored value must be the fake's fixed string.
                    Bottone(editor, "Posizione").SendClicked();
                    Ui.Until(() => editor.Item.Posizione != null);
                    Tocca(editor, "Salva");
                    Ui.Until(() => AppManager.Collaboratori.GetItem(id).Posizione == "45.41,11.87");
                });
        }

        [Fact]
        public void I_partner_si_aggiungono_cercano_modificano_scelgono_ed_eliminano()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            Anagrafica<Partner, NewPartnerPage>(s => new PartnersPage(s), AppManager.Partners, "SelectPartner",
                (p, testo) => { Campo(p, "Nome").Text = testo; Campo(p, "Cellulare").Text = "333 1234567"; }, o => o.Nome);
        }

        [Fact]
        public void Il_servizio_senza_descrizione_quantita_o_prezzo_non_si_salva_e_riceve_codice_e_IVA_proposti()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            Iva22();
            Ui.Until(() => AppManager.Servizi.LoadComplete);
            var radice = new ContentPage();
            var nav = Apri(radice);
            var editor = new NewServizioPage();
            nav.PushAsync(editor);
            // The proposed code is the highest numeric code plus one; non-numeric codes count as
            // 0, and an empty store gives 1.
            Assert.Equal(AppManager.Servizi.Items.Select(o => int.TryParse(o.Codice, out int c) ? c : 0).DefaultIfEmpty(0).Max() + 1, int.Parse(editor.Item.Codice));
            Assert.Equal("22", editor.Item.CodiceIVA.Codice);
            Assert.Equal("22", editor.Descendants().OfType<Picker>().Single().SelectedItem);

            Bottone(editor, "Salva").SendClicked();
            // Checks run in order: description, then quantity (0 is refused), then price, and the
            // page stays open.
            Assert.Equal("Inserire la descrizione del servizio", UltimoAvviso());
            Campo(editor, "Descrizione").Text = "Consulenza";
            Campo(editor, "Quantità").Text = "0";
            Bottone(editor, "Salva").SendClicked();
            Assert.Equal("Inserire la quantità.", UltimoAvviso());
            Campo(editor, "Quantità").Text = "3";
            Bottone(editor, "Salva").SendClicked();
            Assert.Equal("Inserire il prezzo.", UltimoAvviso());
            Assert.Same(editor, nav.CurrentPage);

            Campo(editor, "Prezzo").Text = "25";
            // Quantity 3 times price 25 shows an Imponibile of 75, formatted as currency.
            Assert.Contains(75m.ToString("c"), editor.Descendants().OfType<Label>().Select(l => l.Text).First(t => t != null && t.StartsWith("Imponibile")));
            Campo(editor, "Codice").Text = "cons-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Lines are split on '\r' and the trailing empty line is dropped, giving two
            // activities.
            editor.FindByName<Editor>("attivita_list").Text = "Analisi\rRelazione\r";
            Bottone(editor, "Salva").SendClicked();
            Ui.Until(() => nav.CurrentPage == radice && AppManager.Servizi.GetItem(editor.Item.Id) != null);
            var salvato = SulServer(AppManager.Servizi, editor.Item.Id);
            // The code typed in lower case is stored upper-cased.
            Assert.Equal(editor.Item.Codice.ToUpper(), salvato.Codice);
            Assert.Equal(new[] { "Analisi", "Relazione" }, salvato.Attivita);
            Assert.Equal(75m, salvato.Imponibile);
        }

        [Fact]
        public void L_articolo_BW_controlla_i_dati_applica_lo_sconto_e_torna_a_chi_lo_ha_aperto()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var radice = new ContentPage();
            var nav = Apri(radice);
            var editor = new NewArticoloBWPage();
            ProdottoBW salvato = null;
            editor.Salva += (s, p) => salvato = p;
            nav.PushAsync(editor);

            Bottone(editor, "Salva").SendClicked();
            Assert.Equal("Inserire la descrizione del prodotto", UltimoAvviso());
            Campo(editor, "Descrizione").Text = "Estintore";
            Bottone(editor, "Salva").SendClicked();
            Assert.Equal("Inserire il prezzo.", UltimoAvviso());
            // The Salva event must not fire while validation fails.
            Assert.Null(salvato);

            Campo(editor, "Quantità").Text = "2";
            Campo(editor, "Prezzo").Text = "50";
            Campo(editor, "Sconto %").Text = "10";
            Campo(editor, "Codice").Text = "est-6";
            Tocca(editor, "Salva");
            Ui.Until(() => nav.CurrentPage == radice);
            Assert.Same(editor.Item, salvato);
            // The code is upper-cased, UM defaults to "n.", and the taxable amount is 2 × 50 = 100
            // less 10%, giving 90.
            Assert.Equal(("EST-6", "n.", 90m), (salvato.Codice, salvato.UM, salvato.Imponibile));
        }

        [Fact]
        public void La_voce_di_pagamento_chiede_descrizione_e_importo_e_la_scadenza_solo_se_definitiva()
        {
            Ui.Start();
            var radice = new ContentPage();
            var nav = Apri(radice);
            // With true, the page shows the date picker and hides Giorni. With false, Giorni is
            // shown.
            var editor = new VociPagamentoPage(true);
            VocePagamento voce = null;
            editor.Salva += (s, v) => voce = v;
            nav.PushAsync(editor);
            Assert.True(editor.Descendants().OfType<DatePicker>().Single().IsVisible);
            Assert.False(Campo(editor, "Giorni").IsVisible);
            Assert.True(Campo(new VociPagamentoPage(false), "Giorni").IsVisible);

            Bottone(editor, "Salva").SendClicked();
            Assert.Equal("Inserire la descrizione del pagamento", UltimoAvviso());
            Campo(editor, "Descrizione").Text = "Acconto";
            Bottone(editor, "Salva").SendClicked();
            Assert.Equal("Inserire l'importo", UltimoAvviso());
            Assert.Null(voce);

            Campo(editor, "Importo").Text = "300";
            editor.Descendants().OfType<DatePicker>().Single().Date = new DateTime(2026, 6, 30);
            Tocca(editor, "Salva");
            Ui.Until(() => nav.CurrentPage == radice);
            // The saved entry carries the typed description and amount and the date picked.
            Assert.Equal(("Acconto", 300m, new DateTime(2026, 6, 30)), (voce.Cosa, voce.Importo, voce.Scadenza));
        }

        [Fact]
        public void I_termini_del_preventivo_si_salvano_riga_per_riga_solo_con_cliente_e_servizi()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            Ui.Until(() => AppManager.Preventivi.LoadComplete);
            var preventivo = new PreventivoServizi { Id = Guid.NewGuid().ToString(), Data = DateTime.Today };
            preventivo.Condizioni.Add("Validità 30 giorni");
            var radice = new ContentPage();
            var nav = Apri(radice);
            var termini = new CondizioniPage(preventivo);
            nav.PushAsync(termini);
            var testo = termini.FindByName<Editor>("condizioni_list");
            // Existing conditions are shown one per line, each ending in '\r'.
            Assert.Equal("Validità 30 giorni\r", testo.Text);

            // Blank trailing lines must be dropped on save, leaving two conditions.
            testo.Text = "Validità 30 giorni\rPagamento a 60 giorni\r\r";
            Bottone(termini, "Salva").SendClicked();
            // Customer is checked before services, and the page stays open until both are present.
            Assert.Equal("Inserire il cliente", UltimoAvviso());
            preventivo.Cliente = new Fornitore { Nome = "Scuola Guida Rossi" };
            Bottone(termini, "Salva").SendClicked();
            Assert.Equal("Inserire almeno un servizio", UltimoAvviso());
            Assert.Same(termini, nav.CurrentPage);

            preventivo.Servizi.Add(new Servizio { Descrizione = "Corso antincendio", Quanto = 1, Prezzo = 200, CodiceIVA = new CodiceIVA { Codice = "22", PercentualeIVA = 22 } });
            Tocca(termini, "Salva");
            Ui.Until(() => nav.CurrentPage == radice && AppManager.Preventivi.GetItem(preventivo.Id) != null);
            Assert.Equal(new[] { "Validità 30 giorni", "Pagamento a 60 giorni" }, SulServer(AppManager.Preventivi, preventivo.Id).Condizioni);

            // The edit works on a duplicate of the quote. Saving it must replace the stored
            // conditions under the same id.
            var modifica = new CondizioniPage(AppManager.Preventivi.Duplica(preventivo));
            nav.PushAsync(modifica);
            modifica.FindByName<Editor>("condizioni_list").Text = "Pagamento a 90 giorni";
            Tocca(modifica, "Salva");
            Ui.Until(() => AppManager.Preventivi.GetItem(preventivo.Id).Condizioni.SequenceEqual(new[] { "Pagamento a 90 giorni" }));
            // The stored record must still be one, not a second copy made by the duplicate.
            Assert.Single(Ui.Wait(AppManager.Preventivi.DataStore.GetItemsAsyncDirect(null)), o => o.Id == preventivo.Id);
            Assert.Equal(new[] { "Pagamento a 90 giorni" }, SulServer(AppManager.Preventivi, preventivo.Id).Condizioni);
        }
    }
}
