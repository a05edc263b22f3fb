/*
 * Lists clients from the shared AppManager.Clienti view model in ItemsListView, narrowed by the
 * search bar text. With selection on, only active clients are listed, and tapping one sends it
 * with the "SelectCliente" message and pops the page. Otherwise a tap opens
 * SituazioneContabilePage. Row buttons duplicate, delete, open ImballiResiPage or start navigation
 * to the client's address, and the toolbar refreshes, adds, imports or exports a CSV. OnAppearing
 * subscribes to Items changes and OnDisappearing unsubscribes, so filtered snapshots are rebuilt
 * whenever the collection changes while the page is shown.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientiBWPage : ContentPage
    {
        /// <summary>
        /// Starts true and is cleared only just before a chosen client is sent back in selection
        /// mode.
        /// </summary>
        public bool StopCorsista = true;
        ViewModels.ClientiViewModel viewModel;
        bool _selection;
        bool resiimballi;
        public ClientiBWPage(bool selection = false)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Clienti;
            Title = viewModel.Title;
            this.AddCommonToolbar();

            _selection = selection;
            // Selection mode shows only clients with Attivo set. OnAppearing later rebuilds the
            // source through SearchBar_TextChanged anyway.
            if (_selection)
                ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
        }
        /// <summary>
        /// Leaves selection off and sets resiimballi. It presets no ItemsSource, which OnAppearing
        /// supplies.
        /// </summary>
        public ClientiBWPage(string resi)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Clienti;
            Title = viewModel.Title;
            this.AddCommonToolbar();

            _selection = false;
            resiimballi = true;
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Cliente;
            if (item != null)
            {
                if (_selection)
                {
                    StopCorsista = false;
                    // The Cliente itself is the message sender, and subscribers get it before the
                    // page is popped.
                    MessagingCenter.Send(item, "SelectCliente");
                    await Navigation.PopAsync();
                }
                else
                {
                    await Navigation.PushAsync(new SituazioneContabilePage(item));

                    // Clearing the selection lets the same row fire again on a later tap. The
                    // resulting null selection re-enters this handler and is ignored by the null
                    // check.
                    ItemsListView.SelectedItem = null;
                }
            }
        }
        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClienteTabbedPage());
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription across repeated appearances.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            viewModel.Items.CollectionChanged += Items_CollectionChanged;

            // Loads only when nothing is loaded, loading hasn't completed and no load is running,
            // so showing the page again doesn't reload.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);

            // Rebuilds the list source from the current search text.
            SearchBar_TextChanged(null, null);
        }

        protected override void OnDisappearing()
        {
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            base.OnDisappearing();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection events may arrive off the UI thread, so the ListView is touched only on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // When the source is Items itself, the ListView tracks its changes directly. A
                // LINQ query or List snapshot does not, so it is rebuilt.
                if (ItemsListView.ItemsSource != viewModel.Items) SearchBar_TextChanged(null, null);
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.BindingContext is Cliente item)
            {
                await Navigation.PushAsync(new NewClienteTabbedPage(AppManager.Clienti.Duplica(item)));
                ItemsListView.SelectedItem = null;
            }
        }
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.BindingContext is Cliente item)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer)
                {
                    // Deletion is left to whoever handles "DeleteCliente". The list is rebuilt
                    // right after sending.
                    MessagingCenter.Send(item, "DeleteCliente");
                    SearchBar_TextChanged(null, null);
                }
            }
        }
        async void Button_Clicked_2(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.BindingContext is Cliente item)
            {
                await Navigation.PushAsync(new ImballiResiPage(item));
            }
        }
        async void Button_Clicked_3(object sender, EventArgs e)
        {
            if (sender is Button btn && btn.BindingContext is Cliente item)
            {
                // Copies the client's address fields into a shipping address used as the
                // navigation target.
                IndirizzoSpedizione direzione = new IndirizzoSpedizione
                {
                    CAP = item.CAP,
                    Citta = item.Citta,
                    Indirizzo = item.Indirizzo,
                    Posizione = item.Posizione,
                    Provincia = item.Provincia,
                    Paese = item.Paese
                };
                // The 'as' cast passes null if Parent is not a Page.
                await DependencyService.Get<Services.IGetLocation>().NavigaVerso(direzione, this.Parent as Page);
            }
        }
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Toolbar items are told apart by reference against the named XAML elements.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
                return;
            }

            if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewClienteTabbedPage());
                return;
            }

            if (importa == sender)
            {
                await Navigation.PushAsync(new ImporterPage());
                return;
            }

            if (exporta == sender)
            {
                var Csv = new System.Text.StringBuilder();
                // Semicolon-separated rows ending in CRLF, with ten columns matching the header.
                Csv.Append("Cliente;Codice Fiscale;Partita IVA;Indirizzo;CAP;Citta;Provincia;Telefono;Cellulare;Email;\r\n");
                foreach (var item in viewModel.Items)
                {
                    Csv.Append(item.Nome + ";");
                    // Each non-empty field is wrapped in single quotes, so CAP 00100 becomes
                    // '00100'. An empty one writes a bare ';', keeping columns aligned. Nome is
                    // written unquoted.
                    if (!string.IsNullOrEmpty(item.CodiceFiscale)) Csv.Append("'" + item.CodiceFiscale + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.PartitaIVA)) Csv.Append("'" + item.PartitaIVA + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.Indirizzo)) Csv.Append("'" + item.Indirizzo + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.CAP)) Csv.Append("'" + item.CAP + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.Citta)) Csv.Append("'" + item.Citta + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.Provincia)) Csv.Append("'" + item.Provincia + "';"); else Csv.Append(";");
                    // A missing ContattoPrincipale yields null here, giving an empty field.
                    if (!string.IsNullOrEmpty(item.ContattoPrincipale?.Telefono)) Csv.Append("'" + item.ContattoPrincipale?.Telefono + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.ContattoPrincipale?.Cellulare)) Csv.Append("'" + item.ContattoPrincipale?.Cellulare + "';"); else Csv.Append(";");
                    if (!string.IsNullOrEmpty(item.ContattoPrincipale?.Email)) Csv.Append("'" + item.ContattoPrincipale?.Email + "';"); else Csv.Append(";");
                    Csv.Append("\r\n");
                }
                // Replace edits the builder in place across header and rows, so 'Città' becomes
                // 'Citta'.
                Csv = Csv.Replace('à', 'a');
                Csv = Csv.Replace('è', 'e');
                Csv = Csv.Replace('é', 'e');
                Csv = Csv.Replace('ò', 'o');
                Csv = Csv.Replace('ù', 'u');
                Csv = Csv.Replace('û', 'u');
                await DependencyService.Get<Services.IFileExporter>().ExportCSVAsync(Csv);
            }
        }
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text shows either all clients or, in selection mode, the active ones.
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                if (!_selection)
                    ItemsListView.ItemsSource = viewModel.Items;
                else
                    ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
            }
            else
            {
                Filter();
            }
        }
        void Filter()
        {
            // Case-insensitive substring match, with null fields treated as empty. For example,
            // "ros" matches a Nome of "Rossi" or a Tag of "Rosso".
            var fi = searchbar1.Text.ToLower();
            var aux = viewModel.Items.Where(o => (o.Nome ?? "").ToLower().Contains(fi) || 
                                                 (o.PartitaIVA ?? "").ToLower().Contains(fi) || 
                                                 (o.NomeReferente ?? "").ToLower().Contains(fi) ||
                                                 (o.Tag ?? "").ToLower().Contains(fi) ||
                                                 (o.Description ?? "").ToLower().Contains(fi)
                                                ).ToList();

            // The filtered view in selection mode drops clients marked Disabilitato.
            if (_selection)
                aux.RemoveAll(o => o.Disabilitato);

            // A List snapshot, so Items_CollectionChanged must refresh it when the collection
            // changes.
            ItemsListView.ItemsSource = aux;
        }
    }
}
