/*
 * Lists the services held by the view model from AppManager.Servizi, with a search filter and
 * actions to open, duplicate, delete or add an entry. In selection mode a tapped item is sent
 * through MessagingCenter as "SelectServizio" and the page closes. Otherwise it opens in
 * NewServizioPage. Deletion is also sent as a message, and the visible list is rebuilt whenever
 * the page appears or the search text changes.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using MelleZo.Models;
using MelleZo.ViewModels;
using Essentials = Xamarin.Essentials;

namespace MelleZo.Views.BW
{
    public partial class ServiziPage : ContentPage
    {
        ServiziViewModel viewModel;

        bool _selection = false;
        bool resiimballi = false;

        public ServiziPage(bool selection = false)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Servizi;
            Title = viewModel.Title;
            this.AddCommonToolbar();

            _selection = selection;

        }

        /// <summary>
        /// Only the choice of this overload matters, not the value of resi: it always uses browse
        /// mode and sets resiimballi.
        /// </summary>
        public ServiziPage(String resi)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Servizi;
            Title = viewModel.Title;
            this.AddCommonToolbar();

            _selection = false;
            resiimballi = true;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Servizio;
            if (item == null) return;

            if (_selection)
            {
                MessagingCenter.Send(item, "SelectServizio");
                await Navigation.PopAsync(); return;
            }

            await Navigation.PushAsync(new NewServizioPage(item));

            // Clearing the selection lets a second tap on the same row raise SelectedItemChanged
            // again.
            ItemsListView.SelectedItem = null;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewServizioPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only on first display, so returning from an editor does not reload or start a
            // second concurrent load.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy) viewModel.LoadItemsCommand.Execute(null);
            // Reapplies the current search text so edits made on pushed pages show in the list.
            SearchBar_TextChanged(null, null);
        }


        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var item = button.BindingContext as Servizio;
            if (item == null) return;
            // The editor receives the copy returned by Duplica, not the tapped item.
            await Navigation.PushAsync(new NewServizioPage(AppManager.Servizi.Duplica(item)));

            ItemsListView.SelectedItem = null;
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            var item = button.BindingContext as Servizio;
            if (item == null) return;
            var action = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
            if (action)
            {
                MessagingCenter.Send(item, "DeleteServizio");
                // Rebuilds the list once the delete message has been sent.
                SearchBar_TextChanged(null, null);
            }

        }
        // Event handlers
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The toolbar items are told apart by comparing the sender with the named items.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewServizioPage());
            }
        }
        void SearchBar_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            // Nulling first forces the ListView to rebind even when the same Items collection is
            // assigned again.
            ItemsListView.ItemsSource = null;
            if (string.IsNullOrEmpty(searchbar1.Text)) ItemsListView.ItemsSource = viewModel.Items;
            else
            {
                Filter();
            }
        }

        void Filter()
        {
            var f = searchbar1.Text.ToLower();
            // Case-insensitive substring match on code, description or unit, with null fields
            // treated as empty, so "kg" matches a UM of "KG".
            var list = viewModel.Items.Where(o => (o.Codice ?? "").ToLower().Contains(f) || (o.Descrizione ?? "").ToLower().Contains(f) || (o.UM ?? "").ToLower().Contains(f)).ToList();
            ItemsListView.ItemsSource = list;
        }
    }
}
