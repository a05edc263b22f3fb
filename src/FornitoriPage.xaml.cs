/*
 * Shows the supplier list held by AppManager.Fornitori, with search and row buttons to duplicate,
 * delete or open SituazioneImballiPage for a supplier. A tap either opens the supplier's
 * SituazioneContabilePage or, in selection mode, sends the supplier back through MessagingCenter
 * and closes the page. The ListView source switches between the live Items collection and filtered
 * copies. While the page is visible, a CollectionChanged handler reapplies the search whenever a
 * filtered copy is shown.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using MelleZo.Views;
using MelleZo.ViewModels;
using MelleZo.Models;

namespace MelleZo
{
    public partial class FornitoriPage : ContentPage
    {
        FornitoreViewModel viewModel;
        /// <summary>
        /// True when the page is opened to pick a supplier; this changes what a tap does and which
        /// suppliers are listed.
        /// </summary>
        bool _selection;

        public FornitoriPage(bool selection = false)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Fornitori;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
            // The source here is a deferred query over Items rather than the observable collection
            // itself, so it does not follow changes on its own; Items_CollectionChanged handles
            // that.
            if (_selection)
                ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var myItem = args.SelectedItem as Fornitore;
            if (myItem != null)
            {
                // Selection mode returns before the selection is cleared, because the page is
                // popped anyway.
                if (_selection)
                {
                    MessagingCenter.Send<Fornitore>(myItem as Fornitore, "SelectFornitore");
                    await Navigation.PopAsync();
                    return;
                }

                await Navigation.PushAsync(new SituazioneContabilePage(myItem));

                // Clearing the selection lets a second tap on the same row raise the event again.
                ItemsListView.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps repeated appearances from attaching the handler twice.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            viewModel.Items.CollectionChanged += Items_CollectionChanged;


            // Loads only once: skips if items exist, a load has completed, or one is already
            // running.
            if (viewModel.Items.Count == 0 && viewModel.LoadComplete == false && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);

            // Reapplies the current search text, since the items may have changed while the page
            // was hidden.
            SearchBar_TextChanged(null, null);
        }

        protected override void OnDisappearing()
        {
            // Detached so a hidden page stops rebuilding its list.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            base.OnDisappearing();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ItemsSource is only changed on the UI thread, whatever thread raised the change.
            Device.BeginInvokeOnMainThread(() =>
            {
                // When the source is Items itself, the ListView already tracks changes; only
                // queries and copies need rebuilding.
                if (ItemsListView.ItemsSource != viewModel.Items) SearchBar_TextChanged(null, null);
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            
            if (sender is Button b && b.BindingContext is Fornitore myItem)
            {
                // The new-supplier page edits the copy returned by Duplica.
                await Navigation.PushAsync(new NewFornitorePage(AppManager.Fornitori.Duplica(myItem)));
                ItemsListView.SelectedItem = null;
            }

        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {

            if (sender is Button b && b.BindingContext is Fornitore myItem)
            {
                if (await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla"))
                {
                    // Deletion itself is left to whoever receives the message; the search is then
                    // reapplied.
                    MessagingCenter.Send<Fornitore>(myItem as Fornitore, "DeleteFornitore");
                    SearchBar_TextChanged(null, null);
                }
                
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Toolbar items are told apart by reference to the named XAML elements.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewFornitorePage());
            }
            else if (importa == sender)
            {
                await Navigation.PushAsync(new ImporterPage());
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                // An empty search restores the full list, or only Attivo suppliers in selection
                // mode.
                if (!_selection)
                    ItemsListView.ItemsSource = viewModel.Items;
                else
                    ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
            }
            else
            {
                Filter();
            }
        }

        private void Filter()
        {
            // Matching is case-insensitive by lowercasing both sides, and null fields count as
            // empty; for example, "ros" matches a Nome of "Rossi Srl".
            var filter = searchbar1.Text.ToLower();
            List<Fornitore> lst = viewModel.Items.Where(
                    o => (
                       (o.Nome ?? "").ToLower().Contains(filter)
                       || (o.PartitaIVA ?? "").ToLower().Contains(filter)
                       || (o.NomeReferente ?? "").ToLower().Contains(filter)
                       || (o.Tag ?? "").ToLower().Contains(filter)
                       || (o.Description ?? "").ToLower().Contains(filter)
                       )
                ).ToList();

            // Selection mode drops disabled suppliers from the results.
            if (_selection)
                lst.RemoveAll(o => o.Disabilitato);

            // The list is a snapshot and does not follow later changes to Items.
            ItemsListView.ItemsSource = lst;
        }

        async void Button_Clicked_2(object sender, EventArgs e)
        {
            if (sender is Button b && b.BindingContext is Fornitore myItem)
            {
                // The selection is left unchanged here.
                await Navigation.PushAsync(new SituazioneImballiPage(myItem));
                
            }
        }
    }
}
