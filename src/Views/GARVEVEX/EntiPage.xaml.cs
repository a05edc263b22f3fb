/*
 * Shows the Ente items of AppManager.Enti in a searchable list. Tapping a row either sends the
 * item in a "SelectEnte" message and pops the page, when built in selection mode, or opens
 * NewEntePage on a duplicate. Row buttons also edit, or ask for confirmation and then send
 * "DeleteEnte". The list source is set again from the view model's Items, or from a filtered
 * query, when the page appears, the search text changes or an item is deleted.
 */
using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntiPage : ContentPage
    {
        EntiViewModel viewModel;
        bool _selection;
        public EntiPage(bool selection = false)
        {
            InitializeComponent();
            // The binding context and viewModel are the same object, and the Salva handlers rebind
            // it later.
            BindingContext = viewModel = AppManager.Enti;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Ente;
            if (item != null)
            {
                if (_selection)
                {
                    MessagingCenter.Send<Ente>(item, "SelectEnte");
                    await Navigation.PopAsync();
                }
                else
                {
                    // The edit page gets the copy returned by Duplica rather than the listed item.
                    var pp = new NewEntePage(AppManager.Enti.Duplica(item));
                    pp.Salva += (ss, ee) =>
                    {
                        // Clearing the context first makes the next assignment a real change, so
                        // the bindings read the view model again.
                        this.BindingContext = null;
                        BindingContext = viewModel;
                    };
                    await Navigation.PushAsync(pp);
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only when the list is empty, no load has finished and none is running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete  && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // The null arguments are unused because the handler reads searchbar1.Text, so this
            // applies the current filter.
            SearchBar_TextChanged(null, null);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var p = sender as Button;
            var item = p.BindingContext as Ente;
            if (item != null)
            {
                var pp = new NewEntePage(AppManager.Enti.Duplica(item));
                pp.Salva += (ss, ee) =>
                {
                    this.BindingContext = null;
                    BindingContext = viewModel;
                };
                await Navigation.PushAsync(pp);
                ItemsListView.SelectedItem = null;
            }
        }
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var p = sender as Button;
            var item = p.BindingContext as Ente;
            if (item != null)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer)
                {
                    MessagingCenter.Send<Ente>(item, "DeleteEnte");
                    // Applies the current filter again after the delete message.
                    SearchBar_TextChanged(null, null);
                }
            }
        }


        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (this.aggiorna == sender)
            {

                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (this.aggiungi == sender)
            {
                // Passes no item, so the page starts from its own default Ente.
                var pp = new NewEntePage();
                await Navigation.PushAsync(pp);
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

        void Filter()
        {
            // Both sides are lowercased, so "ros" matches a Nome of "Rossi"; a null Nome or
            // Description counts as empty text.
            var f = searchbar1.Text.ToLower();
            var q1 = viewModel.Items.Where(o => (o.Nome ?? "").ToLower().Contains(f) ||
             (o.Description ?? "").ToLower().Contains(f)
            );
            ItemsListView.ItemsSource = q1;
        }
    }
}
