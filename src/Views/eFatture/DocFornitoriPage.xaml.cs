/*
 * Lists supplier e-invoices from the shared AppManager.FattureFModel view model, with a search
 * filter and per-row actions to open, accept, delete, print and export them. Rows are bound either
 * to the view model's full Items collection or to a filtered query over it. Appearing refreshes
 * the local list and then reapplies the current search text. Accepting, importing and failures are
 * reported through MessagingCenter messages rather than handled on the page.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using MelleZo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.eFatture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocFornitoriPage : ContentPage
    {
        eFattureFornitoriModel viewModel;
        bool _selection;
        CausaleDocumentoIngresso _causale;
        private bool _isservizio;

        /// <summary>
        /// Calling new DocFornitoriPage() binds to this overload rather than the optional-parameter
        /// one, so _selection stays false.
        /// </summary>
        public DocFornitoriPage()
        {
            InitializeComponent();

            viewModel = AppManager.FattureFModel;

            Title = viewModel.Title;
            ItemsListView.ItemsSource = viewModel.Items;

            this.AddCommonToolbar();

            _selection = false;

        }
        public DocFornitoriPage(bool selection = false)
        {
            InitializeComponent();

            viewModel = AppManager.FattureFModel;

            Title = viewModel.Title;
            ItemsListView.ItemsSource = viewModel.Items;

            this.AddCommonToolbar();

            _selection = selection;

        }

        /// <summary>
        /// A row opens an editor on a duplicate of its DocumentoIngresso, on the service page when
        /// IsServizio is set and the tabbed goods page otherwise. Rows without a DocumentoIngresso
        /// open nothing.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as eFattura;

            if (item != null)
            {
                if (item.DocumentoIngresso != null)
                {
                    if (item.DocumentoIngresso.IsServizio)
                        await Navigation.PushAsync(new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(item.DocumentoIngresso)));
                    else
                        await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(item.DocumentoIngresso)));

                }

                // Clearing the selection lets the same row be tapped again; this also re-raises
                // the event with a null item, which the null check ignores.
                ItemsListView.SelectedItem = null;


            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The refresh is skipped while the view model is busy, and it is not awaited here.
            if (!viewModel.IsBusy)
                viewModel.AggiornaListaLocale(true);

            // The handler ignores its arguments, so passing nulls just reapplies the current
            // search text to the list.
            SearchBar_TextChanged(null, null);
        }

        private void Filter()
        {
            // Matching is case-insensitive: filter "abc" matches a Description of "Fattura ABC". A
            // row without a DocumentoIngresso is compared as empty strings and never matches a
            // non-empty filter.
            string filter = searchbar1.Text.ToLower();

            var query = viewModel.Items.Where(o => (o.DocumentoIngresso?.Text ?? "").ToLower().Contains(filter)
            || (o.DocumentoIngresso?.Description ?? "").ToLower().Contains(filter));


            // The query is lazy and is evaluated when the list enumerates it.
            ItemsListView.ItemsSource = query;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var ddt = button.BindingContext as eFattura;

            if (ddt != null)
            {
                if (ddt.Documento != null)
                {
                    // Acceptance is offered only for rows that have a Documento and are still
                    // marked DaAccettare.
                    if (ddt.DaAccettare)
                    {
                        var answer = await DisplayAlert("Accettazione fattura", "Accettare il docuemnto selezionato e renderlo permanente?", "Procedi", "Annulla");

                        if (answer)
                        {
                            try
                            {
                                await NovaEFatture.Manager.AccettaFatturaFornitore(ddt);

                                // The local state changes only after the acceptance call returns;
                                // if it throws, the row stays unaccepted and the error is sent as
                                // an "Error" message.
                                ddt.Stato = "Accettata";

                                ddt.DaAccettare = false;

                                MessagingCenter.Send<eFattura>(ddt, "EditeFatturaF");
                            }
                            catch(Exception ex)
                            {
                                MessagingCenter.Send<Exception>(ex, "Error");
                            }
                        }
                    }
                }

                ItemsListView.SelectedItem = null;


            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            var doc = (button.BindingContext as eFattura)?.DocumentoIngresso;

            if (doc != null)
            {
                var answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");

                if (answer)
                {
                    AppManager.DDTIngresso.EliminaDocumento(doc);
                }
            }
        }

        /// <summary>
        /// The sender is compared with the named toolbar items to tell the refresh and import
        /// actions apart.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                // The local list is reloaded before new invoices are requested, and each call is
                // awaited in turn.
                await viewModel.AggiornaListaLocale(true);
                await viewModel.RiceviFattureNuove();
            }
            else if (importa == sender)
            {
                try
                {

                    var item = await DependencyService.Get<MelleZo.Services.IEFatturaFileStore>().ImportAsync(null);

                    // A null result from the file store skips the import.
                    if(item != null )
                        viewModel.ImportaFattura(item);

                    
                }
                catch (Exception ex)
                {
                    MessagingCenter.Send<Exception>(ex, "Error");
                }



            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or null text restores the full collection instead of a filtered query.
            if (String.IsNullOrEmpty(searchbar1.Text))
            {
                ItemsListView.ItemsSource = viewModel.Items;
            }
            else
            {
                Filter();
            }
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            var button = sender as Button;
            var eFattura = button.BindingContext as eFattura;

            if (eFattura != null)
            {
                var item = eFattura.DocumentoIngresso;

                if (item != null)
                {
                    Contatto recapito = null;

                    // The supplier's first contact, if any, is passed to printing; otherwise the
                    // recipient is null.
                    if (item.Fornitore.Contatti.Count > 0) recapito = item.Fornitore.Contatti[0];


                    await DependencyService.Get<MelleZo.Services.IStampa>().Stampa(item, recapito, this);
                }
            }
        }

        private async void Button_Clicked_3(object sender, EventArgs e)
        {
            var button = sender as Button;
            var ddt = button.BindingContext as eFattura;

            if (ddt != null)
            {
                // Exporting needs the stored Documento. The file is written under the row's
                // NomeFile.
                if (ddt.Documento == null)
                {
                    await DisplayAlert("Documento non trovato", "Il documento selezionato non risulta in archivio", "OK");
                }
                else
                    await DependencyService.Get<MelleZo.Services.IEFatturaFileStore>().ExportAsync(ddt.Documento, ddt.NomeFile);
            }
        }
    }
}
