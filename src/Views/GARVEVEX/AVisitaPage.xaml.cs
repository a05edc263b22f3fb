/*
 * Shows the list of AVisita items from the shared AppManager.AVisita view model. It runs in one of
 * two modes fixed by the constructor flag. In selection mode, a tapped item is sent through
 * MessagingCenter as "SelectAVisita" and the page closes. In normal mode, the page opens
 * NewAVisitaPage on the result of Duplica. SearchBar_TextChanged is the single place that sets the
 * list's ItemsSource, so deletions, collection changes and page appearance all go through it to
 * refresh what is shown.
 */
using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AVisitaPage : ContentPage
    {
        private AVisitaViewModel viewModel;
        private bool _selection;


        public AVisitaPage(bool selection = false)
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.AVisita;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
            // Selection mode starts with only Attivo items, before OnAppearing runs the search
            // refresh.
            if (_selection) ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
        }



        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as AVisita;
            if (item != null)
            {
                if (_selection)
                {
                    MessagingCenter.Send(item, "SelectAVisita");
                    // Returns to the page that pushed this one, which is expected to subscribe to
                    // "SelectAVisita".
                    await Navigation.PopAsync();
                }
                else
                {
                    await Navigation.PushAsync(new NewAVisitaPage(viewModel.Duplica(item)));
                    // ItemSelected fires only when the selection changes, so clearing it lets the
                    // same row be tapped again later.
                    ItemsListView.SelectedItem = null;
                }
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewAVisitaPage(null));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing the handler before adding it keeps repeated appearances from attaching it
            // twice.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            viewModel.Items.CollectionChanged += Items_CollectionChanged;
            // Loads only when the list is empty, no load has completed and no load is running, so
            // returning to the page does not reload.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            SearchBar_TextChanged(null, null);

        }

        protected override void OnDisappearing()
        {
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            base.OnDisappearing();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // When the live collection is bound directly, the list view follows its changes
                // itself. Filtered or Attivo-only sources are separate sequences that raise no
                // change events, so they are rebuilt here.
                if (ItemsListView.ItemsSource != viewModel.Items) SearchBar_TextChanged(null, null);
            });
        }

       
        async void Button_Clicked(object sender, EventArgs e)
        {
            var but = sender as Button;
            var item = but.BindingContext as AVisita;
            if (item != null)
            {
                await Navigation.PushAsync(new NewAVisitaPage(viewModel.Duplica(item)));
                ItemsListView.SelectedItem = null;
            }

        }
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var but = sender as Button;
            var item = but.BindingContext as AVisita;
            if (item != null)
            {
                var olda = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (olda)
                {
                    // The removal itself is left to whoever subscribes to "DeleteAVisita". The
                    // refresh after it rebuilds the shown list.
                    MessagingCenter.Send(item, "DeleteAVisita");
                    SearchBar_TextChanged(null, null);
                }
            }

        }


        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {

                await Navigation.PushAsync(new NewAVisitaPage(null));
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With empty text, selection mode shows Attivo items and normal mode binds the live
            // collection.
            if (string.IsNullOrEmpty(searchbar1.Text))
                if (_selection) ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
                else
                    ItemsListView.ItemsSource = viewModel.Items;
            else
            {
                Filter();
            }
        }

        void Filter()
        {
            var filterText = searchbar1.Text.ToLower();
            // This is a case-insensitive substring match on any of four fields, and null fields
            // count as empty. For example, "ab" matches a Tag of "LAB".
            var filtered = viewModel.Items.Where(o => (o.Nome ?? "").ToLower().Contains(filterText)
                  || (o.Azienda?.Nome ?? "").ToLower().Contains(filterText)
                  || (o.Tag??"").ToLower().Contains(filterText)
                  || (o.Description ?? "").ToLower().Contains(filterText)
                ).ToList();
            // With text present, selection mode drops Disabilitato items rather than testing
            // Attivo.
            if (_selection) filtered.RemoveAll(o => o.Disabilitato);
            ItemsListView.ItemsSource = filtered;
        }
    }
}
