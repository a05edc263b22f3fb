/*
 * Shows the suppliers held by the shared AppManager.Fornitori view model and lets the user browse
 * them or pick one. In selection mode, tapping a supplier broadcasts it as "SelectFornitore" and
 * closes the page; otherwise it opens that supplier's accounting page. Row buttons duplicate a
 * supplier, delete it, open its returns page or start navigation to its address.
 * SearchBar_TextChanged rebuilds the list source from the search text when the page appears, when
 * the collection changes and after a delete. The collection handler is attached in OnAppearing and
 * detached in OnDisappearing.
 */
using FluentValidation.Results;

using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FornitoriBWPage : ContentPage
    {
        readonly FornitoreViewModel viewModel;
        bool _selection;
        bool resiimballi;

        public FornitoriBWPage(bool selection = false)
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.Fornitori;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
            // The query is lazy, so it reads the current Items each time the list enumerates it.
            if(_selection)
                 ItemsListView.ItemsSource = viewModel.Items.Where(o=>o.Attivo);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Fornitore;
            if (item == null)
                return;
            if (_selection) {
                // The page does not use the chosen supplier itself; whoever subscribes to this
                // message receives it.
                MessagingCenter.Send<Fornitore>(item as Fornitore, "SelectFornitore");
                await Navigation.PopAsync();
                
            }
            else
            {
                await Navigation.PushAsync(new SituazioneContabilePage( item as Fornitore));

                // Manually deselect item.
                ItemsListView.SelectedItem = null;
            }

        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewFornitorePage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps exactly one subscription when the page appears more
            // than once.
            viewModel.Items.CollectionChanged -= Items_CollectionChanged;
            viewModel.Items.CollectionChanged += Items_CollectionChanged;

            // The load runs only when nothing is loaded yet, no earlier load has completed and
            // none is running, so coming back to the page does not reload.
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
            // ItemsSource is a UI property, so the update is posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // When the source is Items itself, the ListView already follows its changes; a
                // filtered list or query must be reassigned to pick them up.
                if (ItemsListView.ItemsSource != viewModel.Items) SearchBar_TextChanged(null, null);
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;

            // Each row button's BindingContext is that row's Fornitore; any other context is
            // ignored.
            if (btn.BindingContext is Fornitore myst) {
                 await Navigation.PushAsync(new NewFornitorePage(AppManager.Fornitori.Duplica(myst)));
                // Manually deselect item.
                ItemsListView.SelectedItem = null;


            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var btn = sender as Button;

            if (btn.BindingContext is Fornitore myst)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer)
                {
                    // Deletion is left to the message's subscriber, and the list is rebuilt right
                    // after sending.
                    MessagingCenter.Send<Fornitore>(myst as Fornitore, "DeleteFornitore");
                    SearchBar_TextChanged(null,null);
                }

            }
        }

        async void Button_Clicked_2(object sender, EventArgs e)
        {
            var btn = sender as Button;

            if (btn.BindingContext is Fornitore fornitore)
            {
                await Navigation.PushAsync(new ImballiResiPage(fornitore));

            }
        }

        async void Button_Clicked_3(object sender, EventArgs e)
        {
            var btn = sender as Button;

            if (btn.BindingContext is Fornitore fornitore)
            {
                // The supplier's address fields are copied into the shape that the location
                // service's NavigaVerso expects.
                Models.IndirizzoSpedizione indirizzo = new Models.IndirizzoSpedizione() {
                    CAP=fornitore.CAP,
                    Citta = fornitore.Citta,
                    Indirizzo=fornitore.Indirizzo,
                    Posizione=fornitore.Posizione,
                    Provincia=fornitore.Provincia,
                    Paese=fornitore.Paese };
                await DependencyService.Get<Services.IGetLocation>().NavigaVerso(indirizzo, this.Parent as Page);

            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // One handler serves three toolbar items, told apart by comparing sender with each
            // item.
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

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null or empty text shows every supplier, or only the Attivo ones in selection mode.
            if (String.IsNullOrEmpty(searchbar1.Text))
            {
                if(!_selection)
                    ItemsListView.ItemsSource = viewModel.Items;
                else
                    ItemsListView.ItemsSource = viewModel.Items.Where(o => o.Attivo);
            }
            else
            {

                Filter();

            }
        }

        void Filter()
        {
            // Lowercasing both sides makes the match case-insensitive; for example, "ROS" matches
            // a Nome of "Rossi Srl". Null fields become empty strings, so they cannot match the
            // non-empty text.
            var fi = searchbar1.Text.ToLower();

            var items = viewModel.Items.Where((Fornitore o) => (o.Nome ?? "").ToLower().
             Contains(fi) || (o.PartitaIVA ?? "").ToLower().Contains(fi
           ) || (o.NomeReferente ?? "").ToLower().Contains(fi) || (o.Tag ?? "").ToLower().Contains(fi) || (o.Description ?? "").ToLower().Contains(fi)).ToList();
            // In selection mode, suppliers flagged Disabilitato are dropped from the matches.
            if(_selection)
                items.RemoveAll(o => o.Disabilitato);
           ItemsListView.ItemsSource = items;
        }
    }
}
