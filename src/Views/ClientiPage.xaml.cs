/*
 * Shows the customers held by the shared AppManager.Clienti view model in one of three modes
 * chosen by the constructor. In browse mode a tap opens SituazioneContabilePage. In selection mode
 * a tap sends the customer with the "SelectCliente" message and closes the page. In returns mode a
 * tap opens ImballiResiPage. OnAppearing subscribes to the collection's changes and OnDisappearing
 * unsubscribes, so the list is rebuilt only while the page is visible; SearchBar_TextChanged is
 * the single place that decides what ItemsListView shows.
 */
using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientiPage : ContentPage
    {
        /// <summary>
        /// Shared instance from AppManager, so items and load state persist across every page built
        /// on it.
        /// </summary>
        readonly ClientiViewModel viewModel;
        /// <summary>
        /// When true, the list hides inactive customers and a tap returns the customer instead of
        /// navigating.
        /// </summary>
        readonly Boolean _selection;
        /// <summary>
        /// Set only by the string overload below.
        /// </summary>
        readonly Boolean resiimballi;

        /// <summary>
        /// With selection true, ItemsSource is a deferred LINQ query over the items where Attivo is
        /// true, evaluated when the list enumerates it.
        /// </summary>
        public ClientiPage(Boolean selection=false)
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.Clienti;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
            if (_selection)
                ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo == true);
        }

        /// <summary>
        /// The string argument is not read; calling this overload is what turns on returns mode.
        /// </summary>
        public ClientiPage(String resi)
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
            // Clearing SelectedItem raises this event again with null, which this type check
            // skips.
            if (args.SelectedItem is Cliente item)
            {
                if (_selection)
                {
                    // Subscribers receive the customer as the message sender before the page is
                    // popped.
                    MessagingCenter.Send(item, "SelectCliente");
                    await Navigation.PopAsync();
                }
                else
                {
                    if (resiimballi)
                        await Navigation.PushAsync(new ImballiResiPage((Fornitore)item));
                    else
                    {
                        await Navigation.PushAsync(new SituazioneContabilePage(item));
                        // Clears the highlight so tapping the same customer again raises the
                        // event; returns mode leaves it selected.
                        ItemsListView.SelectedItem = null;
                    }
                }

            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClientePage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription when the page appears repeatedly.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            viewModel.Items.CollectionChanged += Items_CollectionChanged;
            // Loads only once: not when items already exist, a load finished, or one is running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Reapplies the current search so changes made on other pages show up.
            SearchBar_TextChanged(null, null);
        }

        protected override void OnDisappearing()
        {
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            base.OnDisappearing();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes may arrive off the UI thread during loading, and ItemsSource must be set on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // When the list is bound to the collection itself it follows changes on its own; a
                // filtered list or query needs rebuilding.
                if (ItemsListView.ItemsSource != viewModel.Items) SearchBar_TextChanged(null, null);
            });
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Other methods call this with null arguments, so the text is read from searchbar1,
            // not from the event.
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                if (!_selection)
                    ItemsListView.ItemsSource = viewModel.Items;
                else
                    ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo == true);
            }
            else
                Filter();

        }

        void Filter()
        {
            // Both sides are lowercased for a case-insensitive substring match, and null fields
            // count as empty; "ros" matches Nome "Rossi" or Tag "ROSSO".
            var textfilter = searchbar1.Text.ToLower();
            List<Cliente> filteredItems = viewModel.Items.Where(o => (o.Nome ?? "").ToLower().Contains(textfilter) || (o.PartitaIVA ?? "").ToLower().Contains(textfilter) || (o.NomeReferente ?? "").ToLower().Contains(textfilter) || (o.Tag ?? "").ToLower().Contains(textfilter) || (o.Description ?? "").ToLower().Contains(textfilter)).ToList();
            // Selection mode here filters on Disabilitato, while the unfiltered selection list
            // uses Attivo.
            if (_selection)
                filteredItems.RemoveAll(o => o.Disabilitato);
            ItemsListView.ItemsSource = filteredItems;
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // The button sits in a row template, so its BindingContext is that row's customer.
            if (button.BindingContext is Cliente o)
            {
                await Navigation.PushAsync(new NewClientePage(AppManager.Clienti.Duplica(o), false));
                ItemsListView.SelectedItem = null;
            }
        }
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button.BindingContext is Cliente o)
            {
                Boolean answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer == true)
                {
                    // MessagingCenter calls subscribers synchronously, so the refresh reflects any
                    // removal they made before returning.
                    MessagingCenter.Send(o, "DeleteCliente");
                    SearchBar_TextChanged(null, null);
                }
            }
        }
        async void Button_Clicked_2(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button.BindingContext is Cliente o)
            {
                await Navigation.PushAsync(new ImballiResiPage((Fornitore)o));
            }
        }
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Toolbar items are told apart by comparing the sender to the named items.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewClientePage());
            }
            else if (importa == sender)
            {
                await Navigation.PushAsync(new ImporterPage());
            }
            else if (sender == exporta)
            {
                StringBuilder StrBuilder = new StringBuilder();
                // Every field, including the last, ends with a semicolon, so each row matches this
                // header's trailing separator.
                StrBuilder.Append("Cliente;Codice Fiscale;Partita IVA;Indirizzo;CAP;Citta;Provincia;Telefono;Cellulare;Email;" + "\r\n");
                
                // Nome is written raw; later non-empty fields are wrapped in apostrophes and empty
                // ones yield only the separator, e.g. "Bianchi;;'0123';".
                foreach (Cliente o in viewModel.Items)
                {
                    StrBuilder.Append(o.Nome + ";");
                    if (!String.IsNullOrEmpty(o.CodiceFiscale))
                        StrBuilder.Append("'" + o.CodiceFiscale + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.PartitaIVA))
                        StrBuilder.Append("'" + o.PartitaIVA + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.Indirizzo))
                        StrBuilder.Append("'" + o.Indirizzo + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.CAP))
                        StrBuilder.Append("'" + o.CAP + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.Citta))
                        StrBuilder.Append("'" + o.Citta + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.Provincia))
                        StrBuilder.Append("'" + o.Provincia + "';");
                    else
                        StrBuilder.Append(";");
                    // A missing ContattoPrincipale gives null through ?., so its three fields come
                    // out empty.
                    if (!String.IsNullOrEmpty(o.ContattoPrincipale?.Telefono))
                        StrBuilder.Append("'" + o.ContattoPrincipale?.Telefono + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.ContattoPrincipale?.Cellulare))
                        StrBuilder.Append("'" + o.ContattoPrincipale?.Cellulare + "';");
                    else
                        StrBuilder.Append(";");
                    if (!String.IsNullOrEmpty(o.ContattoPrincipale?.Email))
                        StrBuilder.Append("'" + o.ContattoPrincipale?.Email + "';");
                    else
                        StrBuilder.Append(";");
                    StrBuilder.Append("\r\n");
                }
                // Only these six lowercase accented vowels are replaced, across header and rows
                // alike, e.g. "Città" becomes "Citta"; uppercase accents stay.
                StrBuilder = StrBuilder.Replace('à', 'a');
                StrBuilder = StrBuilder.Replace('è', 'e');
                StrBuilder = StrBuilder.Replace('é', 'e');
                StrBuilder = StrBuilder.Replace('ò', 'o');
                StrBuilder = StrBuilder.Replace('ù', 'u');
                StrBuilder = StrBuilder.Replace('û', 'u');
                // The platform-specific exporter is resolved through DependencyService and
                // receives the whole builder.
                await DependencyService.Get<Services.IFileExporter>().ExportCSVAsync(StrBuilder);
            }
        }
    }
}
