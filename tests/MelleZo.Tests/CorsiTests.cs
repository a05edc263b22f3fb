/*
 * Exercises the course screens end to end: creating a course with its topics, searching, editing,
 * choosing one through the SelectCorso message, deleting it, turning preregistrations into a
 * classroom, and checking a new course's default values. Archivia sends items to the stores the
 * same way the pages do, SulServer reads a store's data source directly instead of the view
 * model's list, and Nuovo makes each name unique so that leftover data on the shared server cannot
 * match. Confirmation dialogs are accepted only inside try blocks, and the handler is put back to
 * CancelAtOnce in finally.
 */
using MelleZo.Models;
using MelleZo.ViewModels;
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
    public class CorsiTests
    {
        /// <summary>
        /// Returns the row position of the item with this Id, or -1 when FindIndex finds no match.
        /// </summary>
        static int Indice(ListView list, string id) => list.Items.ToList().FindIndex(o => ((Item)o).Id == id);

        /// <summary>
        /// The fetch is awaited synchronously through Ui.Wait, and the result is null while the
        /// item is not on the server, so the helper can sit inside Until loops.
        /// </summary>
        static T SulServer<T>(ItemsViewModel<T> store, string id) where T : Item
            => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);

        // Un elemento mandato all'archivio come fanno le pagine, atteso finché è salvato
        static T Archivia<T>(T item, string messaggio) where T : Item
        {
            MessagingCenter.Send(item, messaggio);
            // NumCode becoming positive is taken as the sign that the store has saved the item.
            Ui.Until(() => item.NumCode > 0);
            return item;
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens; the first six are appended, e.g.
        /// "Sicurezza 3fa85f".
        /// </summary>
        static string Nuovo(string testo) => testo + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        [Fact]
        public void Un_corso_nuovo_con_i_suoi_argomenti_si_salva_cerca_modifica_sceglie_ed_elimina()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var corsi = new CorsiPage();
            var nav = Apri(corsi);
            var list = corsi.FindByName<ListView>("ItemsListView");
            var nome = Nuovo("Sicurezza");

            Tocca(corsi, "Aggiungi");
            var scheda = Assert.IsType<NewCorsoTabbedPage>(nav.CurrentPage);
            // The first tab of the course page holds the course's own fields; the second is the
            // topics list.
            Campo(scheda.Children[0], "Descrizione").Text = nome;
            var argomenti = Assert.IsType<ArgomentiPage>(scheda.Children[1]);
            scheda.CurrentPage = argomenti;
            Tocca(argomenti, "Aggiungi");
            var argomento = Assert.IsType<NewArgomentoPage>(nav.CurrentPage);
            Campo(argomento, "Modulo").Text = "Rischi generali";
            Campo(argomento, "Numero ore").Text = "4";
            Tocca(argomento, "Salva");
            // Saving a topic returns to the course page without saving the course, and the topic
            // stays only in the course's list until the course itself is saved.
            Assert.Same(scheda, nav.CurrentPage);
            Assert.Single(argomenti.FindByName<ListView>("ItemsListView").Items);
            Tocca(argomenti, "Salva");
            // Both conditions are needed: the page must have popped back and the in-memory list
            // must already hold the new course before its Id can be read.
            Ui.Until(() => nav.CurrentPage == corsi && AppManager.Corsi.Items.Any(o => o.Descrizione == nome));
            var id = AppManager.Corsi.Items.First(o => o.Descrizione == nome).Id;
            Ui.Until(() => SulServer(AppManager.Corsi, id) != null);
            var salvato = SulServer(AppManager.Corsi, id);
            // Years, hours and cost were never typed in, so these are the defaults a new course
            // starts with.
            Assert.Equal((1, 15, 150m, "Rischi generali", 4m), (salvato.AnniDurata, salvato.Ore, salvato.Costo1, salvato.Argomenti.Single().Modulo, salvato.Argomenti.Single().NumeroOre));

            // The upper-case search still matches the description, and the unique suffix leaves
            // exactly one row.
            corsi.FindByName<SearchBar>("searchbar1").Text = nome.ToUpper();
            Assert.Equal(new[] { id }, list.Items.Select(o => ((Item)o).Id));

            // Row 0 is the only row left by the search, so its Modifica button opens this course.
            list.Rows[0].Descendants().OfType<Button>().First(b => b.Text == "Modifica").SendClicked();
            scheda = Assert.IsType<NewCorsoTabbedPage>(nav.CurrentPage);
            scheda.CurrentPage = argomenti = (ArgomentiPage)scheda.Children[1];
            // Tapping the existing topic opens its editor, and the Modulo change is written back
            // on that page's Salva.
            argomenti.FindByName<ListView>("ItemsListView").TapRow(0);
            Campo(nav.CurrentPage, "Modulo").Text = "Rischi specifici";
            Tocca(nav.CurrentPage, "Salva");
            Campo(scheda.Children[0], "Ore").Text = "16";
            Tocca(scheda.Children[0], "Salva");
            // The in-memory store is checked first and the server second, since the two update at
            // different times.
            Ui.Until(() => nav.CurrentPage == corsi && AppManager.Corsi.GetItem(id).Ore == 16);
            Ui.Until(() => SulServer(AppManager.Corsi, id).Ore == 16);
            Assert.Equal("Rischi specifici", SulServer(AppManager.Corsi, id).Argomenti.Single().Modulo);

            Corso scelto = null;
            // A dedicated subscriber object lets the unsubscribe below remove only this handler.
            var subscriber = new object();
            MessagingCenter.Subscribe<Corso>(subscriber, "SelectCorso", c => scelto = c);
            // In picker mode a tap sends SelectCorso and pops back, so the wait below covers both
            // the message and the return to the list.
            var scelta = new CorsiPage(true);
            nav.PushAsync(scelta);
            var righe = scelta.FindByName<ListView>("ItemsListView");
            righe.TapRow(Indice(righe, id));
            Ui.Until(() => scelto != null && nav.CurrentPage == corsi);
            MessagingCenter.Unsubscribe<Corso>(subscriber, "SelectCorso");
            Assert.Equal(id, scelto.Id);

            // Every confirmation is answered with its accept text, or the cancel text when there
            // is none, so Elimina goes through.
            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                // The row index is looked up again because the list contents may have changed
                // since the search.
                list.Rows[Indice(list, id)].Descendants().OfType<Button>().First(b => b.Text == "Elimina").SendClicked();
                Ui.Until(() => AppManager.Corsi.GetItem(id) == null);
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Ui.Until(() => SulServer(AppManager.Corsi, id) == null);
        }
        [Fact]
        public void I_preiscritti_si_scelgono_o_si_creano_e_l_aula_del_corso_li_accoglie()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            // The seed data are a five-year course, one trainee, one company and a group
            // preregistration of two people from that company.
            var corso = Archivia(new Corso { Descrizione = Nuovo("Antincendio"), AnniDurata = 5 }, "AddCorso");
            var mario = Archivia(new Corsista { Nome = Nuovo("Mario") }, "AddCorsista");
            var azienda = Archivia(new Cliente { Nome = Nuovo("Edilizia") }, "AddCliente");
            var gruppo = Archivia(new Preiscrizione { Corso = corso, Azienda = azienda, Partecipanti = 2, Data = DateTime.Today }, "AddPreiscrizione");
            var corsi = new CorsiPage();
            var nav = Apri(corsi);
            var list = corsi.FindByName<ListView>("ItemsListView");
            list.TapRow(Indice(list, corso.Id));
            var scheda = Assert.IsType<NewCorsoTabbedPage>(nav.CurrentPage);
            var preiscrizioni = Assert.IsType<PreiscrizionePage>(scheda.Children[2]);
            scheda.CurrentPage = preiscrizioni;
            var righe = preiscrizioni.FindByName<ListView>("ItemsListView");
            // The total starts at the group's two participants.
            Assert.Equal(2, preiscrizioni.Totale);
            // The group row's single Entry edits Partecipanti, and the new value reaches the
            // server with no Salva press.
            righe.Rows.Single().Descendants().OfType<Entry>().Single().Text = "3";
            Ui.Until(() => SulServer(AppManager.Iscrizioni, gruppo.Id).Partecipanti == 3);

            Tocca(preiscrizioni, "Aggiungi");
            var iscrizione = Assert.IsType<NewIscrizioneTabbedPage>(nav.CurrentPage);
            var corsisti = iscrizione.Children[0].FindByName<ListView>("ItemsListView");
            // The first tab lists existing trainees; tapping Mario adds him and returns to the
            // course page.
            corsisti.TapRow(Indice(corsisti, mario.Id));
            Ui.Until(() => nav.CurrentPage == scheda);
            Tocca(preiscrizioni, "Aggiungi");
            iscrizione = Assert.IsType<NewIscrizioneTabbedPage>(nav.CurrentPage);
            var nuovo = iscrizione.Children[1];
            iscrizione.CurrentPage = nuovo;
            var luca = Nuovo("Luca");
            Campo(nuovo, "Nome").Text = luca;
            // The Azienda button opens the client list as a picker, and the tap below returns to
            // the preregistration page.
            nuovo.Descendants().OfType<Button>().First(b => b.Text == "Azienda").SendClicked();
            var clienti = Assert.IsType<ClientiBWPage>(nav.CurrentPage).FindByName<ListView>("ItemsListView");
            clienti.TapRow(Indice(clienti, azienda.Id));
            Assert.Same(iscrizione, nav.CurrentPage);
            Tocca(nuovo, "Salva");
            Ui.Until(() => nav.CurrentPage == scheda && AppManager.Corsisti.Items.Any(o => o.Nome == luca));
            Assert.Equal(azienda.Id, SulServer(AppManager.Corsisti, AppManager.Corsisti.Items.Single(o => o.Nome == luca).Id).Azienda.Id);
            // The group row shows the company name, while the individual rows show the trainee
            // names.
            Assert.Equal(new[] { azienda.Nome, luca, mario.Nome }.OrderBy(o => o), righe.Items.Cast<Preiscrizione>().Select(o => o.Text).OrderBy(o => o));
            // The total is 3 for the group plus 1 each for Mario and Luca.
            Assert.Equal(5, preiscrizioni.Totale);
            Ui.Until(() => Ui.Wait(AppManager.Iscrizioni.DataStore.GetItemsAsyncDirect(null)).Count(o => o.Corso.Id == corso.Id) == 3);
            // The new trainee's company must be present on the preregistration stored on the
            // server as well.
            Assert.Equal(azienda.Id, Ui.Wait(AppManager.Iscrizioni.DataStore.GetItemsAsyncDirect(null)).Single(o => o.Corsista?.Nome == luca).Corsista.Azienda.Id);

            Tocca(preiscrizioni, "Aula");
            Assert.IsType<NewAulaTabbedPage>(nav.CurrentPage);
            var aula = AppManager.Aule.Items.Single(o => o.Corso.Id == corso.Id);
            var posto = "Corsista di " + azienda.Nome;
            // The group of three becomes three "Corsista di" entries for the company next to the
            // two named trainees, five in all.
            Assert.Equal(new[] { posto, posto, posto, luca, mario.Nome }.OrderBy(o => o), aula.Corsisti.Select(o => o.Nome).OrderBy(o => o));
            // The course's preregistrations are removed from the server once the classroom is
            // made, so the wait covers both the new classroom and their removal.
            Ui.Until(() => SulServer(AppManager.Aule, aula.Id) != null
                && !Ui.Wait(AppManager.Iscrizioni.DataStore.GetItemsAsyncDirect(null)).Any(o => o.Corso.Id == corso.Id));
            Assert.Equal(5, SulServer(AppManager.Aule, aula.Id).Corsisti.Count);
        }

        [Fact]
        public void Un_corso_nuovo_ha_i_valori_di_partenza_e_un_argomento_si_cambia_solo_salvandolo()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var corsi = new CorsiPage();
            var nav = Apri(corsi);
            Tocca(corsi, "Aggiungi");
            var scheda = Assert.IsType<NewCorsoTabbedPage>(nav.CurrentPage);
            var dati = Assert.IsType<NewCorsoPage>(scheda.Children[0]);
            // All five fields are read as text, so the defaults are compared as strings.
            Assert.Equal(("1", "15", "150", "130", "120"), (Campo(dati, "Anni di durata").Text, Campo(dati, "Ore").Text,
                Campo(dati, "Costo 1").Text, Campo(dati, "Costo 3").Text, Campo(dati, "Costo 5").Text));
            var etichette = dati.Descendants().OfType<Label>().Select(l => l.Text).ToList();
            // The label follows AnniDurata, which is 1 by default, and the course has no
            // preregistrations yet.
            Assert.Contains("Certificazione valida per anni 1", etichette);
            Assert.Contains("Preiscritti: 0", etichette);

            var argomenti = (ArgomentiPage)scheda.Children[1];
            scheda.CurrentPage = argomenti;
            Tocca(argomenti, "Aggiungi");
            Campo(nav.CurrentPage, "Numero ore").Text = "2.5";
            Tocca(nav.CurrentPage, "Salva");
            var argomento = argomenti.Item.Argomenti.Single();
            // With 2.5 hours, the topic starts today at the default 8:00 and ends at 10:30, i.e.
            // 8:00 plus 2.5 hours.
            Assert.Equal((DateTime.Today, new TimeSpan(8, 0, 0), new TimeSpan(10, 30, 0)), (argomento.Data, argomento.Orario, argomento.OrarioFine));

            var list = argomenti.FindByName<ListView>("ItemsListView");
            list.TapRow(0);
            Campo(nav.CurrentPage, "Modulo").Text = "Non salvato";
            // Leaving the editor with PopAsync instead of Salva must leave the stored topic's
            // Modulo untouched.
            nav.PopAsync();
            Ui.Until(() => nav.CurrentPage == scheda);
            Assert.Null(argomenti.Item.Argomenti.Single().Modulo);

            var rimuovi = list.Rows.Single().Descendants().OfType<Button>().Single(b => b.Text == "Rimuovi");
            // Outside the try block the handler cancels every confirmation, so this first click
            // must leave the topic in place.
            rimuovi.SendClicked();
            Assert.Single(argomenti.Item.Argomenti);
            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                // Here the handler accepts, so the same button now removes the topic.
                rimuovi.SendClicked();
                Ui.Until(() => argomenti.Item.Argomenti.Count == 0);
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Assert.Empty(list.Items);
        }
    }
}
