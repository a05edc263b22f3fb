/*
 * Drives the back-office dashboard through its calendar. Each fact seeds the AppManager stores by
 * sending "Add" messages, opens the App until its main page is the dashboard, then taps calendar
 * cells, appointments and toolbar items and checks which editor gets pushed on the Detail
 * NavigationPage. Avvia must run before seeding and Apri after it, so the dashboard is built from
 * stores that already hold the test data. The class is in the xUnit "App" collection, so its facts
 * never run in parallel with the other classes that share the same static stores.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Views;
using MelleZo.Views.BW;
using MelleZo.Views.GARVEVEX;
using Syncfusion.SfSchedule.XForms;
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
    public class CruscottoBWTests
    {
        /// <summary>
        /// Publishes the item on the MessagingCenter channel "Add" plus the store's
        /// SubscribeString, then blocks until the store returns it by Id. An Id that is already set
        /// is kept, and a new Guid is used only when it is null.
        /// </summary>
        static T Aggiungi<T>(ViewModels.ItemsViewModel<T> store, T item) where T : Item
        {
            item.Id ??= Guid.NewGuid().ToString();
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        // il back office parte come all'avvio, con tutti gli archivi caricati dal server
        static void Avvia(TipoPostazione postazione)
        {
            Ui.Start();
            StoreTests.Avvia(postazione);
        }

        // il cruscotto del back office appare (Detail del suo menu)
        static (CruscottoBWPageDetail, NavigationPage, SfSchedule) Apri()
        {
            // The casts below assume the App's main page becomes a CruscottoBWPage whose Detail is
            // a NavigationPage with the dashboard detail on top. SendAppearing then runs that
            // page's appearing logic, which fills the calendar named "schedule".
            var app = new App();
            Ui.Until(() => app.MainPage is CruscottoBWPage);
            var nav = (NavigationPage)((CruscottoBWPage)app.MainPage).Detail;
            var cruscotto = (CruscottoBWPageDetail)nav.CurrentPage;
            nav.SendAppearing();
            return (cruscotto, nav, cruscotto.FindByName<SfSchedule>("schedule"));
        }

        // il gesto apre l'editor T sopra il calendario; si torna indietro
        static T Apre<T>(NavigationPage nav, Action gesto) where T : Page
        {
            // Runs the gesture, waits for a page of type T on top, then pops it and returns it.
            // The caller can check which item the editor opened while the dashboard is already
            // back on top for the next gesture.
            gesto();
            Ui.Until(() => nav.CurrentPage is T);
            var editor = (T)nav.CurrentPage;
            Ui.Wait(nav.PopAsync());
            return editor;
        }

        [Fact]
        public void L_appuntamento_creato_da_un_giorno_del_calendario_si_vede_si_riapre_e_si_elimina()
        {
            Avvia(TipoPostazione.Amministrativa);
            // Three days ahead keeps both appointments in the future; the seeded visit runs
            // 15:00–16:00 on that day.
            var giorno = DateTime.Today.AddDays(3);
            Aggiungi(AppManager.Appuntamenti, new Appuntamento { ScheduleAppointment = new ScheduleAppointment { Subject = "Visita cliente", StartTime = giorno.AddHours(15), EndTime = giorno.AddHours(16) } });
            var (cruscotto, nav, calendario) = Apri();
            Assert.Contains(calendario.AppointmentsOn(giorno), a => a.Subject == "Visita cliente");

            // Tapping the empty cell first selects the day that "Aggiungi" uses, so the new editor
            // starts at midnight of giorno, as asserted below.
            calendario.SendCellTapped(giorno);
            Tocca(cruscotto, "Aggiungi");
            Ui.Until(() => nav.CurrentPage is NewAppuntamentoPage);
            var editor = Assert.IsType<NewAppuntamentoPage>(nav.CurrentPage);
            Assert.Equal(giorno, editor.Item.ScheduleAppointment.StartTime);
            editor.Descendants().OfType<Entry>().First(e => e.Placeholder == "Oggetto").Text = "Riunione soci";
            // A 9:00–10:00 slot puts the new meeting before the 15:00 visit, which is why the
            // reloaded day lists "Riunione soci" first and index 0 is the meeting.
            editor.FindByName<TimePicker>("starttime").SendTime(new TimeSpan(9, 0, 0));
            editor.FindByName<TimePicker>("endtime").SendTime(new TimeSpan(10, 0, 0));
            Tocca(editor, "Salva");
            Assert.Same(cruscotto, nav.CurrentPage);
            var id = editor.Item.Id;
            Ui.Until(() => AppManager.Appuntamenti.GetItem(id) != null);

            // ricaricato, il giorno mostra i due appuntamenti una volta ciascuno
            Tocca(cruscotto, "Aggiorna");
            // The test waits for the new subject, then compares the whole list, so a reload that
            // keeps a stale copy next to the fresh one also fails.
            Ui.Until(() => calendario.AppointmentsOn(giorno).Any(a => a.Subject == "Riunione soci"));
            Assert.Equal(new[] { "Riunione soci", "Visita cliente" }, calendario.AppointmentsOn(giorno).Select(a => a.Subject));
            var riunione = calendario.AppointmentsOn(giorno)[0];
            Assert.Equal((giorno.AddHours(9), giorno.AddHours(10)), (riunione.StartTime, riunione.EndTime));

            // A tap on the meeting must open that same record (same Id), while the "Appuntamenti"
            // button opens the list page; Apre pops both again.
            Assert.Equal(id, Apre<NewAppuntamentoPage>(nav, () => calendario.TapAppointment(riunione)).Item.Id);
            Apre<AppuntamentiPage>(nav, () => cruscotto.Descendants().OfType<Button>().Single(b => b.Text == "Appuntamenti").SendClicked());

            // The appointment is read from the calendar again after the two navigations instead of
            // reusing riunione, and it is passed with the cell tap so "Elimina" targets it.
            riunione = calendario.AppointmentsOn(giorno)[0];
            calendario.SendCellTapped(giorno, riunione);
            // Accetta answers the confirmation raised by the tap. The final check reads the data
            // store directly, not only the cached Appuntamenti list.
            Accetta(() => Tocca(cruscotto, "Elimina"));
            Ui.Until(() => AppManager.Appuntamenti.GetItem(id) == null);
            Assert.Equal(new[] { "Visita cliente" }, calendario.AppointmentsOn(giorno).Select(a => a.Subject));
            Assert.DoesNotContain(Ui.Wait(AppManager.Appuntamenti.DataStore.GetItemsAsyncDirect(null)), o => o.Id == id);
            cruscotto.CleanUp();
        }

        [Fact]
        public void Le_scadenze_del_calendario_aprono_contratto_preventivo_fattura_e_corsista()
        {
            Avvia(TipoPostazione.Dirigente);
            var oggi = DateTime.Today;
            var cliente = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Hotel Lago" };
            // Each rate is 300, due a given number of days from today. The distinct offsets (10,
            // 12, 14) let each document's payment be found by its date.
            VocePagamento Rata(int giorni) => new VocePagamento { Id = Guid.NewGuid().ToString(), Cosa = "Rata", Importo = 300, Scadenza = oggi.AddDays(giorni) };
            var contratto = new Contratto { Numero = 7, Data = oggi, DataScadenza = oggi.AddDays(60), Cliente = cliente, Stato = Stato.Firmato };
            contratto.PagamentiPrevisti.Add(Rata(10));
            Aggiungi(AppManager.Contratti, contratto);
            // An accepted contract from last year that expires in 5 days. Together with
            // contratto's own 60-day expiry, it produces the two orange entries checked below.
            var scadente = Aggiungi(AppManager.Contratti, new Contratto { Numero = 6, Data = oggi.AddYears(-1), DataScadenza = oggi.AddDays(5), Cliente = cliente, Stato = Stato.Accettato });
            var preventivo = new PreventivoServizi { Numero = 8, Data = oggi, Cliente = cliente, Stato = Stato.Accettato, InCalendario = true };
            preventivo.PagamentiPrevisti.Add(Rata(12));
            Aggiungi(AppManager.Preventivi, preventivo);
            var fattura = new DocumentoUscita { Causale = CausaleDocumentoUscita.Fattura, Numero = 9, Data = oggi, Cliente = cliente };
            fattura.PagamentiPrevisti.Add(Rata(14));
            Aggiungi(AppManager.FattureProForma, fattura);
            var corso = Aggiungi(AppManager.Corsi, new Corso { Descrizione = "Antincendio" });
            var corsista = new Corsista { Nome = "Mario Neri", Attivo = true };
            corsista.Certificazioni.Add(new Certificazione { Id = Guid.NewGuid().ToString(), IdCorso = corso.Id, Descrizione = "Antincendio", Scadenza = oggi.AddDays(20), Informato = "Non informato" });
            Aggiungi(AppManager.Corsisti, corsista);
            // Anna Rossi's certificate is marked "Informato" and is due two days after Mario's;
            // the dashboard shows it in BlueViolet instead of Violet.
            var informato = new Corsista { Nome = "Anna Rossi", Attivo = true };
            informato.Certificazioni.Add(new Certificazione { Id = Guid.NewGuid().ToString(), IdCorso = corso.Id, Descrizione = "Antincendio", Scadenza = oggi.AddDays(22), Informato = "Informato" });
            Aggiungi(AppManager.Corsisti, informato);
            var visitato = new AVisita { Nome = "Luca Bianchi", Attivo = true };
            var visita = new Visita { Id = Guid.NewGuid().ToString(), Descrizione = "Visita medica", Scadenza = oggi.AddDays(18) };
            visitato.Visite.Add(visita);
            Aggiungi(AppManager.AVisita, visitato);

            var (cruscotto, nav, calendario) = Apri();
            // Finds the one appointment of a given colour whose Notes hold the source Id; Single
            // fails on none or on duplicates. Colour encodes the kind: red is a contract rate,
            // orange a contract expiry, gold a quote rate, green an invoice collection, violet an
            // uninformed trainee's certificate, crimson a medical visit.
            ScheduleAppointment Scadenza(Color colore, string id) => calendario.Appointments.Single(a => a.Color == colore && a.Notes == id);
            Assert.Equal(oggi.AddDays(10), Scadenza(Color.Red, contratto.Id).StartTime);
            Assert.Equal(oggi.AddDays(60), Scadenza(Color.Orange, contratto.Id).StartTime);
            Assert.Equal(oggi.AddDays(5), Scadenza(Color.Orange, scadente.Id).StartTime);
            Assert.Equal(oggi.AddDays(12), Scadenza(Color.Gold, preventivo.Id).StartTime);
            // The green subject must carry the 300 amount and end with the client name.
            Assert.Matches("^Incasso Fattura .*300.* Hotel Lago$", Scadenza(Color.Green, fattura.Id).Subject);
            // The subject joins the certificate description and the trainee's name with a carriage
            // return.
            Assert.Equal("Scadenza Antincendio\rMario Neri", Scadenza(Color.Violet, corsista.Id).Subject);

            // un tocco apre il documento, una pressione lunga il corsista
            var rata = Apre<NewContrattoTabbedPage>(nav, () => calendario.TapAppointment(Scadenza(Color.Red, contratto.Id)));
            Assert.Equal(contratto.Id, Assert.IsType<NewContrattoPage>(rata.Children[0]).Item.Id);
            var rinnovo = Apre<NewContrattoTabbedPage>(nav, () => calendario.TapAppointment(Scadenza(Color.Orange, scadente.Id)));
            Assert.Equal(scadente.Id, Assert.IsType<NewContrattoPage>(rinnovo.Children[0]).Item.Id);
            var offerta = Apre<NewPreventivoTabbedPage>(nav, () => calendario.TapAppointment(Scadenza(Color.Gold, preventivo.Id)));
            Assert.Equal(preventivo.Id, Assert.IsType<NewPreventivoPage>(offerta.Children[0]).Item.Id);
            var incasso = Apre<NewDocUscitaBWTabbedPage>(nav, () => calendario.TapAppointment(Scadenza(Color.Green, fattura.Id)));
            Assert.Equal(fattura.Id, Assert.IsType<NewDocServiziUscitaBWPage>(incasso.Children[0]).Item.Id);
            var scadenza = Scadenza(Color.Violet, corsista.Id);
            // A long press on the cell, passing the appointment, opens the trainee record instead
            // of the enrolment flow that a tap starts further down.
            Assert.Equal(corsista.Id, Apre<NewCorsistaPage>(nav, () => calendario.SendCellLongPressed(scadenza.StartTime, scadenza)).Item.Id);
            // For a medical visit the Notes hold the visit's Id, yet the page opened is the record
            // of the AVisita that owns it.
            Assert.Equal(visitato.Id, Apre<NewAVisitaPage>(nav, () => calendario.TapAppointment(Scadenza(Color.Crimson, visita.Id))).Item.Id);

            // la certificazione di cui il corsista è informato va come le altre: la preiscrizione, non un appuntamento vuoto
            Dialogs.Log.Clear();
            // The log was cleared, so its last entry is the dialog raised by this tap. The
            // "Corsista" title plus the dashboard staying on top show that no editor was pushed.
            calendario.TapAppointment(Scadenza(Color.BlueViolet, informato.Id));
            Assert.Equal("Corsista", Dialogs.Log.Last().Title);
            Assert.Same(cruscotto, nav.CurrentPage);

            // toccata, la scadenza del corsista lo mette in preiscrizione al corso
            Accetta(() => calendario.TapAppointment(Scadenza(Color.Violet, corsista.Id)));
            // Accetta accepted the dialog, so an enrolment for this trainee must appear in
            // Iscrizioni, linked to the course seeded above.
            Ui.Until(() => AppManager.Iscrizioni.Items.Any(o => o.Corsista?.Id == corsista.Id));
            Assert.Equal(corso.Id, AppManager.Iscrizioni.Items.Single(o => o.Corsista?.Id == corsista.Id).Corso.Id);
            cruscotto.CleanUp();
        }

        [Fact]
        public void Il_calendario_dell_avvio_mostra_le_scadenze_del_cruscotto_riaperto()
        {
            Avvia(TipoPostazione.Amministrativa);
            var oggi = DateTime.Today;
            var cliente = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Palestra Avvio" };
            // An advance of 87 due in 4 days. It is both the contract's expected payment and an
            // entry that the invoice lists in Riferiti and among its own payments.
            var acconto = new VocePagamento { Id = Guid.NewGuid().ToString(), Cosa = "Acconto", Importo = 87, Scadenza = oggi.AddDays(4) };
            var contratto = new Contratto { Numero = 31, Data = oggi, DataScadenza = oggi.AddDays(90), Cliente = cliente, Stato = Stato.Firmato };
            contratto.PagamentiPrevisti.Add(acconto);
            Aggiungi(AppManager.Contratti, contratto);
            var fattura = new DocumentoUscita { Causale = CausaleDocumentoUscita.Fattura, Numero = 32, Data = oggi, Cliente = cliente };
            fattura.Riferiti.Add(acconto.Id);
            fattura.PagamentiPrevisti.Add(acconto);
            Aggiungi(AppManager.FattureProForma, fattura);
            // A timeline visit for the contract, flagged Calendarizza, adds one more dated entry
            // six days out.
            Aggiungi(AppManager.Timeline, new TimelineVisit { ContractId = contratto.Id, Data = oggi.AddDays(6), Calendarizza = true });
            // Renders each appointment as "date subject" and sorts the strings, so two pages
            // compare equal whatever order they built their appointments in.
            static string[] Scadenze(CruscottoBWPageDetail c) => c.FindByName<SfSchedule>("schedule").Appointments.Select(a => $"{a.StartTime:d} {a.Subject}").OrderBy(s => s).ToArray();

            // Runs once as Ufficio and once as Amministrativa; only the latter expects the invoice
            // collection entry.
            foreach (var postazione in new[] { TipoPostazione.Ufficio, TipoPostazione.Amministrativa })
            {
                // il calendario appare mentre gli archivi si caricano dal server
                AppManager.Postazione = postazione;
                // avvio is created and shown before Avvia loads the stores, riaperto after. Equal
                // lists require the first page to take in data that arrived after it appeared.
                var avvio = new CruscottoBWPageDetail();
                avvio.SendAppearing();
                Avvia(postazione);
                var riaperto = new CruscottoBWPageDetail();
                riaperto.SendAppearing();
                Assert.Equal(Scadenze(riaperto), Scadenze(avvio));
                // Both workstation types must show some entry ending in "-Palestra Avvio".
                Assert.Contains(Scadenze(avvio), s => s.EndsWith("-Palestra Avvio"));
                if (postazione == TipoPostazione.Amministrativa)
                    Assert.Contains(Scadenze(avvio), s => s.Contains("Incasso Fattura") && s.EndsWith("Palestra Avvio"));
                // With the advance already referenced by the invoice, no "Fatturare" entry for
                // this client may appear.
                Assert.DoesNotContain(Scadenze(avvio), s => s.Contains("Fatturare") && s.Contains("Palestra Avvio"));
                // Both pages are cleaned up in each pass, before the next workstation type builds
                // new ones.
                avvio.CleanUp();
                riaperto.CleanUp();
            }
        }
    }
}
