/*
 * Shows the packaging items (Imballo) held by the shared view model in AppManager.Imballi,
 * filtered live by the search bar on Codice or Description. In selection mode, tapping an item
 * sends it through MessagingCenter as "SelectImballo" and pops back to the caller; otherwise it
 * opens a detail page. Per-row buttons duplicate an item into a new-item page or, after
 * confirmation, send it as "DeleteImballo". Toolbar items reload, add or import.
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
    public partial class ImballiPage : ContentPage
    {
        ImballiViewModel viewModel;
        /// <summary>
        /// When true the page acts as a picker, returning the tapped item instead of opening its
        /// details.
        /// </summary>
        bool _selection;
        public ImballiPage(bool selection = false)
        {
            InitializeComponent();
            // The view model comes from AppManager, so its items and load state outlive this page
            // instance.
            this.BindingContext = viewModel = AppManager.Imballi;
            this.Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Imballo;
            // Null also arrives when the selection is cleared below, which fires this handler
            // again.
            if (item == null)
                return;
            if (_selection)
            {
                MessagingCenter.Send(item, "SelectImballo");
                await Navigation.PopAsync();

            }
            else
                await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));
            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only once: it is skipped if items already exist, a load has completed, or a
            // load is running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Reapplies the current search text so the list source matches the filter on every
            // return to the page.
            SearchBar_TextChanged(null, null);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var b = sender as Button;
            if ((b?.BindingContext is Imballo m))
            {
                // Duplica supplies the copy that the new-item page edits.
                await Navigation.PushAsync(new NewImballoPage(AppManager.Imballi.Duplica(m)));
                ItemsListView.SelectedItem = null;
            }
        }
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button send = sender as Button;
            if ((send?.BindingContext is Imballo m))
            {
                bool res = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (res)
                {
                    MessagingCenter.Send(m, "DeleteImballo");
                    // Resets ItemsSource from the current search text after the delete message is
                    // sent.
                    SearchBar_TextChanged(null, null);
                }
            }
        }
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Each check compares the sender with a named toolbar item, so only the matching
            // action runs.
            if (this.aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            if (this.aggiungi == sender)
                await Navigation.PushAsync(new Views.NewImballoPage());
            if (this.importa == sender)
                await Navigation.PushAsync(new Views.ImporterPage());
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
            // Lowercasing both sides makes the match case-insensitive, and null fields count as
            // empty; for example "ab" matches Codice "XAB1".
            string filtro = searchbar1.Text.ToLower();
            var FilteredItems = viewModel.Items.Where(o => (o.Codice ?? "").ToLower().Contains(filtro) || (o.Description ?? "").ToLower().Contains(filtro));

            // The filter is a lazy query, evaluated when the list enumerates it.
            ItemsListView.ItemsSource = FilteredItems;
        }
    }
}
