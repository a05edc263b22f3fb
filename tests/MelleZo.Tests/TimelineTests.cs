/*
 * Page-level tests of the contract timeline. Contracts and visits are saved through the same
 * MessagingCenter messages the app uses, then ResourcePage, TimelinePage and NewTimelinePage are
 * built inside a NavigationPage and operated with the helpers imported from Ui: Vista finds a view
 * by predicate, and SendClicked, Activate and TapItem act on it. Dialogs records every prompt in
 * its Log and answers it through its Handler. Each test checks the list on screen,
 * AppManager.Timeline and a direct read of the store. The mail test points the SMTP settings at
 * the local PostaFinta server and parses what that server received with MimeKit.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Views.GARVEVEX;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    [Collection("App")]
    public class TimelineTests
    {
        /// <summary>
        /// inizio and scadenza are day offsets from today: the defaults give a contract that
        /// started 30 days ago and expires in 300. Each contract gets a new client with a fresh
        /// Guid. The method returns only once the contracts store can find the new contract.
        /// </summary>
        static Contratto NuovoContratto(string cliente, Stato stato, string codiceServizio, int inizio = -30, int scadenza = 300)
        {
            var contratto = new Contratto
            {
                Cliente = new Fornitore { Id = Guid.NewGuid().ToString(), Nome = cliente },
                Stato = stato,
                Data = DateTime.Today.AddDays(inizio),
                DataScadenza = DateTime.Today.AddDays(scadenza)
            };
            contratto.Servizi.Add(new Servizio { Codice = codiceServizio, CodiceIVA = new CodiceIVA() });
            MessagingCenter.Send(contratto, "AddContratto");
            Ui.Until(() => AppManager.Contratti.GetItem2(contratto.Id) != null);
            return contratto;
        }

        /// <summary>
        /// Reads the visits straight from the store, bypassing Items; returns null when the id is
        /// absent.
        /// </summary>
        static TimelineVisit SulServer(string id)
        {
            return Ui.Wait(AppManager.Timeline.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);
        }

        /// <summary>
        /// The button is looked up in the row at the same index as the first item matching quale.
        /// </summary>
        static Button Riga(ListView lista, Func<object, bool> quale, string testo)
        {
            int i = lista.Items.ToList().FindIndex(o => quale(o));
            return Vista<Button>(lista.Rows[i], b => b.Text == testo);
        }

        // La timeline del contratto, aperta come la apre l'utente dalla pagina "Timeline contratti"
        static TimelinePage ApriTimeline(NavigationPage nav, ResourcePage risorse, Contratto contratto)
        {
            // Taps the row whose ContractId matches, as a user would, and fails unless the page
            // pushed is a TimelinePage.
            var lista = risorse.FindByName<ListView>("ItemsListView");
            lista.TapItem(lista.Items.Cast<TimeLineContract>().First(o => o.ContractId == contratto.Id));
            return Assert.IsType<TimelinePage>(nav.CurrentPage);
        }

        static NavigationPage Risorse(out ResourcePage risorse)
        {
            risorse = new ResourcePage();
            var nav = new NavigationPage(risorse);
            // Appearing is raised before the tests read ItemsListView.
            nav.SendAppearing();
            return nav;
        }

        static void Salva(NavigationPage nav, NewTimelinePage editor)
        {
            editor.ToolbarItems.First(t => t.Text == "Salva").Activate();
            // The editor leaving the top of the stack is the sign that saving finished.
            Ui.Until(() => nav.CurrentPage != editor);
        }

        [Fact]
        public void Il_report_della_verifica_HACCP_si_invia_per_posta()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var contratto = NuovoContratto("Ristorante Posta", Stato.Accettato, "04");
            // The SMTP settings point at the fake server's port on the server's address, without
            // SSL.
            var ip = AppManager.IP_Server;
            var posta = new PostaFinta();
            var imp = AppManager.Impostazioni;
            imp.SalvaImpostazione("SMTP", ip);
            imp.SalvaImpostazione("SMTP_PORT", posta.Porta);
            imp.SalvaImpostazione("USA_SSL", false);
            imp.SalvaImpostazione("EMAIL", "studio@studio.example");
            imp.SalvaImpostazione("MAILPWD", "segreta");
            // All four values are polled until they read back, rather than assumed saved once
            // SalvaImpostazione returns.
            Ui.Until(() => imp.GetImpostazione<int>("SMTP_PORT") == posta.Porta && imp.GetImpostazione<string>("MAILPWD") == "segreta"
                && imp.GetImpostazione<string>("SMTP") == ip && imp.GetImpostazione<string>("EMAIL") == "studio@studio.example");

            var nav = new NavigationPage(new ContentPage());
            nav.SendAppearing();
            // The editor is pushed directly, without going through the timeline page.
            var editor = new NewTimelinePage(new TimelineVisit { ContractId = contratto.Id, Data = DateTime.Today });
            nav.PushAsync(editor);
            Vista<Entry>(editor, e => e.Placeholder == "Titolo").Text = "VERIFICA HACCP";
            Vista<Entry>(editor, e => e.Placeholder == "N. Addetti").Text = "7";
            // Toggling Idoneo is what makes the report carry IDONEO, asserted below.
            editor.FindByName<Switch>("Idoneo").SendToggle();
            Exception errore = null;
            MessagingCenter.Subscribe<Exception>(this, "Error", e => errore = e);
            editor.ToolbarItems.First(t => t.Text == "Invia").Activate();
            // The test ends on whichever comes first: an exception on "Error" or the dialog
            // Dialogs logs after sending.
            Ui.Until(() => errore != null || Dialogs.Log.Any(r => r.Title == "Invio posta elettronica"));
            MessagingCenter.Unsubscribe<Exception>(this, "Error");

            Assert.Null(errore);
            // The recipient differs from the EMAIL setting.
            Assert.Equal("commerciale@studio.example", posta.Destinatario);
            // The text received by the fake server is parsed with MimeKit so the subject and HTML
            // body can be checked.
            var messaggio = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(posta.Dati)));
            Assert.Contains("Ristorante Posta", messaggio.Subject);
            Assert.Contains("N. Addetti: <strong>7</strong>", messaggio.HtmlBody);
            Assert.Contains("<strong>IDONEO</strong>", messaggio.HtmlBody);
        }

        [Fact]
        public void La_timeline_mostra_i_contratti_accettati_o_firmati_cerca_e_apre_visite_e_contratto()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var bar = NuovoContratto("Bar Sport Timeline", Stato.Accettato, "04");
            var pizzeria = NuovoContratto("Pizzeria Timeline", Stato.Firmato, "10");
            var trattoria = NuovoContratto("Trattoria Timeline", Stato.Rifiutato, "04");
            // Same client name as the bar, but a separate client record. This contract started 400
            // days ago and expires today, so it stands for the contract the bar's renewed one
            // replaces.
            var rinnovato = NuovoContratto("Bar Sport Timeline", Stato.Firmato, "04", -400, 0);
            var visita = new TimelineVisit { ContractId = bar.Id, Title = "Sopralluogo", Text = "Sopr.", Data = DateTime.Today };
            var vecchia = new TimelineVisit { ContractId = rinnovato.Id, Title = "Prima visita", Text = "Prima", Data = DateTime.Today.AddDays(-300) };
            MessagingCenter.Send(visita, "AddTimelineVisit");
            MessagingCenter.Send(vecchia, "AddTimelineVisit");
            Ui.Until(() => AppManager.Timeline.GetItem2(visita.Id) != null && AppManager.Timeline.GetItem2(vecchia.Id) != null);

            var nav = Risorse(out var risorse);
            var lista = risorse.FindByName<ListView>("ItemsListView");
            // Only rows named with "Timeline" are considered, so contracts left by other tests do
            // not count.
            var righe = lista.Items.Cast<TimeLineContract>().Where(o => o.ContractName.Contains("Timeline")).ToList();
            // il contratto rinnovato sta nella riga del nuovo, con le sue visite
            Assert.Equal(new[] { "Bar Sport Timeline", "Pizzeria Timeline" }, righe.Select(o => o.ContractName).OrderBy(o => o));
            // The bar's row lists both its own visit and the visit of the contract it renewed, in
            // that order.
            Assert.Equal(new[] { visita.Id, vecchia.Id }, righe.First(o => o.ContractId == bar.Id).Visite.Select(o => o.Id));
            Assert.Equal(Color.Red, righe.First(o => o.ContractId == bar.Id).ColoreRiga);
            Assert.Equal(Color.Green, righe.First(o => o.ContractId == pizzeria.Id).ColoreRiga);
            // The rejected contract gets no row.
            Assert.DoesNotContain(lista.Items.Cast<TimeLineContract>(), o => o.ContractId == trattoria.Id);

            // The search text is lower case while the names are capitalised, so matching here
            // ignores case.
            risorse.FindByName<SearchBar>("searchbar1").Text = "pizzeria timeline";
            Assert.Equal(new[] { pizzeria.Id }, lista.Items.Cast<TimeLineContract>().Select(o => o.ContractId));
            risorse.FindByName<SearchBar>("searchbar1").Text = "";
            // A year past the latest expiry hides every test row: if today plus 300 days falls in
            // 2026, "2027" is typed.
            Vista<Entry>(risorse, e => e.Placeholder == "Anno").Text = (DateTime.Today.AddDays(300).Year + 1).ToString();
            Assert.DoesNotContain(lista.Items.Cast<TimeLineContract>(), o => o.ContractName.Contains("Timeline"));
            Vista<Entry>(risorse, e => e.Placeholder == "Anno").Text = DateTime.Today.Year.ToString();

            // il pulsante della visita sulla barra del contratto apre la visita
            Riga(lista, o => ((TimeLineContract)o).ContractId == bar.Id, "Sopr.").SendClicked();
            var editor = Assert.IsType<NewTimelinePage>(nav.CurrentPage);
            Assert.Equal(visita.Id, editor.Item.Id);
            Ui.Wait(nav.PopAsync());

            var timeline = ApriTimeline(nav, risorse, bar);
            var visite = timeline.FindByName<ListView>("ItemsListView");
            Assert.Equal(new[] { "Sopralluogo", "Prima visita" }, visite.Items.Cast<TimelineVisit>().Select(o => o.Title));
            // The page stays subscribed to "CompletedContratto" after the test unless it is
            // removed here, and later tests would then reach it.
            MessagingCenter.Unsubscribe<System.Collections.Generic.List<Contratto>>(risorse, "CompletedContratto");
        }

        [Fact]
        public void Le_visite_di_un_contratto_si_aggiungono_fino_a_quattro_si_modificano_e_si_eliminano_sul_server()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var contratto = NuovoContratto("Gelateria Visite", Stato.Accettato, "07");
            var nav = Risorse(out var risorse);
            var timeline = ApriTimeline(nav, risorse, contratto);
            var visite = timeline.FindByName<ListView>("ItemsListView");
            var aggiungi = timeline.ToolbarItems.First(t => t.Text == "Aggiungi");

            // Each pass opens a new editor from Aggiungi and saves it with only a title, so the
            // date stays at its default.
            for (int i = 1; i <= 4; i++)
            {
                aggiungi.Activate();
                var nuova = Assert.IsType<NewTimelinePage>(nav.CurrentPage);
                Vista<Entry>(nuova, e => e.Placeholder == "Titolo").Text = "Visita " + i;
                Salva(nav, nuova);
            }
            Ui.Until(() => AppManager.Timeline.Items.Count(o => o.ContractId == contratto.Id) == 4);
            Assert.Equal(4, visite.Items.Count);
            // With four visits the add button is disabled.
            Assert.False(aggiungi.IsEnabled);
            var prima = AppManager.Timeline.Items.First(o => o.ContractId == contratto.Id && o.Title == "Visita 1");
            // The stored date of a visit saved without picking one is today.
            Assert.Equal(DateTime.Today, SulServer(prima.Id).Data);

            Riga(visite, o => ((TimelineVisit)o).Title == "Visita 1", "Modifica").SendClicked();
            var modifica = Assert.IsType<NewTimelinePage>(nav.CurrentPage);
            // The Grid parent check picks, among the editors with this placeholder, the one whose
            // parent is a Grid.
            Vista<Editor>(modifica, e => e.Placeholder == "Note" && e.Parent is Grid).Text = "Controllo eseguito";
            // The switch is found through the "Effettuata" label that shares its StackLayout.
            Vista<Switch>(modifica, s => ((StackLayout)s.Parent).Children.OfType<Label>().Any(l => l.Text == "Effettuata")).SendToggle();
            Salva(nav, modifica);
            Ui.Until(() => AppManager.Timeline.GetItem(prima.Id).Note == "Controllo eseguito");
            Assert.True(SulServer(prima.Id).Effettuata);

            // The confirmation prompt is answered "Elimina". The handler is put back to
            // CancelAtOnce right after, so later prompts are cancelled again.
            Dialogs.Handler = r => Task.FromResult("Elimina");
            Riga(visite, o => ((TimelineVisit)o).Title == "Visita 2", "Elimina").SendClicked();
            Dialogs.Handler = Dialogs.CancelAtOnce;
            Ui.Until(() => AppManager.Timeline.Items.Count(o => o.ContractId == contratto.Id) == 3);
            // Dropping back to three visits enables the add button again.
            Assert.True(aggiungi.IsEnabled);
            Assert.DoesNotContain(Ui.Wait(AppManager.Timeline.DataStore.GetItemsAsyncDirect(null)), o => o.ContractId == contratto.Id && o.Title == "Visita 2");

            // Saving the timeline page returns to the resources page.
            timeline.ToolbarItems.First(t => t.Text == "Salva").Activate();
            Ui.Until(() => nav.CurrentPage == risorse);
            MessagingCenter.Unsubscribe<System.Collections.Generic.List<Contratto>>(risorse, "CompletedContratto");
        }

        [Fact]
        public void La_visita_deve_cadere_nel_contratto_la_checklist_HACCP_ha_un_solo_esito_e_la_riga_admin_e_riservata()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var contratto = NuovoContratto("Mensa Regole", Stato.Firmato, "115");
            var nav = new NavigationPage(new ContentPage());
            nav.SendAppearing();
            var editor = new NewTimelinePage(new TimelineVisit { ContractId = contratto.Id, Data = DateTime.Today });
            nav.PushAsync(editor);
            // On the administrative workstation the admin row has a non-zero height.
            Assert.NotEqual(0, editor.FindByName<RowDefinition>("admin_riga").Height.Value);

            int inviate = 0;
            // Counts every "AddTimelineVisit" sent. The date one day past expiry must raise "Data
            // fuori contratto", send nothing and leave the editor open.
            MessagingCenter.Subscribe<TimelineVisit>(this, "AddTimelineVisit", v => inviate++);
            Vista<DatePicker>(editor, d => true).SendDate(contratto.DataScadenza.AddDays(1));
            editor.ToolbarItems.First(t => t.Text == "Salva").Activate();
            Ui.Until(() => Dialogs.Log.Any(r => r.Title == "Data fuori contratto"));
            MessagingCenter.Unsubscribe<TimelineVisit>(this, "AddTimelineVisit");
            Assert.Equal(0, inviate);
            Assert.Same(editor, nav.CurrentPage);

            var idoneo = editor.FindByName<Switch>("Idoneo");
            var nonIdoneo = editor.FindByName<Switch>("NonIdoneo");
            // The HACCP switches' container is hidden until the title is "VERIFICA HACCP".
            Assert.False(((View)idoneo.Parent.Parent).IsVisible);
            Vista<Entry>(editor, e => e.Placeholder == "Titolo").Text = "VERIFICA HACCP";
            Assert.True(((View)idoneo.Parent.Parent).IsVisible);
            idoneo.SendToggle();
            Assert.True(editor.Item.Haccp.Idoneo);
            Assert.False(nonIdoneo.IsToggled);
            // The two outcome switches exclude each other, and Haccp.Idoneo follows the last one
            // set.
            nonIdoneo.SendToggle();
            Assert.False(idoneo.IsToggled);
            Assert.False(editor.Item.Haccp.Idoneo);

            // Postazione is restored right after the constructor, yet the row stays at zero
            // height, so the row's height reflects the workstation at construction.
            AppManager.Postazione = TipoPostazione.Ufficio;
            var ufficio = new NewTimelinePage(new TimelineVisit { ContractId = contratto.Id, Data = DateTime.Today });
            AppManager.Postazione = TipoPostazione.Amministrativa;
            Assert.Equal(0, ufficio.FindByName<RowDefinition>("admin_riga").Height.Value);
        }
    }
}
