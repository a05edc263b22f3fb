/*
 * Drives the carrier list, carrier contacts, a client's shipping addresses and the client form the
 * way a user would, then checks what the stores hold. Each test calls Ui.Start and
 * StoreTests.Avvia for an administrative station. It then opens pages in a navigation stack, fills
 * fields and presses buttons. Saves complete asynchronously after MessagingCenter messages or page
 * actions, so every result is awaited with Ui.Until rather than checked at once. Sul reads through
 * the store's DataStore.GetItemsAsyncDirect instead of the view model's Items. Before each delete,
 * Dialogs.Handler is set to accept, and right after it is reset to CancelAtOnce, so only that one
 * confirmation is answered yes.
 */
using MelleZo.Models;
using MelleZo.Services;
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
    // Vettori, contatti, indirizzi di spedizione, scheda cliente
    [Collection("App")]
    public class AnagraficheCTests
    {
        /// <summary>
        /// Location service registered through DependencyService. GetLocation returns the fixed
        /// coordinates that later assertions expect in the Posizione field, and NavigaVerso only
        /// records the address it was given and returns an empty string.
        /// </summary>
        class Posizione : IGetLocation
        {
            /// <summary>
            /// Stays null until NavigaVerso runs; the navigator test polls it to know that the
            /// Naviga button reached the service.
            /// </summary>
            public IndirizzoSpedizione Navigato;
            public Task<string> GetLocation(Page parent) => Task.FromResult("45.4064,11.8768");
            public Task<string> NavigaVerso(IndirizzoSpedizione indirizzo, Page parent) { Navigato = indirizzo; return Task.FromResult(""); }
        }

        /// <summary>
        /// PushAsync is not awaited, so waiting for CurrentPage to become page is how the helper
        /// knows the push finished. The final cast throws if page is not a T.
        /// </summary>
        static T Mostra<T>(NavigationPage nav, Page page) where T : Page
        {
            nav.PushAsync(page);
            Ui.Until(() => nav.CurrentPage == page);
            return (T)page;
        }

        /// <summary>
        /// The matching item's index in Items is used as the index into Rows, so the two must line
        /// up. If no item matches, FindIndex gives -1 and the indexer throws. First throws if that
        /// row has no button with the given text.
        /// </summary>
        static void Bottone(ListView lista, Func<object, bool> riga, string testo)
        {
            var cell = lista.Rows[lista.Items.ToList().FindIndex(o => riga(o))];
            cell.Descendants().OfType<Button>().First(b => b.Text == testo).SendClicked();
        }

        /// <summary>
        /// Blocks on the data store's list and returns the item with that Id, or null when it is
        /// absent; the tests rely on null to prove a deletion reached the store.
        /// </summary>
        static T Sul<T>(MelleZo.ViewModels.ItemsViewModel<T> store, string id) where T : Item
            => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);

        /// <summary>
        /// Fills in every field the client form demands (address, CAP, city, province, VAT number),
        /// so the saved client passes validation. NumCode turning positive is taken as proof that
        /// the AddCliente save happened. The copy held by AppManager.Clienti is returned rather
        /// than the local object. The province is stored exactly as given, so a full name such as
        /// "Padova" can test the later conversion to "PD".
        /// </summary>
        static Cliente NuovoCliente(string nome, string provincia, params IndirizzoSpedizione[] indirizzi)
        {
            var cliente = new Cliente { Nome = nome, Indirizzo = "Via Roma 1", CAP = "35100", Citta = "Padova", Provincia = provincia, Paese = "IT", PartitaIVA = "01234567890" };
            foreach (var i in indirizzi)
                cliente.IndirizziSpedizione.Add(i);
            MessagingCenter.Send(cliente, "AddCliente");
            Ui.Until(() => cliente.NumCode > 0);
            return AppManager.Clienti.GetItem(cliente.Id);
        }

        [Fact]
        public void Un_vettore_si_aggiunge_cerca_modifica_elimina_e_la_lista_si_ricarica()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // Waits for the carriers to finish loading, so the page opens on a complete list.
            Ui.Until(() => AppManager.Vettori.LoadComplete);
            var page = new VettoriPage();
            var nav = Apri(page);
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            var editor = Assert.IsType<NewVettorePage>(nav.CurrentPage);
            Campo(editor, "Ragione sociale").Text = "Trasporti Verdi";
            Campo(editor, "Iscrizione albo").Text = "PD5678";
            Tocca(editor, "Salva");
            // The wait needs both conditions: the editor has popped back to the list, and the new
            // carrier is visible in it.
            Ui.Until(() => nav.CurrentPage == page && lista.Items.OfType<Vettore>().Any(v => v.Nome == "Trasporti Verdi"));
            // By the time the list shows the carrier, the editor's item has received its Id, which
            // every later lookup uses.
            var id = editor.Item.Id;
            Assert.Equal("PD5678", Sul(AppManager.Vettori, id).IscrizioneAlbo);

            // "pd56" appears only in the registration number "PD5678", not in the name, so a
            // single hit shows the search also covers that field and ignores case.
            page.FindByName<SearchBar>("searchbar1").SendTextInput("pd56");
            Assert.Equal(new[] { id }, lista.Items.OfType<Vettore>().Select(v => v.Id));
            // Clears the filter so the following row lookups see the full list again.
            page.FindByName<SearchBar>("searchbar1").SendTextInput("");

            lista.TapItem(AppManager.Vettori.GetItem(id));
            Assert.IsType<ItemDetailPage>(nav.CurrentPage);
            nav.PopAsync();

            // The detail page was popped without awaiting, and the row's Modifica button now
            // reopens the same carrier in the editor.
            Bottone(lista, o => ((Vettore)o).Id == id, "Modifica");
            editor = Assert.IsType<NewVettorePage>(nav.CurrentPage);
            Campo(editor, "Ragione sociale").Text = "Trasporti Verdi srl";
            Tocca(editor, "Salva");
            // Polls the store, not the list, until the new name is saved.
            Ui.Until(() => Sul(AppManager.Vettori, id).Nome == "Trasporti Verdi srl");

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            Bottone(lista, o => ((Vettore)o).Id == id, "Elimina");
            Ui.Until(() => !lista.Items.OfType<Vettore>().Any(v => v.Id == id));
            Dialogs.Handler = Dialogs.CancelAtOnce;
            Assert.Null(Sul(AppManager.Vettori, id));

            // Added directly through the DataStore with no message, so the open list learns of it
            // only when Aggiorna reloads the store.
            var altrove = new Vettore { Id = Guid.NewGuid().ToString(), Nome = "Corriere da altra postazione" };
            Ui.Wait(AppManager.Vettori.DataStore.AddItemAsync(altrove));
            Tocca(page, "Aggiorna");
            Ui.Until(() => AppManager.Vettori.LoadComplete && lista.Items.OfType<Vettore>().Any(v => v.Id == altrove.Id));
        }

        [Fact]
        public void In_selezione_il_vettore_toccato_si_invia_e_la_lista_si_chiude()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var vettore = new Vettore { Nome = "Autotrasporti Bianchi" };
            MessagingCenter.Send(vettore, "AddVettore");
            // NumCode > 0 means the carrier is saved; LoadComplete ensures the selection list will
            // contain it.
            Ui.Until(() => vettore.NumCode > 0 && AppManager.Vettori.LoadComplete);
            var root = new ContentPage();
            var nav = Apri(root);
            // The true argument opens the page in selection mode, pushed above root so the test
            // can see it pop.
            var page = Mostra<VettoriPage>(nav, new VettoriPage(true));
            Vettore scelto = null;
            // Subscribes before the tap so the SelectVettore message sent on selection is
            // captured.
            MessagingCenter.Subscribe<Vettore>(this, "SelectVettore", v => scelto = v);

            page.FindByName<ListView>("ItemsListView").TapItem(AppManager.Vettori.GetItem(vettore.Id));
            // In selection mode, tapping a carrier both sends it and pops back to root.
            Ui.Until(() => nav.CurrentPage == root);
            MessagingCenter.Unsubscribe<Vettore>(this, "SelectVettore");

            Assert.Equal(vettore.Id, scelto.Id);
        }

        [Fact]
        public void I_contatti_del_vettore_si_aggiungono_modificano_ed_eliminano_e_si_salvano_con_lui()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var nav = Apri(new VettoriPage());
            Tocca(nav.CurrentPage, "Aggiungi");
            var editor = Assert.IsType<NewVettorePage>(nav.CurrentPage);
            // Contacts live in the editor's own list until the carrier is saved.
            var contatti = editor.FindByName<ListView>("ContactListView");
            Campo(editor, "Ragione sociale").Text = "Trasporti Neri";
            foreach (var nome in new[] { "Mario Neri", "Luca Neri" })
            {
                Tocca(editor, "Aggiungi Contatto");
                var contatto = Assert.IsType<NewContattoPage>(nav.CurrentPage);
                Campo(contatto, "Nome").Text = nome;
                // The birth date is set so the final assertion can confirm it survived the save.
                contatto.FindByName<DatePicker>("datanascita").SendDate(new DateTime(1980, 5, 1));
                Tocca(contatto, "Salva");
                Ui.Until(() => nav.CurrentPage == editor);
            }
            // Both contacts must show as rows before row 0 is tapped.
            Ui.Until(() => contatti.Rows.Count == 2);

            contatti.TapRow(0);
            var modifica = Assert.IsType<NewContattoPage>(nav.CurrentPage);
            Assert.Equal("Modifica", modifica.Title);
            Campo(modifica, "Cellulare").Text = "3331234567";
            Tocca(modifica, "Salva");
            // The edit lands in editor.Item.Contatti; the carrier itself is not saved yet.
            Ui.Until(() => nav.CurrentPage == editor && editor.Item.Contatti[0].Cellulare == "3331234567");

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            // With the dialog accepting, Elimina removes Luca Neri and leaves only Mario Neri.
            Bottone(contatti, o => ((Contatto)o).Nome == "Luca Neri", "Elimina");
            Dialogs.Handler = Dialogs.CancelAtOnce;
            Ui.Until(() => contatti.Rows.Count == 1);

            // Only saving the carrier writes the contacts. The store must end up with exactly one
            // contact that carries the phone and birth date entered above.
            Tocca(editor, "Salva");
            Ui.Until(() => Sul(AppManager.Vettori, editor.Item.Id) != null);
            var salvato = Sul(AppManager.Vettori, editor.Item.Id).Contatti.Single();
            Assert.Equal(("Mario Neri", "3331234567", new DateTime(1980, 5, 1)), (salvato.Nome, salvato.Cellulare, salvato.DataNascita));
        }

        [Fact]
        public void Un_indirizzo_si_aggiunge_dal_cliente_con_la_posizione_si_elimina_e_si_modifica()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // Registered as a singleton so the address page's Posizione button gets the fixed
            // coordinates.
            DependencyService.RegisterSingleton<IGetLocation>(new Posizione());
            // "Venezia" is a full province name and "VI" a code, so the picker is checked with
            // both forms.
            var cliente = NuovoCliente("Ortofrutta Gialli", "PD",
                new IndirizzoSpedizione { Id = Guid.NewGuid().ToString(), Nome = "Magazzino", Indirizzo = "Via Mare 3", Citta = "Chioggia", Provincia = "Venezia" },
                new IndirizzoSpedizione { Id = Guid.NewGuid().ToString(), Nome = "Deposito", Indirizzo = "Via Monti 9", Citta = "Asiago", Provincia = "VI" });
            var nav = Apri(new ContentPage());
            var page = Mostra<IndirizziPage>(nav, new IndirizziPage(cliente, true));
            var lista = page.FindByName<ListView>("ItemsListView");

            Tocca(page, "Aggiungi");
            var nuovo = Assert.IsType<NewIndirizzoPage>(nav.CurrentPage);
            // This button copies the client's address into the new one; the assertion below
            // expects Via Roma 1, 35100, Padova and PD.
            Tocca(nuovo, "Indirizzo del cliente");
            Campo(nuovo, "Nome").Text = "Sede";
            nuovo.Descendants().OfType<Button>().First(b => b.Text == "Posizione").SendClicked();
            // The location arrives asynchronously, so the test waits for the field rather than
            // reading it at once.
            Ui.Until(() => Campo(nuovo, "Posizione").Text == "45.4064,11.8768");
            Assert.Equal("PD", nuovo.FindByName<Picker>("prov").SelectedItem);
            Tocca(nuovo, "Salva");
            Ui.Until(() => nav.CurrentPage == page && lista.Rows.Count == 3);
            // The store count reaching 3 shows that saving an address from this page already
            // persists the client.
            Ui.Until(() => Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Count == 3);
            var sede = Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Single(o => o.Nome == "Sede");
            Assert.Equal(("Via Roma 1", "35100", "Padova", "PD", "45.4064,11.8768"), (sede.Indirizzo, sede.CAP, sede.Citta, sede.Provincia, sede.Posizione));

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            // Deleting Deposito also reaches the store at once, taking the count from 3 to 2.
            Bottone(lista, o => ((IndirizzoSpedizione)o).Nome == "Deposito", "Elimina");
            Dialogs.Handler = Dialogs.CancelAtOnce;
            Ui.Until(() => Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Count == 2);

            Bottone(lista, o => ((IndirizzoSpedizione)o).Nome == "Magazzino", "Modifica");
            var modifica = Assert.IsType<NewIndirizzoPage>(nav.CurrentPage);
            // The stored "Venezia" is shown in the picker as "VE".
            Assert.Equal("VE", modifica.FindByName<Picker>("prov").SelectedItem);
            Campo(modifica, "Indirizzo").Text = "Via Porto 5";
            Tocca(modifica, "Salva");
            Ui.Until(() => nav.CurrentPage == page);
            // Saving the address list returns to the root page.
            Tocca(page, "Salva");
            Ui.Until(() => nav.CurrentPage == nav.RootPage);
            Ui.Until(() => Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Any(o => o.Indirizzo == "Via Porto 5"));
            // After the save, Magazzino's province is stored as "VE", not the original "Venezia".
            Assert.Equal("VE", Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Single(o => o.Nome == "Magazzino").Provincia);
        }

        [Fact]
        public void In_selezione_l_indirizzo_si_raggiunge_col_navigatore_e_quello_toccato_si_invia()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var posizione = new Posizione();
            DependencyService.RegisterSingleton<IGetLocation>(posizione);
            // One address only, so the always-true predicate below and row 0 both pick it.
            var cliente = NuovoCliente("Ortofrutta Viola", "PD", new IndirizzoSpedizione { Id = Guid.NewGuid().ToString(), Nome = "Banco 12", Citta = "Padova" });
            var nav = Apri(new ContentPage());
            var page = Mostra<IndirizziPage>(nav, new IndirizziPage(cliente, true));
            var lista = page.FindByName<ListView>("ItemsListView");

            // Naviga hands the row's address to IGetLocation.NavigaVerso, which records it in
            // Navigato.
            Bottone(lista, o => true, "Naviga");
            Ui.Until(() => posizione.Navigato != null);
            Assert.Equal("Banco 12", posizione.Navigato.Nome);

            IndirizzoSpedizione scelto = null;
            MessagingCenter.Subscribe<IndirizzoSpedizione>(this, "SelectIndirizzo", i => scelto = i);
            // In selection mode, tapping the row sends SelectIndirizzo and returns to the root
            // page.
            lista.TapRow(0);
            Ui.Until(() => nav.CurrentPage == nav.RootPage);
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "SelectIndirizzo");
            Assert.Equal("Banco 12", scelto.Nome);
        }

        [Fact]
        public void Un_nuovo_cliente_si_salva_col_codice_seguente_all_ultimo()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // Takes the highest loaded code (a null code counts as 0, no clients gives 0) and adds
            // 7, so the new code is above any existing one. Every loaded Codice must parse as an
            // int. Example: a highest code of 0000042 gives 49, stored as "0000049".
            var ultimo = AppManager.Clienti.Items.Select(o => int.Parse(o.Codice ?? "0")).DefaultIfEmpty(0).Max() + 7;
            var precedente = new Cliente { Nome = "Codice alto", Codice = ultimo.ToString().PadLeft(7, '0') };
            MessagingCenter.Send(precedente, "AddCliente");
            Ui.Until(() => precedente.NumCode > 0);
            var nav = Apri(new ContentPage());
            var page = Mostra<NewClientePage>(nav, new NewClientePage());

            // The new form proposes the code after the highest; with 49 above it shows "0000050".
            Assert.Equal((ultimo + 1).ToString().PadLeft(7, '0'), Campo(page, "Codice").Text);
            Campo(page, "Ragione sociale").Text = "Frutta Azzurra";
            Campo(page, "Indirizzo").Text = "Via Verdi 4";
            Campo(page, "CAP").Text = "37100";
            Campo(page, "Città").Text = "Verona";
            var prov = page.FindByName<Picker>("prov");
            // Provinces are selected by index, so "VR" must be among the picker's items.
            prov.SendSelect(prov.Items.IndexOf("VR"));
            Campo(page, "Codice fiscale").Text = "ZZRFRT80A01L781X";
            Tocca(page, "Salva");
            // Waits for both the return to root and the client appearing in the store.
            Ui.Until(() => nav.CurrentPage == nav.RootPage && Sul(AppManager.Clienti, page.Item.Id) != null);

            var salvato = Sul(AppManager.Clienti, page.Item.Id);
            Assert.Equal(((ultimo + 1).ToString().PadLeft(7, '0'), "VR", "Verona"), (salvato.Codice, salvato.Provincia, salvato.Citta));
        }

        [Fact]
        public void Il_cliente_senza_dati_obbligatori_non_si_salva_e_fuori_amministrazione_la_scheda_e_bloccata()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var nav = Apri(new ContentPage());
            var page = Mostra<NewClientePage>(nav, new NewClientePage());
            // Clears the log so dialog counts start from zero.
            Dialogs.Log.Clear();

            Campo(page, "Ragione sociale").Text = "Senza dati";
            Tocca(page, "Salva");
            Ui.Until(() => Dialogs.Log.Count == 1);
            // With only the name set, one dialog lists every missing field, each line ending in
            // \r.
            Assert.Equal("Indicare un indirizzo\rIndicare il CAP\rIndicare la Città\rIndicare la provincia\rIndicare la Partita IVA o il Codice Fiscale\r", Dialogs.Log[0].Message);

            Campo(page, "Indirizzo").Text = "Via Bassa 1";
            Campo(page, "CAP").Text = "35100";
            Campo(page, "Città").Text = "Padova";
            var prov = page.FindByName<Picker>("prov");
            prov.SendSelect(prov.Items.IndexOf("PD"));
            Tocca(page, "Salva");
            Ui.Until(() => Dialogs.Log.Count == 2);
            // Once address, CAP, city and province are filled, only the tax-code message is left.
            Assert.Equal("Indicare la Partita IVA o il Codice Fiscale\r", Dialogs.Log[1].Message);
            Assert.Same(page, nav.CurrentPage);
            // The page stays open and the client never reaches the store.
            Assert.DoesNotContain(Ui.Wait(AppManager.Clienti.DataStore.GetItemsAsyncDirect(null)), o => o.Id == page.Item.Id);

            var esistente = NuovoCliente("Bloccato", "PD");
            // On an Ufficio station the client form is disabled both for a new client and for a
            // copy of an existing one.
            AppManager.Postazione = TipoPostazione.Ufficio;
            Assert.False(new NewClientePage().IsEnabled);
            Assert.False(new NewClientePage(AppManager.Clienti.Duplica(esistente)).IsEnabled);
            // Restores the administrative station for the tests that follow.
            AppManager.Postazione = TipoPostazione.Amministrativa;
        }

        [Fact]
        public void Un_cliente_in_modifica_riceve_indirizzi_e_contatti_con_la_sede_e_li_salva()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // The full province name "Padova" checks that the form converts it to "PD".
            var cliente = NuovoCliente("Ortofrutta Blu", "Padova");
            var nav = Apri(new ContentPage());
            // The form edits a Duplica copy of the client, not the stored instance.
            var page = Mostra<NewClientePage>(nav, new NewClientePage(AppManager.Clienti.Duplica(cliente), false));
            Assert.Equal("PD", page.FindByName<Picker>("prov").SelectedItem);

            // Each address is saved with the client before the next is added: two edits on their way at once may land in either order
            foreach (var (nome, n) in new[] { ("Filiale", 1), ("Cella frigo", 2) })
            {
                Tocca(page, "Aggiungi Indirizzo");
                var indirizzo = Assert.IsType<NewIndirizzoPage>(nav.CurrentPage);
                Campo(indirizzo, "Nome").Text = nome;
                Tocca(indirizzo, "Salva");
                // Each round waits for the saved client to hold n addresses before adding the
                // next.
                Ui.Until(() => nav.CurrentPage == page && Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Count == n);
            }

            Tocca(page, "Aggiungi Contatto");
            var contatto = Assert.IsType<NewContattoPage>(nav.CurrentPage);
            Campo(contatto, "Nome").Text = "Anna Blu";
            // The sede picker lists the client's addresses by name.
            var sede = contatto.FindByName<Picker>("sede");
            sede.SendSelect(sede.Items.IndexOf("Filiale"));
            Tocca(contatto, "Salva");
            Ui.Until(() => Sul(AppManager.Clienti, cliente.Id).Contatti.Count == 1);
            // The contact stores the chosen address as Sede.
            Assert.Equal("Filiale", Sul(AppManager.Clienti, cliente.Id).Contatti[0].Sede.Nome);

            Dialogs.Handler = r => Task.FromResult(r.Accept);
            // The addresses list is found by its ItemsSource being the form item's
            // IndirizziSpedizione collection.
            var indirizzi = page.Descendants().OfType<ListView>().Single(l => l.ItemsSource == page.Item.IndirizziSpedizione);
            Bottone(indirizzi, o => ((IndirizzoSpedizione)o).Nome == "Cella frigo", "Elimina");
            Dialogs.Handler = Dialogs.CancelAtOnce;
            // The delete reaches the store without pressing Salva.
            Ui.Until(() => Sul(AppManager.Clienti, cliente.Id).IndirizziSpedizione.Count == 1);

            Tocca(page, "Salva");
            Ui.Until(() => nav.CurrentPage == nav.RootPage);
            // Saving the form writes the province as "PD" in place of "Padova".
            Ui.Until(() => Sul(AppManager.Clienti, cliente.Id).Provincia == "PD");
        }
    }
}
