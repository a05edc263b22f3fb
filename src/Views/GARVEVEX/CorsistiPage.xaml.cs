/*
 * Lists Corsista entries from the shared AppManager.Corsisti view model, either to open one for
 * editing or, in selection mode, to pick one, send it back through the "SelectCorsista" message
 * and close the page. The list's ItemsSource is rebuilt by SearchBar_TextChanged, which chooses
 * between the full collection, an Attivo-only subset, or the text-matched list from Filter.
 * OnAppearing subscribes to the collection's change events, starts a first load when nothing is
 * loaded yet and refreshes the list. OnDisappearing removes that subscription. Deletion is only
 * requested, through a "DeleteCorsista" message sent after the user confirms.
 */
using FluentValidation.Validators;
using MelleZo.Models;
using MelleZo.Views.GARVEVEX;
using MelleZo.ViewModels;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CorsistiPage : ContentPage
    {
        private CorsistiViewModel viewModel;
        bool _selection;

        /// <summary>
        /// Set only in selection mode with a course id, as a ToList snapshot sorted by
        /// GetScadenza(idcorso). Otherwise it stays null and searches fall back to viewModel.Items.
        /// </summary>
        private List<Corsista> Items { get; set; }

        public CorsistiPage(bool selection = false, string idcorso = null)
        {
            InitializeComponent();
            _selection = selection;

            if (selection && !string.IsNullOrEmpty(idcorso))
            {
                viewModel = AppManager.Corsisti;
                Items = viewModel.Items.OrderBy(o => o.GetScadenza(idcorso)).ToList();
                // Here the page itself is the binding context, unlike the other branch, where the
                // view model is.
                BindingContext = this;
                ItemsListView.ItemsSource = Items.Where(o => o.Attivo);
            }
            else
            {
                BindingContext = viewModel = AppManager.Corsisti;
                if (_selection)
                    ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
            }
            // viewModel is assigned in both branches, so it is never null from here on.
            Title = viewModel.Title;
            this.AddCommonToolbar();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Corsista;
            // Clearing SelectedItem after a push raises this event again with null, which ends
            // here.
            if (item == null)
                return;

            if (_selection)
            {
                MessagingCenter.Send<Corsista>(item, "SelectCorsista");
                await Navigation.PopAsync();
            }
            else
            {
                // Opens the editor with the object returned by Duplica(item), not with the listed
                // instance.
                await Navigation.PushAsync(new NewCorsistaPage(AppManager.Corsisti.Duplica(item)));
                //Deselect Item
                ItemsListView.SelectedItem = null;
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewCorsistaPage(null));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps repeated OnAppearing calls from attaching the handler
            // more than once.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            viewModel.Items.CollectionChanged += Items_CollectionChanged;
            // Loads only if the list is empty, not yet marked complete and no load is running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Arguments are unused; the handler reads searchbar1.Text directly.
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
                // When the list is bound to viewModel.Items itself it tracks changes on its own. A
                // derived query or filtered list has to be rebuilt.
                if (ItemsListView.ItemsSource != viewModel.Items) SearchBar_TextChanged(null, null);
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var item = btn.BindingContext as Corsista;
            if (item != null)
            {
                await Navigation.PushAsync(new NewCorsistaPage(AppManager.Corsisti.Duplica(item)));
                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var item = btn.BindingContext as Corsista;
            if (item != null)
            {
                var delete = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (delete)
                {
                    // Whatever handles this message performs the removal; the list is rebuilt
                    // right after.
                    MessagingCenter.Send<Corsista>(item, "DeleteCorsista");
                    SearchBar_TextChanged(null, null);
                }
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Tells the two toolbar buttons apart by comparing the sender with the named items
            // aggiorna and aggiungi.
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewCorsistaPage(null));
            }
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.searchbar1.Text))
            {
                if (_selection)
                    {
                        // With no search text in selection mode, the sorted snapshot is preferred
                        // when it has entries.
                        if (Items != null && Items.Count > 0)
                            ItemsListView.ItemsSource = Items.Where(o => o.Attivo);
                        else
                            ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
                    }
                else
                    ItemsListView.ItemsSource = viewModel.Items;
            }
            else
                Filter();
        }

        void Filter()
        {
            // Lowercasing both sides makes the match case-insensitive, so "ros" finds a Nome of
            // "Rossi" as well as a matching company name, Tag or Description, with nulls treated
            // as empty.
            var txt = this.searchbar1.Text.ToLower();
            List<Corsista> result = null;
            if (Items != null && Items.Count > 0)
                result = Items.Where(o => (o.Nome ?? "").ToLower().Contains(txt) || (o.Azienda?.Nome ?? "").ToLower().Contains(txt)||(o.Tag ?? "").ToLower().Contains(txt)||(o.Description ?? "").ToLower().Contains(txt)).ToList();
            else
                result = viewModel.Items.Where(o => (o.Nome ?? "").ToLower().Contains(txt) || (o.Azienda?.Nome ?? "").ToLower().Contains(txt)||(o.Tag ?? "").ToLower().Contains(txt)||(o.Description ?? "").ToLower().Contains(txt)).ToList();
            // Selection mode drops Disabilitato entries here, while the empty-search path filters
            // on Attivo instead.
            if (_selection)
                result.RemoveAll(o => o.Disabilitato);
            ItemsListView.ItemsSource = result;
        }

    }
}
