/*
 * Lists contracts from AppManager.Contratti and filters them by search text. Tapping a row either
 * returns that contract or opens an editor on a duplicate of it. OnAppearing starts the first load
 * only when nothing is loaded and no load is running, then reapplies the current search. Row
 * buttons duplicate a contract, delete it after confirmation, or print it. Toolbar items reload,
 * create a new contract, or export the rows currently shown to CSV through a platform file
 * exporter.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.ViewModels;using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContrattiPage : ContentPage
    {
        readonly ContrattiViewModel viewModel;
        /// <summary>
        /// When _selection is true, a tapped contract is sent to subscribers and the page closes
        /// instead of opening an editor.
        /// </summary>
        readonly bool _selection, _isservizio;
        public ContrattiPage()
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.Contratti;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            
            _selection = false;
        }

        /// <summary>
        /// A plain `new ContrattiPage()` call binds to the parameterless constructor, not this one,
        /// so picker mode needs an explicit true.
        /// </summary>
        public ContrattiPage( bool selection = false)
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.Contratti;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            
            _selection = selection;
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Contratto;
            if (item == null)
                return;

            if (_selection)
            {
                // The contract itself is the MessagingCenter sender, so subscribers must subscribe
                // with Contratto as the sender type and "SelectContratto" as the message.
                MessagingCenter.Send(item, "SelectContratto");
                await Navigation.PopAsync();
            }
            else
            {                
                await Navigation.PushAsync(new NewContrattoTabbedPage(AppManager.Contratti.Duplica(item)));
                 // Clearing the selection lets the same row be tapped again, because ListView
                 // raises ItemSelected only when the selection changes.
                 ItemsListView.SelectedItem = null;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The load runs only if the list is empty, loading has not completed and no load is
            // busy, so returning from an editor does not refetch.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Passing nulls works because the handler ignores its arguments and reads
            // searchbar1.Text directly.
            SearchBar_TextChanged(null, null);
        }
        private void Filter()
        {
            // Filter is reached only with non-empty text. The match is a case-insensitive
            // substring test on Titolo1 or Description, with null treated as empty, so "ros"
            // matches "Rossi".
            string sf = searchbar1.Text.ToLower();

            var fi = viewModel.Items.Where((o) =>
            (o.Titolo1 ?? "").ToLower().Contains(sf) ||
            (o.Description ?? "").ToLower().Contains(sf)

            );

            ItemsListView.ItemsSource = fi;
        }
        
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            var btn = sender as Button;
            var c = btn.BindingContext as Contratto;
            if (c != null)
            {                
                await Navigation.PushAsync(new NewContrattoTabbedPage(AppManager.Contratti.Duplica(c)));
                ItemsListView.SelectedItem = null;
            }
        }
        async void Button_Clicked_1(System.Object sender, System.EventArgs e)
        {
            var btn = sender as Button;
            var c = btn.BindingContext as Contratto;
            if (c != null)
            {
                // EliminaDocumento runs only when the user picks "Elimina".
                bool selectedOption = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (selectedOption == true)
                {
                    AppManager.Contratti.EliminaDocumento(c);                    
                }
            }
        }

        async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            // The sender is compared by reference with each named toolbar item.
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            if (sender == aggiungi)
            {
                await Navigation.PushAsync(new NewContrattoTabbedPage());
            }
            if (sender == exporta)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Documento;Cliente;Ente collaboratore;Codice Fiscale;Partita IVA;Data;Numero;Imponibile;IVA;Totale;Pagato;Il;Assegno;Importo;\r\n");

                // The export uses whatever ItemsSource holds: either the full Items collection or
                // the filtered sequence.
                var lista = ItemsListView.ItemsSource as IEnumerable<Contratto>;
                foreach (var item in lista)
                {
                    sb.Append("Contratto;");
                    sb.Append(item.Cliente.Nome+";");
                   // Non-empty text values are wrapped in apostrophes. An empty or null value
                   // still appends a bare separator so the columns stay aligned.
                   if(!string.IsNullOrEmpty(item.SegnalatoDa?.Nome)) sb.Append("'"+item.SegnalatoDa?.Nome +"';"); else sb.Append(";");
                    if (!string.IsNullOrEmpty(item.Cliente.CodiceFiscale)) sb.Append("'" + item.Cliente.CodiceFiscale + "';"); else sb.Append(";");
                    if (!string.IsNullOrEmpty(item.Cliente.PartitaIVA)) sb.Append("'" + item.Cliente.PartitaIVA + "';"); else sb.Append(";");
                    sb.Append($"{item.Data.ToShortDateString()};'{item.NumeroDocumento}';{item.Imponibile};{item.IVA};{item.Totale};");                                       
                    sb.Append("\r\n");



                }
                // Accented vowels become plain letters before export, for example "Società"
                // becomes "Societa".
                sb = sb.Replace('à', 'a');
                sb = sb.Replace('è', 'e');
                sb = sb.Replace('é', 'e');
                sb = sb.Replace('ò', 'o');
                sb = sb.Replace('ù', 'u');
                sb = sb.Replace('û', 'u');

                await DependencyService.Get<IFileExporter>().ExportCSVAsync(sb);
            }
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Resetting to null first makes the ListView rebind even when the same collection is
            // assigned again.
            ItemsListView.ItemsSource = null;
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                ItemsListView.ItemsSource = viewModel.Items;
            }
            else
            {
                Filter();
            }
        }
    

        async void Button_Clicked_2(System.Object sender, System.EventArgs e)
        {
            var btn = sender as Button;
            // This print handler expects a PreventivoServizi context and does nothing otherwise.
            // The client's first contact is passed, or null when the client has none.
            var c = btn.BindingContext as PreventivoServizi;
            if (c != null)
            {
                Contatto contatto = null;
                if (c.Cliente.Contatti.Count > 0)
                    contatto = c.Cliente.Contatti[0];
                await DependencyService.Get<IStampa>().Stampa(c, contatto, this);
            }
        }
    }
}
