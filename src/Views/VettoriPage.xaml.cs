/*
 * Lists the Vettore items held by the shared AppManager.Vettori view model, filters them by the
 * search bar text, and either returns a tapped item or opens its detail. In selection mode a tap
 * sends the item through MessagingCenter as "SelectVettore" and pops the page. Otherwise a tap
 * pushes a detail page and clears the selection. Row buttons duplicate an item or delete it
 * through a "DeleteVettore" message, and deletion then refreshes the list for the current search
 * text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MelleZo.Models;
using MelleZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VettoriPage : ContentPage
    {
        VettoriViewModel viewModel;

        /// <summary>
        /// When true, tapping a row hands the item back to the previous page instead of opening its
        /// detail.
        /// </summary>
        bool _selection = false;

        public VettoriPage(bool selection = false)
        {
            InitializeComponent();
            // The view model comes from AppManager, so items already loaded elsewhere appear here
            // without a new load.
            BindingContext = viewModel = AppManager.Vettori;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Vettore;
            // Setting SelectedItem to null raises this event again with a null item, and this
            // guard ignores that call.
            if (item == null)
                return;
            if (_selection)
            {
                MessagingCenter.Send(item, "SelectVettore");

                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));
                // Clearing the selection lets the same row be tapped again after coming back.
                ItemsListView.SelectedItem = null;
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewVettorePage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Starts a load only when the list is empty, no earlier load has completed and none is
            // running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);

            // Reapplies the search text on return, since the items may have changed on another
            // page.
            if (!string.IsNullOrEmpty(searchbar1.Text))
                Filter();
           

        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // copia & nuovo

            var btn = sender as Button;
            // The button inherits the row's Vettore as its BindingContext from the list cell.
            var dettaglio = btn.BindingContext as Vettore;
            if (dettaglio != null)
            {

                await Navigation.PushAsync(new NewVettorePage(AppManager.Vettori.Duplica(dettaglio)));
                ItemsListView.SelectedItem = null;
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // elimina

            var btn = sender as Button;
            var dettaglio = btn.BindingContext as Vettore;
            if (dettaglio != null)
            {

                if (await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla"))
                {
                    MessagingCenter.Send(dettaglio, "DeleteVettore");
                    // Called with null arguments only to rebuild ItemsSource from the current
                    // search text; the handler never reads them.
                    SearchBar_TextChanged(null, null);
                }

            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            /// aggiorna
            if (aggiorna == sender)
            {
                this.viewModel.LoadItemsCommand.Execute(null);
            }
            
            if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewVettorePage());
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
            // Both the key and each field are lowercased, so matching ignores case, and null
            // fields are treated as empty strings.
            var filtKey = searchbar1.Text.ToLower();

            var filtered = viewModel.Items.Where(o =>
                (
                    (o.Nome ?? "").ToLower().Contains(filtKey) ||
                    (o.PartitaIVA ?? "").ToLower().Contains(filtKey) ||
                    (o.NomeReferente ?? "").ToLower().Contains(filtKey) ||
                    (o.Description ?? "").ToLower().Contains(filtKey)  ||
                    (o.IscrizioneAlbo ?? "").ToLower().Contains(filtKey) 

                )

           );



            // Where is deferred, so the filter runs when the list enumerates this query.
            ItemsListView.ItemsSource = filtered;
        }
    }
}
