/*
 * Code-behind for a list page of Arrivo items, bound to the view model taken from
 * AppManager.Arrivi. Tapping a row or its first button opens NewArrivoPage on a duplicate of that
 * item. The second button deletes the item after confirmation by sending messages for each of its
 * lots and then the item, inside an AppManager transaction. Toolbar items reload the list, toggle
 * the search bar or open an empty NewArrivoPage, and the search text decides which items the list
 * shows.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.ViewModels;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArriviPage : ContentPage
    {
        readonly ArriviViewModel viewModel;

        public ArriviPage()
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Arrivi;
            Title = viewModel.Title;

            this.AddCommonToolbar();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Arrivo item)
            {
                await Navigation.PushAsync(new NewArrivoPage(AppManager.Arrivi.Duplica(item)));
                // Clearing the selection lets the same row be tapped again; the resulting null
                // selection fails the pattern check and is ignored.
                ItemsListView.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when the list is empty, no load has completed and none is running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);

            // Reapplies the current search text so the list source matches the search bar whenever
            // the page appears.
            SearchBar_TextChanged(null, null);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.BindingContext is Arrivo item)
            {
                await Navigation.PushAsync(new NewArrivoPage(AppManager.Arrivi.Duplica(item)));
                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            if (sender is Button button && button.BindingContext is Arrivo item)
            {
                if (await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla"))
                {
                    AppManager.BeginTransaction();
                    // Iterates over a copy so the loop does not depend on item.Lotti staying
                    // unchanged while messages are handled.
                    foreach (var lotto in item.Lotti.ToList())
                    {
                        MessagingCenter.Send(lotto, "DeleteLotto");
                    }
                    // Lots are sent before their arrivo, and all sends fall between
                    // BeginTransaction and CommitTransaction.
                    MessagingCenter.Send(item, "DeleteArrivo");
                    AppManager.CommitTransaction();

                }
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            else if (cerca == sender)
            {
                searchbar1.IsVisible = !searchbar1.IsVisible;
                if (!searchbar1.IsVisible) searchbar1.Text = "";
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewArrivoPage());
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
                ItemsListView.ItemsSource = viewModel.Items;
            else
            { 
                Filter();
            }
        }

        private void Filter()
        {
            string filter = searchbar1.Text.ToLower();

            // Case-insensitive substring match on three fields, with null fields treated as empty;
            // for example, the filter "abc" matches a Description of "xABCy".
            var items = from o in viewModel.Items
                        where (o.FornitoreName ?? "").ToLower().Contains(filter)
                          || (o.Text ?? "").ToLower().Contains(filter)
                          || (o.Description ?? "").ToLower().Contains(filter)
                        select o;

            ItemsListView.ItemsSource = items;
        }
    }
}
