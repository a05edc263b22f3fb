/*
 * Shows the product list from the shared AppManager.Prodotti view model, filtered by a search bar.
 * Tapping a row either opens its detail page or, in selection mode, sends the product with
 * "SelectProdotto" and goes back. Row buttons either open a new-product page on a duplicate or,
 * after confirmation, send the product with "DeleteProdotto". Toolbar items reload, add or import.
 * Appearing or deleting resets the list source from the current search text, so the filter is
 * reapplied.
 */
using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdottiPage : ContentPage
    {
        ProdottiViewModel viewModel;
        /// <summary>
        /// When true, a tapped row is sent back to the caller and this page is popped instead of
        /// opening the detail page.
        /// </summary>
        bool _selection;

        public ProdottiPage(bool selection = false)
        {
            InitializeComponent();

            // The view model is the shared AppManager.Prodotti instance, so its items and load
            // state carry over between instances of this page.
            BindingContext = viewModel = AppManager.Prodotti;
            Title = viewModel.Title;

            this.AddCommonToolbar();

            _selection = selection;
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Prodotto;
            if (item == null)
            {
                return;
            }

            if (_selection)
            {
                MessagingCenter.Send(item, "SelectProdotto");
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));
            }

            // Clearing the selection lets the same row be tapped again. It fires this handler with
            // a null item, which returns at the null check.
            ItemsListView.SelectedItem = null;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel.Items.Count == 0)
            {
                // Loads only when the list is empty, not marked complete and not already busy, so
                // repeated appearances do not start overlapping loads.
                if (viewModel.LoadComplete == false && !viewModel.IsBusy)
                {
                    viewModel.LoadItemsCommand.Execute(null);
                }
            }
            // The handler ignores its arguments, so nulls are passed just to reapply the current
            // search text.
            this.SearchBar_TextChanged(null, null);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var prodotto = button.BindingContext as Prodotto;
            if (prodotto != null)
            {
                await Navigation.PushAsync(new NewProdottoPage(AppManager.Prodotti.Duplica(prodotto)));
                this.ItemsListView.SelectedItem = null;
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            var prodotto = button.BindingContext as Prodotto;
            if (prodotto != null)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer == true)
                {
                    MessagingCenter.Send(prodotto, "DeleteProdotto");
                    // Rebinds the list with the current search text after the delete message is
                    // sent.
                    this.SearchBar_TextChanged(null, null);
                }
            }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (this.aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (this.aggiungi == sender)
            {
                await Navigation.PushAsync(new NewProdottoPage());
            }
            else if (this.importa == sender)
            {
                await Navigation.PushAsync(new ImporterPage());
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search binds the items collection directly. Otherwise a LINQ query over it
            // is bound, which is re-evaluated each time the list enumerates it.
            if (String.IsNullOrEmpty(searchbar1.Text))
                this.ItemsListView.ItemsSource = viewModel.Items;
            else
            {
                Filter();
            }
        }

        void Filter()
        {
            var txt = searchbar1.Text.ToLower();
            // Matching is a case-insensitive substring test on Codice or Description, with nulls
            // treated as empty. For example, "Ab" becomes "ab" and matches Codice "XAB1".
            var tx = (from o in viewModel.Items
                         where (o.Codice ?? "").ToLower().Contains(txt) || (o.Description ?? "").ToLower().Contains(txt)
                         select o);

            this.ItemsListView.ItemsSource = tx;
        }
    }
}
