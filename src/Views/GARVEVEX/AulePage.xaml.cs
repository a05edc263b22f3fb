/*
 * Shows the Aula items of the shared AppManager.Aule view model and filters them with the search
 * bar. The page works in two modes. In selection mode, tapping a row sends that Aula back through
 * MessagingCenter and closes the page. Otherwise, tapping a row opens an editor on a copy of the
 * item. Adding first opens a Corso picker and waits for its "SelectCorso" message before opening
 * the editor on a new Aula.
 */
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AulePage : ContentPage
    {
        readonly AuleViewModel viewModel;
        readonly bool _selection;

        public AulePage(bool selection = false)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Aule;

            Title = viewModel.Title;

            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Aula item)
            {
                if (_selection)
                {
                    // The page that subscribed to "SelectAula" receives the item, and popping
                    // returns to it.
                    MessagingCenter.Send(item, "SelectAula");
                    await Navigation.PopAsync();
                }
                else
                {
                    // The editor gets the result of Duplica, not the list instance. Clearing the
                    // selection lets the same row fire ItemSelected again.
                    await Navigation.PushAsync(new NewAulaTabbedPage(AppManager.Aule.Duplica(item)));
                    ItemsListView.SelectedItem = null;
                }
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            // The subscription is made before the picker is pushed, and the handler unsubscribes
            // itself, so only the first Corso returned creates an Aula.
            MessagingCenter.Subscribe<Corso>(this, "SelectCorso", (select) =>
            {
                MessagingCenter.Unsubscribe<Corso>(this, "SelectCorso");
                // The push is marshalled onto the main thread because the message may arrive from
                // any sender context.
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new NewAulaTabbedPage(new Aula { Id = Guid.NewGuid().ToString(), DataInizio = DateTime.Today, Corso = AppManager.Corsi.Duplica(select) })));
            });
            await Navigation.PushAsync(new BW.CorsiPage(true));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading starts only when the list is empty and no load has finished or is running.
            if (viewModel.Items.Count == 0)
            {
                if (!viewModel.LoadComplete && !viewModel.IsBusy)
                    viewModel.LoadItemsCommand.Execute(null);
            }
            // Filtered results are a snapshot list, so the filter is reapplied to reflect current
            // Items.
            SearchBar_TextChanged(null, null);
        }
        async void Stampa_Clicked(object sender, EventArgs e)
        {
            var b = sender as Button;
            if (b.BindingContext is Aula doc)
            {
                await DependencyService.Get<IStampa>().Stampa(doc, null, Parent as Page);
                ItemsListView.SelectedItem = null;
               }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var b = sender as Button;
            if (b.BindingContext is Aula doc)
            {
                await Navigation.PushAsync(new NewAulaTabbedPage(AppManager.Aule.Duplica(doc)));
                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var b = sender as Button;
            if (b.BindingContext is Aula doc)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer)
                {
                    // Whichever subscriber handles "DeleteAula" removes the item, and the list is
                    // then refiltered.
                    MessagingCenter.Send(doc, "DeleteAula");
                    SearchBar_TextChanged(null, null);
                }
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
                ItemsListView.ItemsSource = viewModel.Items;
            else
                Filter();
        }
        void Filter()
        {
            // Matching is case-insensitive and null fields count as empty. For example, "ab"
            // matches a Corso described as "Laboratorio ABC".
            string fi = searchbar1.Text.ToLower();

            List<Aula> filtered = viewModel.Items.Where(o =>
              (o.Corso?.Descrizione ?? "").ToLower().Contains(fi)
              || (o.Corso?.Tipologia ?? "").ToLower().Contains(fi)
              || (o.CodiceUnivoco ?? "").ToLower().Contains(fi)
            ).ToList();
            ItemsListView.ItemsSource = filtered;
        }
    }
}
