/*
 * Fills a Syncfusion SfSchedule calendar with entries from several sources held in AppManager, all
 * kept in one ScheduleAppointmentCollection: appointments, timeline visits, contract and quote
 * billing dates, invoice collections, course certificate deadlines and visit deadlines. Each
 * source has its own fixed Color. That color is the key both for removing a source's old entries
 * before it is rebound and for choosing which editor page a tap opens. Notes (and Location, for
 * certificates) carries the id to look up. OnAppearing calls Bind, which clears the collection and
 * rebinds every source, while MessagingCenter subscriptions made in the constructor rebind single
 * sources as their load-complete messages arrive. Workstations other than Amministrativa and
 * Dirigente get only timeline entries, and the toolbar acts on the date and appointment stored by
 * the last cell tap.
 */
using System;
using MelleZo.Models;
using MelleZo.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfSchedule.XForms;
using TG = Syncfusion.SfSchedule.XForms.SfSchedule;
using System.Collections.Generic;
using MelleZo.Models.Documenti;
using System.Text;
using MelleZo.Views.GARVEVEX;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruscottoBWPageDetail : ContentPage, ICleanUp
    {
        /// <summary>
        /// Date of the last tapped cell; null until a cell is tapped, after which the add button
        /// opens a new appointment on that date.
        /// </summary>
        DateTime? currDatetime;
        /// <summary>
        /// Appointment under the last tapped cell, or null when the tapped cell had none; the
        /// delete button acts on it.
        /// </summary>
        ScheduleAppointment _current;

        /// <summary>
        /// Set from AppManager.Appuntamenti in Bind and in the CompletedAppuntamento handler;
        /// reload, BindData and the fallback branch of the tap handlers read it.
        /// </summary>
        public MelleZo.ViewModels.AppuntamentiViewModel viewModel { get; set; }
        public ObservableCollection<ScheduleAppointment> Items { get; set; }

        public CruscottoBWPageDetail()
        {
            InitializeComponent();

            // Vistas_SelectedIndexChanged casts this index directly to ScheduleView, so the picker
            // entries must follow the enum's order and this value picks the starting view.
            vistas.SelectedIndex = 3;

            this.AddCommonToolbar();

            Title = "Calendario";

            // Registered for every workstation type, so timeline entries are rebuilt whenever the
            // timeline finishes loading.
            MessagingCenter.Subscribe<List<TimelineVisit>>(this, "CompletedTimelineVisit", (lista) => BindTimeline(lista));
            // BindTimeline skips visits whose contract AppManager.Contratti cannot find, so once
            // contracts finish loading the timeline is rebuilt from AppManager.Timeline to pick up
            // the visits skipped before.
            MessagingCenter.Subscribe<List<Contratto>>(this, "CompletedContratto", (lista) => BindTimeline(AppManager.Timeline.Items.ToList()));

            // Only Amministrativa and Dirigente workstations get the full calendar; every other
            // type takes this branch and sees timeline entries alone.
            if (AppManager.Postazione != TipoPostazione.Amministrativa && AppManager.Postazione != TipoPostazione.Dirigente)
            {
                // Removes every toolbar item added so far, so these workstations have no add,
                // delete or refresh buttons.
                ToolbarItems.Clear();

                // Every Bind method casts DataSource to ScheduleAppointmentCollection and returns
                // when the cast fails, so this collection must be in place before any completion
                // message arrives.
                schedule.DataSource = new ScheduleAppointmentCollection();

                // Lets XAML bindings reach MostraRiquadro and Items on the page itself.
                BindingContext = this;

                schedule.MonthInlineAppointmentTapped += Schedule_MonthInlineAppointmentTapped;

                schedule.MonthViewSettings.AppointmentDisplayMode = AppointmentDisplayMode.Appointment;
                schedule.MonthViewSettings.ShowAgendaView = AppManager.MostraRiquadro;

                schedule.FirstDayOfWeek = 2;

                schedule.CellLongPressed += Schedule_CellLongPressed;
            }
            else
            {
                // Only this branch hooks the handler that shrinks appointment text.
                schedule.OnAppointmentLoadedEvent += Schedule_OnAppointmentLoadedEvent;

                MessagingCenter.Subscribe<List<Appuntamento>>(this, "CompletedAppuntamento", (lista) =>
                {
                    // Keeps viewModel pointing at the current AppManager.Appuntamenti before the
                    // appointments are bound.
                    viewModel = AppManager.Appuntamenti;
                    
                    BindAppuntamenti(lista);
                });

                // BindIncassi consults AppManager.FattureCModel to hide invoices already sent, so
                // collections are bound after the e-invoices load; if the pro-forma documents are
                // not loaded yet it waits for their own completion message instead.
                MessagingCenter.Subscribe<List<MelleZo.Models.eFatture.eFattura>>(this, "CompletedeFatturaC", (lista) =>
                {
                    if (!AppManager.FattureProForma.LoadComplete)
                    {
                        MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "CompletedProForma", (lista2) =>
                        {
                            BindIncassi(lista2);
                        });
                    }
                    else
                        BindIncassi(AppManager.FattureProForma.Items.ToList());
                });

                // Contracts and quotes are bound after the pro-forma documents load; each binds at
                // once when its manager already reports LoadComplete, otherwise when its own
                // completion message arrives.
                MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "CompletedProForma", (lista) =>
                {
                    if (!AppManager.Contratti.LoadComplete)
                    {
                        MessagingCenter.Subscribe<List<Contratto>>(this, "CompletedContratto", (lista2) =>
                        {
                            BindContratti(lista2);
                        });
                    }
                    else
                        BindContratti(AppManager.Contratti.Items.ToList());

                    if (!AppManager.Preventivi.LoadComplete)
                    {
                        MessagingCenter.Subscribe<List<PreventivoServizi>>(this, "CompletedPreventivo", (lista2) =>
                        {
                            BindPreventivi(lista2);
                        });
                    }
                    else
                        BindPreventivi(AppManager.Preventivi.Items.ToList());

                }); 

                MessagingCenter.Subscribe<List<Corsista>>(this, "CompletedCorsista", (lista) =>
                {
                    BindCorsisti(lista);
                });

                MessagingCenter.Subscribe<List<AVisita>>(this, "CompletedAVisita", (lista) =>
                {
                    BindVisite(lista);
                });

                // Same setup as the other branch; the collection must exist before the handlers
                // subscribed above can bind anything.
                schedule.DataSource = new ScheduleAppointmentCollection();

                BindingContext = this;

                schedule.MonthInlineAppointmentTapped += Schedule_MonthInlineAppointmentTapped;

                schedule.MonthViewSettings.AppointmentDisplayMode = AppointmentDisplayMode.Appointment;
                schedule.MonthViewSettings.ShowAgendaView = AppManager.MostraRiquadro;

                schedule.FirstDayOfWeek = 2;

                schedule.CellLongPressed += Schedule_CellLongPressed;
            }
        }


        /// <summary>
        /// Getter and setter both go through AppManager, so the setting is shared beyond this page;
        /// the setter also toggles the month view's agenda pane immediately.
        /// </summary>
        public bool MostraRiquadro
        {
            get => AppManager.MostraRiquadro;
            set
            {
                AppManager.MostraRiquadro = value;
                schedule.MonthViewSettings.ShowAgendaView = value;
            }
        }

        /// <summary>
        /// Replaces a month cell's content with a padded stack of green, word-wrapped labels, one
        /// per appointment. A null appointment still gets an empty label, and a null appointment
        /// list leaves the cell's default view.
        /// </summary>
        private void Schedule_OnMonthCellLoadedEvent(object sender, MonthCellLoadedEventArgs e)
        {
            if (e.appointments == null)
                return;

            var stack = new StackLayout
            {
                Padding = new Thickness(10)
            };

            var builder = new StringBuilder();

            foreach (var appointment in e.appointments)
            {
                var lbl = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    BackgroundColor = Color.Green,
                };

                if (appointment != null)
                {
                    lbl.Text = ((ScheduleAppointment)appointment).Subject;

                    builder.Append(lbl.Text + "\r\n");
                }

                stack.Children.Add(lbl);
            }

            e.view = stack;
        }

        /// <summary>
        /// Hooked only for Amministrativa and Dirigente workstations; sets every loaded
        /// appointment's font size to 10.
        /// </summary>
        private void Schedule_OnAppointmentLoadedEvent(object sender, AppointmentLoadedEventArgs e)
        {
            e.appointmentStyle.FontSize = 10;
        }

        /// <summary>
        /// Shared click handler; the sender is compared with the named toolbar items to choose the
        /// action.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == aggiungi)
            {
                // Without a prior cell tap the new appointment page opens with its parameterless
                // constructor.
                if (currDatetime != null)
                {
                    await Navigation.PushAsync(new NewAppuntamentoPage(currDatetime.Value));
                }
                else
                    await Navigation.PushAsync(new NewAppuntamentoPage());
            }
            else if (sender == elimina)
            {
                // Nothing happens unless the last tapped cell held an appointment.
                if (_current != null)
                {
                    if (await DisplayAlert("Eliminazione", "Rimuovere l'appuntamento selezionato?", "Rimuovi", "Annulla"))
                    {
                        var appuntamenti = schedule.DataSource as ScheduleAppointmentCollection;
                        if (appuntamenti != null)
                        {
                            // Matches by reference, so only the very ScheduleAppointment object of
                            // an Appuntamento is found; billing, deadline and timeline entries
                            // yield null and are left in place.
                            var a = AppManager.Appuntamenti.Items.FirstOrDefault(o => o.ScheduleAppointment == _current);

                            if (a != null)
                            {
                                // Deletion of the stored record is handed to whoever handles
                                // DeleteAppuntamento, while the calendar entry is removed here
                                // directly.
                                MessagingCenter.Send<Appuntamento>(a, "DeleteAppuntamento");

                                appuntamenti.Remove(_current);
                            }

                            a = null;
                        }

                        appuntamenti = null;
                    }
                }
            }
            else if (sender == aggiorna)
            {
                StartReloadItems();
            }
        }

        /// <summary>
        /// Rebuilds course certificate deadlines from AppManager.Corsisti rather than from the
        /// argument, for active corsisti only. Notes carries the corsista id and Location the
        /// course id, which the tap handlers use to find both.
        /// </summary>
        private void BindCorsisti(List<Corsista> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            // ToList takes a snapshot of the matches so the collection can be changed while
            // removing; Violet and BlueViolet together mark this source's entries, the same
            // pattern the other Bind methods use with their own colors.
            foreach (var o in p.Where(o => o.Color == Color.Violet || o.Color == Color.BlueViolet).ToList())
            {
                p.Remove(o);
            }

            foreach (var o in AppManager.Corsisti.Items.Where(o=>o.Attivo).ToList())
            {
                foreach (var i in o.Certificazioni)
                {
                    // Example: Informato empty or "Non informato" gives a Violet entry,
                    // "Informato" gives BlueViolet, and any other value adds nothing for that
                    // certificate.
                    if (string.IsNullOrEmpty(i.Informato) || i.Informato == "Informato" || i.Informato == "Non informato")
                    {
                        var temp = new ScheduleAppointment()
                        {
                            Color = Color.Violet,
                            IsAllDay = true,
                            Subject = $"Scadenza {i.Descrizione}\r{o.Nome}",
                            StartTime = i.Scadenza,
                            EndTime = i.Scadenza,
                            Notes = o.Id,
                            Location = i.IdCorso
                        };
                        if (i.Informato == "Informato")
                            temp.Color = Color.BlueViolet;

                        p.Add(temp);
                    }

                }
                    
            }
        }

        /// <summary>
        /// Adds a Crimson all-day entry for each visit of every active AVisita in
        /// AppManager.AVisita, ignoring the argument. Notes holds the single visit's id, not the
        /// AVisita's.
        /// </summary>
        private void BindVisite(List<AVisita> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            foreach (var o in p.Where(o => o.Color == Color.Crimson).ToList())
            {
                p.Remove(o);
            }

            foreach (var o in AppManager.AVisita.Items.Where(o => o.Attivo).ToList())
            {
                foreach (var i in o.Visite)
                {
                    p.Add(new ScheduleAppointment()
                    {
                        Color = Color.Crimson,
                        IsAllDay = true,
                        Subject = $"Scadenza {i.Descrizione}\r{o.Nome}",
                        StartTime = i.Scadenza,
                        EndTime = i.Scadenza,
                        Notes = i.Id
                    });
                }

            }
        }

        /// <summary>
        /// Only visits with Calendarizza set are shown, and each needs its contract from
        /// AppManager.Contratti for the client name in the subject; visits whose contract is not
        /// found are skipped.
        /// </summary>
        private void BindTimeline(List<TimelineVisit> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            foreach (var o in p.Where(o => o.Color == Color.ForestGreen).ToList())
            {
                p.Remove(o);
            }

            foreach (var o in lista.Where(o=>o.Calendarizza).ToList())
            {
                var c = AppManager.Contratti.GetItem(o.ContractId);
                if (c == null)
                    continue;

                p.Add(new ScheduleAppointment()
                {
                    Color = Color.ForestGreen,
                    IsAllDay = true,
                    Subject = $"{o.Text}-{c.Cliente.Nome}",
                    StartTime = o.Data,
                    EndTime = o.Data,
                    Notes = o.Id
                });
            }
        }

        /// <summary>
        /// Two passes over the contracts, both limited to Accettato or Firmato: Red entries for
        /// each selectable planned payment, then Orange entries for each contract's expiry date.
        /// </summary>
        private void BindContratti(List<Contratto> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            foreach (var o in p.Where(o=>o.Color==Color.Red).ToList())
            {
                p.Remove(o);
            }

            // Example: an accepted contract with three planned payments, two of them
            // Selezionabile, yields two Red entries here and one Orange entry below; a contract in
            // any other state yields none.
            foreach (var o in lista.Where(o => o.PagamentiPrevisti.Count>0))
            {
                if (o.Stato == Stato.Accettato || o.Stato == Stato.Firmato)
                {
                    foreach (var r in o.PagamentiPrevisti)
                    {
                        if (r.Selezionabile)
                            p.Add(new ScheduleAppointment()
                            {
                                Color = Color.Red,
                                IsAllDay = true,
                                Subject = $"Fatturare {r.Importo:c} Contratto {o.Cliente.Nome} n° {o.Numero}",
                                StartTime = r.Scadenza,
                                EndTime = r.Scadenza,
                                Notes = o.Id
                            });
                    } 
                }
            }

            //Scadenzari
            foreach(var o in p.Where(o => o.Color == Color.Orange).ToList())
            {
                p.Remove(o);
            }

            // Unlike the first pass, contracts without planned payments still get an expiry entry.
            foreach (var o in lista)
            {
                if (o.Stato == Stato.Accettato || o.Stato == Stato.Firmato)
                {
                    p.Add(new ScheduleAppointment()
                    {
                        Color = Color.Orange,
                        IsAllDay = true,
                        Subject = $"Scadenza Contratto {o.Cliente.Nome} n° {o.Numero}",
                        StartTime = o.DataScadenza,
                        EndTime = o.DataScadenza,
                        Notes = o.Id
                    });
                }
            }
        }

        /// <summary>
        /// Same shape as the contract payments but in Gold, and only for quotes flagged
        /// InCalendario. The amount is written without the currency format used for contracts.
        /// </summary>
        private void BindPreventivi(List<PreventivoServizi> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            foreach (var o in p.Where(o => o.Color == Color.Gold).ToList())
            {
                p.Remove(o);
            }
            foreach (var o in lista.Where(o => o.InCalendario && o.PagamentiPrevisti.Count>0))
            {
                if (o.Stato == Stato.Accettato || o.Stato == Stato.Firmato)
                {
                    foreach (var r in o.PagamentiPrevisti)
                    {
                        if (r.Selezionabile)
                            p.Add(new ScheduleAppointment()
                            {
                                Color = Color.Gold,
                                IsAllDay = true,
                                Subject = $"Fatturare {r.Importo} Preventivo {o.Cliente.Nome} n° {o.Numero}",
                                StartTime = r.Scadenza,
                                EndTime = r.Scadenza,
                                Notes = o.Id
                            });
                    }
                    
                }
            }
        }

        /// <summary>
        /// Shows expected collections for pro-forma documents whose causale is Fattura and that
        /// have at least one planned payment.
        /// </summary>
        private void BindIncassi(List<DocumentoUscita> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            foreach (var o in p.Where(o => o.Color == Color.Green).ToList())
            {
                p.Remove(o);
            }

            foreach (var item in lista.Where(o => o.Causale == CausaleDocumentoUscita.Fattura && o.PagamentiPrevisti.Count>0))
            {
                // Finds the e-invoice linked to this document. When none exists or it is still
                // DaInviare, every planned payment becomes a Green entry; otherwise the document
                // is skipped, so a document with two payments whose e-invoice was already sent
                // adds nothing.
                var f = AppManager.FattureCModel.Items.FirstOrDefault(o => o.DocumentoUscita?.Id == item.Id);
                if(f == null ||  f.DaInviare)
                {
                    foreach (var a in item.PagamentiPrevisti)
                    {
                        p.Add(new ScheduleAppointment()
                        {
                            Color = Color.Green,
                            IsAllDay = true,
                            Subject = $"Incasso Fattura {a.Importo:c} {item.Cliente.Nome}",
                            StartTime = a.Scadenza,
                            EndTime = a.Scadenza,
                            Notes = item.Id
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Appointments are recognized by the Accent color, which is written onto each
        /// appointment's own ScheduleAppointment object.
        /// </summary>
        private void BindAppuntamenti(List<Appuntamento> lista)
        {
            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            // After this removal, the Contains check below only keeps the same ScheduleAppointment
            // from being added twice when it appears twice in the list.
            foreach (var o in p.Where(o => o.Color == Color.Accent).ToList()) p.Remove(o);
            foreach (var o in lista)
            {
                o.ScheduleAppointment.Color = Color.Accent;

                if(!p.Contains(o.ScheduleAppointment))
                    p.Add(o.ScheduleAppointment);
            }

            schedule.DataSource = p;
        }

        /// <summary>
        /// Full rebuild that clears every entry, then binds the timeline and, for Amministrativa
        /// and Dirigente, appointments, collections, contracts, quotes, certificates and visits in
        /// that order. A null manager returns early, so every source after it is skipped too.
        /// </summary>
        private void Bind()
        {
            if (AppManager.Timeline == null)
                return;

            var p = schedule.DataSource as ScheduleAppointmentCollection;

            if (p == null)
                return;

            // Clearing first drops entries of every color, so nothing stale survives between
            // appearances of the page.
            p.Clear();

            if (AppManager.Timeline == null)
                return;

            BindTimeline(AppManager.Timeline.Items.Where(o => o.Calendarizza).ToList());

            // Other workstations stop after the timeline, matching the single-source setup in the
            // constructor.
            if (AppManager.Postazione != TipoPostazione.Amministrativa && AppManager.Postazione != TipoPostazione.Dirigente)
            {
                return;
            }

            viewModel = AppManager.Appuntamenti;

            if (viewModel == null)
                return;

            BindAppuntamenti(viewModel.Items.ToList());

            if (AppManager.FattureProForma == null)
                return;

            BindIncassi(AppManager.FattureProForma.Items.ToList());

            if (AppManager.Contratti == null)
                return;

            BindContratti(AppManager.Contratti.Items.ToList());

            if (AppManager.Preventivi == null)
                return;

            BindPreventivi(AppManager.Preventivi.Items.ToList());

            if (AppManager.Corsi == null)
                return;

            BindCorsisti(AppManager.Corsisti.Items.ToList());

            if (AppManager.AVisita == null)
                return;

            BindVisite(AppManager.AVisita.Items.ToList());
        }

        /// <summary>
        /// Each time the page is shown, the calendar is rebuilt from the data already held in
        /// AppManager.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Bind();
        }

        /// <summary>
        /// Runs the appointments view model's load command only when it is not busy, so a second
        /// refresh tap during a load does nothing.
        /// </summary>
        void StartReloadItems()
        {
            if (!viewModel.IsBusy)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
        }
        /// <summary>
        /// Builds a new collection holding only the view model's appointments and makes it the data
        /// source, so entries added by the other Bind methods are not in it.
        /// </summary>
        void BindData()
        {
            var items = new ScheduleAppointmentCollection();

            foreach (var o in viewModel.Items)
            {
                items.Add(o.ScheduleAppointment);
            }

            schedule.DataSource = items;
        }

        /// <summary>
        /// A negative index means nothing is selected and leaves the view unchanged; otherwise the
        /// index is cast directly to ScheduleView.
        /// </summary>
        private void Vistas_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vistas.SelectedIndex < 0)
                return;

            schedule.ScheduleView = (ScheduleView)vistas.SelectedIndex;
        }

        /// <summary>
        /// Remembers the date and appointment for the toolbar's add and delete actions.
        /// </summary>
        private void Schedule_CellTapped(object sender, CellTappedEventArgs e)
        {
            currDatetime = e.Datetime;

            _current = e.Appointment as ScheduleAppointment;
        }

        /// <summary>
        /// Opens the editor for a tapped month entry, choosing by the entry's color which manager
        /// Notes is looked up in. Red and Orange open the contract, Gold the quote, Green the
        /// pro-forma document and ForestGreen the timeline visit; any color without a branch is
        /// treated as an appointment.
        /// </summary>
        private async void Schedule_MonthInlineAppointmentTapped(object sender, MonthInlineAppointmentTappedEventArgs e)
        {
            if (e.Appointment != null)
            {
                var a = e.Appointment as ScheduleAppointment;

                if (a != null)
                {
                    if (a.Color == Color.Red)
                    {
                        var o = AppManager.Contratti.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new GARVEVEX.NewContrattoTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Gold)
                    {
                        var o = AppManager.Preventivi.GetItem(a.Notes);

                        if (o != null)
                        {
                            await Navigation.PushAsync(new GARVEVEX.NewPreventivoTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Green)
                    {
                        var o = AppManager.FattureProForma.GetItem(a.Notes);

                        if (o != null)
                        {
                            await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Violet || a.Color == Color.BlueViolet)
                    {
                        var c = AppManager.Corsisti.GetItem(a.Notes);
                        var cc = AppManager.Corsi.GetItem(a.Location);

                        // Certificate entries offer a pre-enrolment instead of opening a page, and
                        // only when both the corsista from Notes and the course from Location are
                        // found.
                        if (c != null && cc != null)
                        {
                            var r = await DisplayAlert("Corsista", "Aggiungere il corsista in preiscrizione?", "Si", "No");

                            if (r)
                            {
                                // AddPreiscrizione is sent only when no enrolment for this course
                                // and corsista exists; answering yes when one is already present
                                // does nothing.
                                var p = AppManager.Iscrizioni.Items.FirstOrDefault(o => o.Corso.Id == cc.Id && o.Corsista != null && o.Corsista.Id == c.Id);
                                if (p == null)
                                {
                                    p = new Preiscrizione()
                                    {
                                        Corso = cc,
                                        Corsista = c,
                                        Partecipanti = 1,
                                    };
                                    MessagingCenter.Send(p, "AddPreiscrizione");
                                }
                            }
                        }
                    }
                    else if (a.Color == Color.Orange)
                    {
                        var o = AppManager.Contratti.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new MelleZo.Views.GARVEVEX.NewContrattoTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.ForestGreen)
                    {
                        var o = AppManager.Timeline.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new GARVEVEX.NewTimelinePage(o));
                        }
                    }
                    else if (a.Color == Color.Crimson)
                    {
                        // Crimson Notes holds a visit id, so the owning AVisita is found by
                        // searching its Visite. The page receives the result of
                        // AppManager.AVisita.Duplica rather than the item itself.
                        var o = AppManager.AVisita.Items.FirstOrDefault(v => v.Visite.Any(i => i.Id == a.Notes));
                        if (o != null)
                        {
                            await Navigation.PushAsync(new NewAVisitaPage(AppManager.AVisita.Duplica(o)));
                        }
                    }
                    else
                    {
                        // The lookup matches by reference; when no appointment matches, null is
                        // passed to NewAppuntamentoPage.
                        var o = viewModel.Items.FirstOrDefault(x => x.ScheduleAppointment == e.Appointment);

                        await Navigation.PushAsync(new NewAppuntamentoPage(o));
                    } 
                }
            }
        }

        /// <summary>
        /// Long-press variant of the month tap handler. Certificate entries open the corsista page
        /// instead of offering pre-enrolment, and ForestGreen and Crimson entries have no branch
        /// here, so they reach the final appointment lookup.
        /// </summary>
        private async void Schedule_CellLongPressed(object sender, CellTappedEventArgs e)
        {
            if (e.Appointment != null)
            {
                var a = e.Appointment as ScheduleAppointment;

                if (a != null)
                {
                    if (a.Color == Color.Red)
                    {
                        var o = AppManager.Contratti.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new MelleZo.Views.GARVEVEX.NewContrattoTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Green)
                    {
                        var o = AppManager.FattureProForma.GetItem(a.Notes);

                        if (o != null)
                        {
                            await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Violet || a.Color == Color.BlueViolet)
                    {
                        var c = AppManager.Corsisti.GetItem(a.Notes);
                        var cc = AppManager.Corsi.GetItem(a.Location);

                        if (c != null)
                        {
                            await Navigation.PushAsync(new NewCorsistaPage(c));
                        }
                    }
                    else if (a.Color == Color.Orange)
                    {
                        var o = AppManager.Contratti.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new MelleZo.Views.GARVEVEX.NewContrattoTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Gold)
                    {
                        var o = AppManager.Preventivi.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new NewPreventivoTabbedPage(o));
                        }
                    }
                    else
                    {
                        var o = viewModel.Items.FirstOrDefault(x => x.ScheduleAppointment == e.Appointment);

                        await Navigation.PushAsync(new NewAppuntamentoPage(o));
                    }
                }
            }
        }

        /// <summary>
        /// Double-tap variant. It opens contracts, pro-forma documents and corsisti like the long
        /// press, while entries of any other color, Gold included, go to the appointment lookup.
        /// </summary>
        private async void Schedule_CellDoubleTapped(object sender, CellTappedEventArgs e)
        {
            if (e.Appointment != null)
            {
                var a = e.Appointment as ScheduleAppointment;

                if (a != null)
                {
                    if (a.Color == Color.Red)
                    {
                        var o = AppManager.Contratti.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new MelleZo.Views.GARVEVEX.NewContrattoTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Green)
                    {
                        var o = AppManager.FattureProForma.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(o));
                        }
                    }
                    else if (a.Color == Color.Violet || a.Color == Color.BlueViolet)
                    {
                        var c = AppManager.Corsisti.GetItem(a.Notes);
                        if (c != null)
                        {
                            await Navigation.PushAsync(new NewCorsistaPage(c));
                        }
                    }
                    else if (a.Color == Color.Orange)
                    {
                        var o = AppManager.Contratti.GetItem(a.Notes);
                        if (o != null)
                        {
                            await Navigation.PushAsync(new MelleZo.Views.GARVEVEX.NewContrattoTabbedPage(o));
                        }
                    }
                    else
                    {
                        var o = viewModel.Items.FirstOrDefault(x => x.ScheduleAppointment == e.Appointment);

                        await Navigation.PushAsync(new NewAppuntamentoPage(o));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the appointments list page on the navigation stack.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MelleZo.Views.GARVEVEX.AppuntamentiPage());
        }

        /// <summary>
        /// Unsubscribes this page from CompletedAppuntamento, the message that rebinds
        /// appointments.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<List<Appuntamento>>(this, "CompletedAppuntamento");
        }
    }
}
