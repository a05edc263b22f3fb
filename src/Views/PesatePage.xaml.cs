/*
 * Shows the weighings held by the shared AppManager.Pesate view model and filters them by client
 * name or description as the search text changes. Selecting a row or tapping its button opens
 * SelectStockPage on a copy made by Duplica. Add opens an empty SelectStockPage. Delete asks for
 * confirmation and then sends "DeletePesata".
 */
using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PesatePage : ContentPage
    {
        PesateViewModel viewModel;
        public PesatePage()
        {
            InitializeComponent();
            // The view model is shared through AppManager, so loaded items and load state outlive
            // this page.
            BindingContext = viewModel = AppManager.Pesate;
            Title = viewModel.Title;
            
            this.AddCommonToolbar();
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Pesata;
            if (item == null)
                return;
            await Navigation.PushAsync(new SelectStockPage(AppManager.Pesate.Duplica(item)));
            // Clearing the selection lets the same row raise a selection event again next time.
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only once: not when items exist, loading finished, or a load is running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Re-applies the current search text, since the collection may have changed while
            // away.
            SearchBar_TextChanged(null, null);
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            var but = sender as Button;
            // Each row's button inherits the row's Pesata as its BindingContext.
            var item = but.BindingContext as Pesata;
            if (item == null) return;
            await Navigation.PushAsync(new SelectStockPage(AppManager.Pesate.Duplica(item)));
            ItemsListView.SelectedItem = null;
        }
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var but = sender as Button;
            var item = but.BindingContext as Pesata;
            if (item == null) return;
            var answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
            if (answer)
                MessagingCenter.Send(item, "DeletePesata");
        }
        
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new SelectStockPage());
            }
        }
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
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
            string test = searchbar1.Text.ToLower();
            // Case-insensitive match with null fields treated as empty; e.g. "ros" matches client
            // "Rossi". The query is deferred, so it is evaluated when the list enumerates it.
            var _items = from o in viewModel.Items where (o.ClienteName??"").ToLower().Contains(test)||
                        (o.Description??"").ToLower().Contains(test) select o;
            ItemsListView.ItemsSource =_items;

        }

    }
}
