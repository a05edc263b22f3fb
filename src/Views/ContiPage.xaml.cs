/*
 * Shows the shared list of Conto items from AppManager.Conti and lets the user search, open,
 * duplicate, delete or add them. The same page also serves as a picker: when built with selection
 * true, tapping an item sends it through MessagingCenter and returns to the previous page.
 * Deletion goes out as a "DeleteConto" message. Every path that may change the list, including
 * OnAppearing, reapplies the search text through SearchBar_TextChanged.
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
    public partial class ContiPage : ContentPage
    {
        private readonly ContiViewModel viewModel;
        private readonly bool _selection;

        public ContiPage(bool selection = false)
        {
            InitializeComponent();

            // The view model is shared through AppManager, so items and load state carry over
            // between instances of this page.
            BindingContext = viewModel = AppManager.Conti;
            Title = viewModel.Title;

            this.AddCommonToolbar();

            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (!(args.SelectedItem is Conto item))
                return;

            if (_selection)
            {
                // Whatever is subscribed to "SelectConto" receives the chosen item, and the page
                // then pops back to the caller.
                MessagingCenter.Send<Conto>(item, "SelectConto");
                await Navigation.PopAsync();
            }
                
            else
            {
                await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));

                // Manually deselect item.
                ItemsListView.SelectedItem = null;
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewContoPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when nothing is loaded yet and no load is running, so returning to the
            // page does not start repeat loads.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);

            // Reapplies the current search text so the list reflects items changed on other pages.
            SearchBar_TextChanged(null, null);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var btnSender = sender as Button;
            if (!(btnSender.BindingContext is Conto item))
                return;

            await Navigation.PushAsync(new NewContoPage(AppManager.Conti.Duplica(item)));

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var btnSender = sender as Button;
            if (!(btnSender.BindingContext is Conto item))
                return;

            bool x = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");

            if (x)
            {
                MessagingCenter.Send<Conto>(item, "DeleteConto");
                // Rebuilds the shown list after the delete message so a filtered view is
                // recomputed.
                SearchBar_TextChanged(null, null);
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // One handler serves three toolbar items, told apart by reference comparison with the
            // sender.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
                return;
            }

            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewContoPage());
            }

            else if (importa == sender)
            {
                await Navigation.PushAsync(new ImporterPage());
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

        void Filter()
        {
            // Both the search text and the fields are lowercased, so matching ignores case; for
            // example "ab" matches Codice "XAB1". Null fields count as empty.
            string fi = searchbar1.Text.ToLower();

            var query2 = viewModel.Items.Where(o =>
            (o.Codice ?? "").ToLower().Contains(fi) || (o.Descrizione ?? "").ToLower().Contains(fi)
            || (o.Coordinate ?? "").ToLower().Contains(fi))
                ;

            ItemsListView.ItemsSource = query2;
        }
    }
}
