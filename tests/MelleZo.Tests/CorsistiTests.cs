/*
 * Covers the trainee, classroom and visit screens of the course back office. Nuovo seeds items
 * with a fresh Guid Id through the store's "Add" message and waits until the store holds them.
 * Sigla is one random suffix for the whole class, so names and searches stay unique on a shared
 * server. Scegli waits for an item to appear in a page's list and taps it; the tests use it to
 * open items and to answer picker pages that return to the caller. SulServer reads the data source
 * directly, and UltimoCodice predicts the next seven-digit code.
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
    // Corsisti, aule e visite del back office dei corsi (GARVEVEX)
    [Collection("App")]
    public class CorsistiTests
    {
        /// <summary>
        /// Static, so it is computed once and shared by every test in the class.
        /// </summary>
        static readonly string Sigla = Guid.NewGuid().ToString("N").Substring(0, 6);

        // Sceglie nella lista della pagina la riga dell'elemento (per Id)
        static void Scegli(Page page, string id)
        {
            var list = page.FindByName<ListView>("ItemsListView");
            // The list may fill after the page opens, so the tap waits until the item is present.
            Ui.Until(() => list.Items.Cast<object>().Any(o => (o as Item)?.Id == id));
            list.TapRow(list.Items.Cast<object>().ToList().FindIndex(o => (o as Item)?.Id == id));
        }

        static T Nuovo<T>(ItemsViewModel<T> store, T item) where T : Item
        {
            item.Id = Guid.NewGuid().ToString();
            // The message name is "Add" plus the store's SubscribeString, so the item takes the
            // same path as one added from a page.
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        static T SulServer<T>(ItemsViewModel<T> store, string id) where T : Item
            => Ui.Wait(store.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);

        /// <summary>
        /// A null code counts as 0, and an empty store gives 0 through DefaultIfEmpty; int.Parse
        /// throws on a code that is not a number. For codes "0000041" and "0000007" the result is
        /// 41, and the next trainee is expected to get "0000042".
        /// </summary>
        static int UltimoCodice<T>(ItemsViewModel<T> store) where T : Fornitore
            => store.Items.Select(o => int.Parse(o.CodiceCliente ?? "0")).DefaultIfEmpty(0).Max();

        [Fact]
        public void Il_corsista_nuovo_ha_il_codice_seguente_l_azienda_e_la_certificazione_del_corso_scelto()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var corso = Nuovo(AppManager.Corsi, new Corso { Descrizione = "Antincendio " + Sigla, Tipologia = "Sicurezza", AnniDurata = 3 });
            var azienda = Nuovo(AppManager.Clienti, new Cliente { Nome = "Officina " + Sigla });
            var corsisti = new CorsistiPage(false, null);
            var nav = Apri(corsisti);
            var ultimo = UltimoCodice(AppManager.Corsisti);

            Tocca(corsisti, "Aggiungi");
            var scheda = Assert.IsType<NewCorsistaPage>(nav.CurrentPage);
            // The "0000000" format pads to seven digits, so 42 becomes "0000042".
            Assert.Equal((ultimo + 1).ToString("0000000"), scheda.Item.Codice);
            Campo(scheda, "Nome").Text = "Mario " + Sigla;
            var prov = scheda.FindByName<Picker>("prov");
            // The province is chosen by its index in the picker's items rather than by setting the
            // text.
            prov.SendSelect(prov.Items.IndexOf("PD"));
            Bottone(scheda, "Azienda").SendClicked();
            Scegli(Assert.IsType<ClientiBWPage>(nav.CurrentPage), azienda.Id);
            Assert.Same(scheda, nav.CurrentPage);

            Tocca(scheda, "Aggiungi Certificazione");
            var cert = Assert.IsType<NewCertificazionePage>(nav.CurrentPage);
            // A new certification starts as "Non informato".
            Assert.Equal("Non informato", cert.FindByName<Picker>("alert").SelectedItem);
            cert.Descendants().OfType<DatePicker>().First().Date = new DateTime(2024, 5, 10);
            Bottone(cert, "Corso").SendClicked();
            Scegli(Assert.IsType<CorsiPage>(nav.CurrentPage), corso.Id);
            Assert.Same(cert, nav.CurrentPage);
            // Choosing the course fills the Id, the description and the group from Tipologia, and
            // the expiry is the date plus the course's three years: 2024-05-10 becomes 2027-05-10.
            Assert.Equal((corso.Id, corso.Descrizione, "Sicurezza", new DateTime(2027, 5, 10)), (cert.Item.IdCorso, cert.Item.Descrizione, cert.Item.Gruppo, cert.Item.Scadenza));
            Tocca(cert, "Salva");
            Ui.Until(() => nav.CurrentPage == scheda);
            // Saving the certification only adds it to the trainee's list; the trainee is saved by
            // the next Salva.
            Assert.Single(scheda.FindByName<ListView>("ItemsListView").Items);
            Tocca(scheda, "Salva");
            var id = scheda.Item.Id;
            Ui.Until(() => nav.CurrentPage == corsisti && AppManager.Corsisti.GetItem(id) != null);
            var salvato = SulServer(AppManager.Corsisti, id);
            Assert.Equal(((ultimo + 1).ToString("0000000"), "PD", azienda.Id), (salvato.Codice, salvato.Provincia, salvato.Azienda.Id));
            Assert.Equal((corso.Id, new DateTime(2027, 5, 10), "Non informato"), (salvato.Certificazioni.Single().IdCorso, salvato.Certificazioni.Single().Scadenza, salvato.Certificazioni.Single().Informato));

            // il corsista seguente prende il codice dopo l'ultimo
            Tocca(corsisti, "Aggiungi");
            // The trainee just saved holds ultimo+1, so the next one gets ultimo+2; the page is
            // popped unsaved.
            Assert.Equal((ultimo + 2).ToString("0000000"), Assert.IsType<NewCorsistaPage>(nav.CurrentPage).Item.Codice);
            nav.PopAsync();

            var lista = corsisti.FindByName<ListView>("ItemsListView");
            // The upper-case company name finds the trainee, so the search also covers the company
            // and ignores case.
            corsisti.FindByName<SearchBar>("searchbar1").Text = "OFFICINA " + Sigla;
            Assert.Equal(new[] { id }, lista.Items.Cast<Corsista>().Select(o => o.Id));
            // The search is cleared so that Scegli can find the row in the full list.
            corsisti.FindByName<SearchBar>("searchbar1").Text = "";

            // la certificazione modificata si salva subito col corsista, che tiene la sua provincia
            Scegli(corsisti, id);
            var modifica = Assert.IsType<NewCorsistaPage>(nav.CurrentPage);
            modifica.FindByName<ListView>("ItemsListView").TapRow(0);
            var cert2 = Assert.IsType<NewCertificazionePage>(nav.CurrentPage);
            var alert = cert2.FindByName<Picker>("alert");
            alert.SendSelect(alert.Items.IndexOf("Informato"));
            Tocca(cert2, "Salva");
            // The changed certification reaches the server with no Salva on the trainee page, and
            // the province saved earlier is kept.
            Ui.Until(() => SulServer(AppManager.Corsisti, id).Certificazioni.Single().Informato == "Informato");
            Assert.Equal("PD", SulServer(AppManager.Corsisti, id).Provincia);
            nav.PopAsync();

            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                // The row is looked up by Id because its position depends on the other trainees
                // already in the store.
                Bottone(lista.Rows[lista.Items.Cast<Corsista>().ToList().FindIndex(o => o.Id == id)], "Elimina").SendClicked();
                Ui.Until(() => AppManager.Corsisti.GetItem(id) == null);
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Assert.Null(SulServer(AppManager.Corsisti, id));
        }

        [Fact]
        public void L_aula_raccoglie_i_corsisti_e_chiusa_li_certifica_per_il_corso_e_non_si_modifica_piu()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var corso = Nuovo(AppManager.Corsi, new Corso { Descrizione = "Primo soccorso " + Sigla, Tipologia = "Sanità", AnniDurata = 2 });
            var anna = Nuovo(AppManager.Corsisti, new Corsista { Nome = "Anna " + Sigla });
            var bruno = Nuovo(AppManager.Corsisti, new Corsista { Nome = "Bruno " + Sigla });
            // Carla is inactive, so the picker must leave her out.
            var carla = Nuovo(AppManager.Corsisti, new Corsista { Nome = "Carla " + Sigla, Attivo = false });
            // Only Anna is preregistered, so she is the only trainee in the classroom it creates.
            Nuovo(AppManager.Iscrizioni, new Preiscrizione { Corso = corso, Corsista = anna, Partecipanti = 1 });

            // l'aula nasce dalle preiscrizioni del corso
            var preiscrizioni = new PreiscrizionePage(corso);
            var nav = Apri(preiscrizioni);
            Tocca(preiscrizioni, "Aula");
            Ui.Until(() => nav.CurrentPage is NewAulaTabbedPage);
            var pagina = Assert.IsType<NewAulaPage>(((TabbedPage)nav.CurrentPage).Children[0]);
            var righe = pagina.FindByName<ListView>("ItemsListView");
            Assert.Equal(new[] { anna.Id }, righe.Items.Cast<Corsista>().Select(o => o.Id));

            // un corsista si aggiunge una volta sola, e chi non è attivo non si sceglie
            for (int volte = 0; volte < 2; volte++)
            {
                Tocca(pagina, "Aggiungi");
                var scelta = Assert.IsType<CorsistiPage>(nav.CurrentPage);
                Assert.DoesNotContain(scelta.FindByName<ListView>("ItemsListView").Items.Cast<Corsista>(), o => o.Id == carla.Id);
                Scegli(scelta, bruno.Id);
                Ui.Until(() => nav.CurrentPage is NewAulaTabbedPage);
            }
            Assert.Equal(new[] { anna.Id, bruno.Id }, righe.Items.Cast<Corsista>().Select(o => o.Id));
            var idAula = pagina.Item.Id;
            Tocca(pagina, "Salva");
            // The null-conditional is needed because the classroom may not be on the server yet
            // while the wait runs.
            Ui.Until(() => nav.CurrentPage == preiscrizioni && SulServer(AppManager.Aule, idAula)?.Corsisti.Count == 2);

            // dall'elenco delle aule: cerca, apri e chiudi
            var aule = new AulePage();
            nav = Apri(aule);
            // The classroom is searched by its lower-cased unique code.
            aule.FindByName<SearchBar>("searchbar1").Text = pagina.Item.CodiceUnivoco.ToLower();
            Scegli(aule, idAula);
            var chiusura = (NewAulaPage)((TabbedPage)nav.CurrentPage).Children[0];
            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                Bottone(chiusura, "Chiudi aula").SendClicked();
                Ui.Until(() => SulServer(AppManager.Aule, idAula).Chiusa);
                // Closing sets the expiry to today plus the course's two years.
                Assert.Equal(DateTime.Today.AddYears(2), SulServer(AppManager.Aule, idAula).DataScadenza);
                foreach (var c in new[] { anna, bruno })
                    Ui.Until(() => SulServer(AppManager.Corsisti, c.Id).Certificazioni.Any(o => o.IdCorso == corso.Id && o.Scadenza == DateTime.Today.AddYears(2)));

                // chiusa, l'aula non prende altri corsisti né si salva
                Dialogs.Log.Clear();
                Tocca(chiusura, "Aggiungi");
                Tocca(chiusura, "Salva");
                // Both Aggiungi and Salva are refused with an "Aula chiusa" alert, and the page
                // stays open.
                Assert.Equal(new[] { "Aula chiusa", "Aula chiusa" }, Dialogs.Log.Select(o => o.Title));
                Assert.IsType<NewAulaTabbedPage>(nav.CurrentPage);

                // i corsisti del corso: prima quelli che lo hanno seguito
                var delCorso = new CorsistiPage(true, corso.Id);
                nav.PushAsync(delCorso);
                var primi = delCorso.FindByName<ListView>("ItemsListView").Items.Cast<Corsista>().Take(2).Select(o => o.Id);
                Assert.Equal(new[] { anna.Id, bruno.Id }.OrderBy(o => o), primi.OrderBy(o => o));
                // Going back to the root leaves the classroom list on top for the delete below.
                nav.PopToRootAsync();

                var lista = aule.FindByName<ListView>("ItemsListView");
                Bottone(lista.Rows[lista.Items.Cast<Aula>().ToList().FindIndex(o => o.Id == idAula)], "Elimina").SendClicked();
                Ui.Until(() => AppManager.Aule.GetItem(idAula) == null);
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Assert.Null(SulServer(AppManager.Aule, idAula));
        }

        [Fact]
        public void L_aula_aggiunta_dall_amministrazione_per_un_corso_prende_corsisti_e_lezioni_e_chiusa_li_certifica_dal_giorno_della_lezione()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var corso = Nuovo(AppManager.Corsi, new Corso { Descrizione = "Carrelli " + Sigla, Tipologia = "Sicurezza", AnniDurata = 5 });
            var elena = Nuovo(AppManager.Corsisti, new Corsista { Nome = "Elena " + Sigla });
            var fabio = Nuovo(AppManager.Corsisti, new Corsista { Nome = "Fabio " + Sigla });
            var docente = Nuovo(AppManager.Collaboratori, new Collaboratore { Nome = "Docente " + Sigla });

            // l'Amministrazione mostra le aule; l'aula nuova nasce dal corso scelto
            var hub = new AmministrazionePage();
            var nav = Apri(hub);
            // The Amministrazione page has exactly one child, the classroom list.
            var aule = Assert.IsType<AulePage>(Assert.Single(hub.Children));
            Tocca(aule, "Aggiungi");
            // A new classroom starts from a course chosen in the picker.
            Scegli(Assert.IsType<CorsiPage>(nav.CurrentPage), corso.Id);
            Ui.Until(() => nav.CurrentPage is NewAulaTabbedPage);
            var scheda = (TabbedPage)nav.CurrentPage;
            var dati = Assert.IsType<NewAulaPage>(scheda.Children[0]);
            foreach (var c in new[] { elena, fabio })
            {
                Tocca(dati, "Aggiungi");
                Scegli(Assert.IsType<CorsistiPage>(nav.CurrentPage), c.Id);
                Ui.Until(() => nav.CurrentPage == scheda);
            }

            // la lezione: data, orario e docente, salvati con l'aula e non sul corso
            var lezioni = Assert.IsType<ArgomentiPage>(scheda.Children[1]);
            scheda.CurrentPage = lezioni;
            Tocca(lezioni, "Aggiungi");
            var lezione = Assert.IsType<NewArgomentoPage>(nav.CurrentPage);
            lezione.Descendants().OfType<DatePicker>().Single().Date = new DateTime(2026, 3, 9);
            lezione.Descendants().OfType<TimePicker>().Single().Time = new TimeSpan(14, 0, 0);
            Bottone(lezione, "Docente").SendClicked();
            Scegli(Assert.IsType<CollaboratoriBWPage>(nav.CurrentPage), docente.Id);
            Tocca(lezione, "Salva");
            Ui.Until(() => nav.CurrentPage == scheda);
            // Salva on the lessons tab saves the whole classroom.
            Tocca(lezioni, "Salva");
            var id = dati.Item.Id;
            Ui.Until(() => nav.CurrentPage == hub && SulServer(AppManager.Aule, id) != null);
            var salvata = SulServer(AppManager.Aule, id);
            // The lesson is stored on the classroom's copy of the course, while the course on the
            // server keeps no topics.
            var l = salvata.Corso.Argomenti.Single();
            Assert.Equal((corso.Id, 2, new DateTime(2026, 3, 9), new TimeSpan(14, 0, 0), docente.Id), (salvata.Corso.Id, salvata.Corsisti.Count, l.Data, l.Orario, l.Docente.Id));
            Assert.Empty(SulServer(AppManager.Corsi, corso.Id).Argomenti);

            // chiusa, certifica i due corsisti dal giorno della lezione per gli anni del corso
            Scegli(aule, id);
            var chiusura = (NewAulaPage)((TabbedPage)nav.CurrentPage).Children[0];
            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                Bottone(chiusura, "Chiudi aula").SendClicked();
                foreach (var c in new[] { elena, fabio })
                    Ui.Until(() => SulServer(AppManager.Corsisti, c.Id).Certificazioni.Any(o => o.IdCorso == corso.Id && o.Conseguimento == new DateTime(2026, 3, 9) && o.Scadenza == new DateTime(2031, 3, 9)));
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
        }

        [Fact]
        public void La_persona_da_visitare_si_importa_dal_corsista_con_la_sua_azienda_e_le_visite()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var cantiere = Nuovo(AppManager.Clienti, new Cliente { Nome = "Cantiere " + Sigla });
            var studio = Nuovo(AppManager.Clienti, new Cliente { Nome = "Studio " + Sigla });
            var dario = Nuovo(AppManager.Corsisti, new Corsista { Nome = "Dario " + Sigla, Citta = "Verona", Provincia = "VR", Azienda = cantiere });
            var visite = new AVisitaPage();
            var nav = Apri(visite);
            // Visit records use the same seven-digit code sequence as the other Fornitore stores.
            var ultimo = UltimoCodice(AppManager.AVisita);

            Tocca(visite, "Aggiungi");
            var scheda = Assert.IsType<NewAVisitaPage>(nav.CurrentPage);
            Tocca(scheda, "Importa");
            Scegli(Assert.IsType<CorsistiPage>(nav.CurrentPage), dario.Id);
            Assert.Same(scheda, nav.CurrentPage);
            // Importing copies the trainee's name, city and company, and the record gets the next
            // code.
            Assert.Equal(("Dario " + Sigla, "Verona", cantiere.Id, (ultimo + 1).ToString("0000000")), (scheda.Item.Nome, scheda.Item.Citta, scheda.Item.Azienda.Id, scheda.Item.Codice));
            Bottone(scheda, "Azienda").SendClicked();
            // The company copied from the trainee is then replaced with another one.
            Scegli(Assert.IsType<ClientiBWPage>(nav.CurrentPage), studio.Id);

            Tocca(scheda, "Aggiungi Visita");
            var visita = Assert.IsType<NewVisitaPage>(nav.CurrentPage);
            Campo(visita, "Descrizione").Text = "Visita medica";
            Tocca(visita, "Salva");
            Ui.Until(() => nav.CurrentPage == scheda);
            Tocca(scheda, "Salva");
            var id = scheda.Item.Id;
            Ui.Until(() => nav.CurrentPage == visite && AppManager.AVisita.GetItem(id) != null);
            var salvata = SulServer(AppManager.AVisita, id);
            // The province came from the import, the company is the one chosen afterwards, and a
            // new visit expires one year from today.
            Assert.Equal(("VR", studio.Id, "Visita medica", DateTime.Today.AddYears(1)), (salvata.Provincia, salvata.Azienda.Id, salvata.Visite.Single().Descrizione, salvata.Visite.Single().Scadenza));

            // la visita si riapre dalla sua riga: scaduta, la lista la mostra tra le scadute
            Scegli(visite, id);
            var modifica = Assert.IsType<NewAVisitaPage>(nav.CurrentPage);
            modifica.FindByName<ListView>("ItemsListView").TapRow(0);
            var riapri = Assert.IsType<NewVisitaPage>(nav.CurrentPage);
            // The last DatePicker on the page holds the visit's expiry; setting it to yesterday
            // makes the visit expired.
            riapri.Descendants().OfType<DatePicker>().Last().Date = DateTime.Today.AddDays(-1);
            Tocca(riapri, "Salva");
            Ui.Until(() => SulServer(AppManager.AVisita, id).Visite.Single().Scadenza == DateTime.Today.AddDays(-1));
            // Once the visit has expired, the record's VisiteScadute text begins with that visit's
            // description.
            Ui.Until(() => AppManager.AVisita.GetItem(id).VisiteScadute.StartsWith("Visita medica"));
            nav.PopAsync();

            var lista = visite.FindByName<ListView>("ItemsListView");
            Dialogs.Handler = r => Task.FromResult(r.Accept ?? r.Cancel);
            try
            {
                // Elimina goes through only because the handler accepts inside this block, and the
                // record is removed from the store first and from the server next.
                Bottone(lista.Rows[lista.Items.Cast<AVisita>().ToList().FindIndex(o => o.Id == id)], "Elimina").SendClicked();
                Ui.Until(() => AppManager.AVisita.GetItem(id) == null);
            }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Assert.Null(SulServer(AppManager.AVisita, id));
        }
    }
}
