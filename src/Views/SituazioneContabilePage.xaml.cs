/*
 * Shows the accounting position of one supplier or customer over a date range, as a list of rows
 * with a running balance and Dare, Avere and Saldo totals. Every trigger (appearing, the date
 * pickers, the preset range buttons, the switch and the refresh toolbar item) ends in ReloadItems.
 * ReloadItems either lists documents still to be settled against payments or loads the conto
 * economico from the view model. The page is its own binding context, so each property change is
 * announced by hand. Tapping a row opens an edit page on a duplicate of the record behind it.
 */
using MelleZo.Converters;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SituazioneContabilePage : ContentPage
    {
        /// <summary>
        /// Shared instance from AppManager; used to load the conto economico and to duplicate
        /// PRIMA_NOTA rows.
        /// </summary>
        PrimaNotaViewModel viewModel;

        /// <summary>
        /// ReloadItems clears and refills this instance rather than replacing it, so the bound list
        /// keeps the same collection.
        /// </summary>
        public ObservableCollection<PrimaNotaItem> Items { get; set; }
        public Fornitore Fornitore { get; set; }

        public SituazioneContabilePage(Fornitore fornitore)
        {
            InitializeComponent();

            Fornitore = fornitore;
            // DataIni and DataFin are plain auto-properties, so any change made in code must be
            // followed by OnPropertyChanged, as Button_Clicked does.
            DataIni = new DateTime(2015, 01, 01);
            DataFin = DateTime.Today;

            viewModel = AppManager.PrimaNota;

            Items = new ObservableCollection<PrimaNotaItem>();
            // The XAML binds to this page's own properties (Items, dates, totals), not to
            // viewModel.
            BindingContext = this;

            Title = "Situazione contabile";

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;

            this.AddCommonToolbar();
        }

        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            ReloadItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReloadItems();
        }

        /// <summary>
        /// Dispatches on the row's Tipo string; a Tipo not matched below does nothing, and a null
        /// selection skips straight to clearing it.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var primanota = (args.SelectedItem as PrimaNotaItem);
            if (primanota != null)
            {
                if (primanota.Tipo == "PAGAMENTO")
                {
                    // Payments are looked up by the row's Id, while documents below use
                    // Riferimento.IdDocumento.
                    var pagamento = AppManager.Pagamenti.GetItem(primanota.Id);
                    if (pagamento != null)
                    {
                        await Navigation.PushAsync(new NewPagamentoPage(AppManager.Pagamenti.Duplica(pagamento)));
                    }
                    pagamento = null;
                }
                else if (primanota.Tipo == "DOC_INGRESSO")
                {
                    var doc = AppManager.DDTIngresso.GetItem(primanota.Riferimento.IdDocumento);
                    if (doc != null)
                    {
                        // IsServizio chooses between the services page and the tabbed goods page;
                        // each receives a duplicate, not the stored document.
                        if (doc.IsServizio)
                        {
                            await Navigation.PushAsync(new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(doc)));
                        }
                        else
                        {
                            await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(doc)));
                        }
                    }
                    doc = null;
                }
                else if (primanota.Tipo == "DOC_USCITA")
                {
                    var doc = AppManager.DDTUscita.GetItem(primanota.Riferimento.IdDocumento);
                    if (doc != null)
                    {
                        if (doc.IsServizio)
                        {
                            await Navigation.PushAsync(new NewDocServiziUscitaPage(AppManager.DDTUscita.Duplica(doc), false));
                        }
                        else
                        {
                            await Navigation.PushAsync(new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(doc)));
                        }
                    }
                    doc = null;
                }
                else if (primanota.Tipo == "PRIMA_NOTA")
                {
                    await Navigation.PushAsync(new NewNotaPage(this.viewModel.Duplica(primanota)));
                }
            }
            // Clearing the selection lets the same row be tapped again; it re-enters this handler
            // with a null item, which the null check ignores.
            NoteListView.SelectedItem = null;
        }

        public DateTime DataIni { get; set; } 
        public DateTime DataFin { get; set; }

        public decimal Dare { get; set; }
        public decimal Avere { get; set; }
        public decimal Saldo { get; set; }
        
        /// <summary>
        /// One handler serves three toolbar items, told apart by comparing sender with the named
        /// items.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == nuovo)
            {
                await Navigation.PushAsync(new NewNotaPage());
            }
            else if (sender == print)
            {
                // The company's main contact, read from the AZIENDA setting, goes to the print
                // service with the current rows; the header uses the party's name and both dates
                // in short date format.
                var contattoprincipale = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                await DependencyService.Get<IStampa>().Stampa(this.Items.ToList<Item>(), $"Situazione contabile { this.Fornitore.Nome }", $"Periodo dal { this.DataIni:d} al { this.DataFin:d}", contattoprincipale, this.Parent as Page);
                contattoprincipale = null;
            }
            else if (sender == aggiorna)
            {
                ReloadItems();
            }
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            // Handlers are detached so that the binding updates raised below do not fire
            // DateSelected and start extra reloads; they are attached again at the end.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;
            if (sender == oggi)
            {
                DataFin = DateTime.Today;
                DataIni = DateTime.Today;
            }
            else if (sender == ieri)
            {
                DataFin = DateTime.Today.Date.AddDays(-1);
                DataIni = DateTime.Today.AddDays(-1);
            }
            else if (sender == mese)
            {
                // The first of the current month plus one month minus one day gives the month's
                // last day, for example 30 in a 30-day month.
                DataFin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
                DataIni = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == anno)
            {
                DataFin = new DateTime(DateTime.Today.Year, 12, 31);
                DataIni = new DateTime(DateTime.Today.Year, 1, 1);
            }
            else if (sender == tutto)
            {
                DataFin = DateTime.Today;
                DataIni = new DateTime(2018, 1, 1);
            }
            // ReloadItems reads DataIni and DataFin before its first await, so it already uses the
            // new range even though the notifications follow.
            ReloadItems();
            OnPropertyChanged("DataFin");
            OnPropertyChanged("DataIni");
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
        }

        /// <summary>
        /// The row's bound PrimaNotaItem is sent through MessagingCenter under "DeletePrimaNota";
        /// Items itself is not changed here, only a change notification is raised.
        /// </summary>
        async void Button_Clicked(object sender, TextChangedEventArgs e)
        {
            if (sender is Button button)
            {
                var primanota = button.BindingContext as PrimaNotaItem;
                if (primanota != null)
                {
                    var answer = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                    if (answer)
                    {
                        MessagingCenter.Send(primanota, "DeletePrimaNota");
                        OnPropertyChanged("Items");
                    }
                }
            }
        }

        /// <summary>
        /// Counts reload calls so that a reload finishing after a newer one has started can tell it
        /// is stale.
        /// </summary>
        private int _reloadVersion;

        public async void ReloadItems()
        {
            // After each await, a mismatch with _reloadVersion means a newer call has already
            // cleared Items and owns the indicator, so this run returns without touching either.
            var versione = ++_reloadVersion;
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            Items.Clear();

            // Both bounds have the time stripped, and the end bound is the midnight after DataFin;
            // the conto economico branch instead passes DataIni and DataFin unchanged.
            DateTime dataFin = DataFin.Date.AddDays(1), dataIni = DataIni.Date;
            // On means documents still to be settled against payments in the range; off means the
            // full conto economico.
            if (tog_saldare.IsToggled)
            {
                var pagamenti = await AppManager.Pagamenti.GetDirectList(dataIni, dataFin, Fornitore.Id);
                if (versione != _reloadVersion) return;

                // Exact runtime type test: only an object whose type is Cliente itself takes the
                // outgoing-document path; any other type, a subclass of Cliente included, uses
                // incoming documents.
                if (Fornitore.GetType() == typeof(Cliente))
                {
                    var ddtcl = await AppManager.DDTUscita.GetDirectList(dataIni, dataFin, Fornitore.Id);
                    if (versione != _reloadVersion) return;

                    ddtcl.RemoveAll(o => o.Causale == CausaleDocumentoUscita.DDT);
                    if (!AppManager.InCLoud) ddtcl.RemoveAll(o => o.Causale == CausaleDocumentoUscita.CLD);
                    // Documents with less than one cent left after the period's payments are
                    // dropped as settled.
                    ddtcl.RemoveAll(o => o.ASaldare(pagamenti) < 0.01m);
                    if (!AppManager.InCLoud) ddtcl = ddtcl.Where(o => o.Causale != CausaleDocumentoUscita.CLD).ToList();
                    var ddtcllist = ddtcl.OrderBy(o => o.Data).ToList();

                    foreach (var ddt in ddtcllist)
                    {
                        var item = new PrimaNotaItem
                        {
                            Data = ddt.Data,
                            Fornitore = ddt.Cliente,
                            Causale = "Emesso " + ddt.Causale.ToString().SplitCamelCase(),
                            Documento = ddt.RiferimentoString,
                            Riferimento = new RiferimentoDocumento { IdDocumento = ddt.Id },
                            Id = ddt.Id,
                            Tipo = "DOC_USCITA",
                        };
                        // On sales a credit note counts as Avere and every other document as Dare;
                        // the purchase branch below swaps the sides.
                        if (ddt.Causale == CausaleDocumentoUscita.NotaCredito)
                        {
                            item.Avere = ddt.ASaldare(pagamenti);
                            item.Dare = 0;
                        }
                        else
                        {
                            item.Avere = 0;
                            item.Dare = ddt.ASaldare(pagamenti);
                        }
                        Items.Add(item);
                    }
                }
                else
                {
                    var ddt = await AppManager.DDTIngresso.GetDirectList(dataIni, dataFin, Fornitore.Id);
                    if (versione != _reloadVersion) return;
                    ddt.RemoveAll(o => o.Causale == CausaleDocumentoIngresso.DDTAcquisto);
                    if (!AppManager.InCLoud) ddt.RemoveAll(o => o.Causale == CausaleDocumentoIngresso.CLDAcquisto);
                    ddt.RemoveAll(o => o.ASaldare(pagamenti) < 0.01m);
                    var ddtlist = ddt.OrderBy(o => o.Data).ToList();

                    foreach (var doc in ddtlist)
                    {
                        var item = new PrimaNotaItem
                        {
                            Data = doc.Data,
                            Fornitore = doc.Fornitore,
                            Causale = "Ricevuto " + doc.Causale.ToString().SplitCamelCase(),
                            Documento = doc.RiferimentoString,
                            Riferimento = new RiferimentoDocumento { IdDocumento = doc.Id },
                            Id = doc.Id,
                            Tipo = "DOC_INGRESSO",
                        };
                        if (doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
                        {
                            item.Dare = doc.ASaldare(pagamenti);
                            item.Avere = 0;
                        }
                        else
                        {
                            item.Dare = 0;
                            item.Avere = doc.ASaldare(pagamenti);
                        }
                        Items.Add(item);
                    }
                }

                // This sum equals Saldo and seeds the running balance for the newest row.
                var saldoiniziale = Items.Sum(o => o.Avere - o.Dare);

                Dare = Items.Sum(o => o.Dare);
                Avere = Items.Sum(o => o.Avere);
                Saldo = Avere - Dare;

                var saldo = saldoiniziale;

                // Walks newest to oldest without reordering Items, so each row's Saldo is the
                // balance after that row. Example: A Avere 100 then B Dare 30 gives a start of 70,
                // so B.Saldo is 70 and A.Saldo is 100.
                foreach (var item in Items.Reverse())
                {
                    item.Saldo = saldo;
                    saldo += item.Dare - item.Avere;
                }
            }
            else
            {
                var contoeconomico = await viewModel.GetContoEconomico(DataIni, DataFin, Fornitore);
                if (versione != _reloadVersion) return;

                // The same running-balance walk, but rows are added newest first, so this view
                // lists in descending date order, unlike the ascending settlement view.
                contoeconomico = contoeconomico.OrderByDescending(o => o.Data).ToList();

                Dare = contoeconomico.Sum(o => o.Dare);
                Avere = contoeconomico.Sum(o => o.Avere);
                Saldo = Avere - Dare;

                var saldo = Saldo;

                foreach (var item in contoeconomico)
                {
                    item.Saldo = saldo;
                    saldo += item.Dare - item.Avere;
                    Items.Add(item);
                }
            }

            // The properties raise no events themselves, so the view refreshes only through these
            // calls.
            OnPropertyChanged("Items");
            OnPropertyChanged("Dare");
            OnPropertyChanged("Avere");
            OnPropertyChanged("Saldo");

            // Only a run that was not superseded reaches here, so the indicator stays on while a
            // newer reload is pending.
            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        private void tog_saldare_Toggled(object sender, ToggledEventArgs e)
        {
            // ReloadItems reads IsToggled itself, so the event's value is not needed.
            ReloadItems();
        }
    }
}
