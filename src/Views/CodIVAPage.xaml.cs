/*
 * Shows the IVA codes held by the shared AppManager.CodiciIVA view model, narrowed live by a
 * search bar on code or description. In selection mode a tapped code is broadcast through
 * MessagingCenter as "SelectCodIva" and the page closes; otherwise a detail page opens. Row
 * buttons either open the edit page with a duplicate of a code or, after confirmation, send
 * "DeleteCodIva".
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
    public partial class CodIVAPage : ContentPage
    {
        IVAViewModel viewModel;
        bool _selection;
        public CodIVAPage(bool selection = false)
        {
            InitializeComponent();

            // The view model is the app-wide instance, so loaded items and load state persist
            // between visits to this page.
            BindingContext = viewModel = AppManager.CodiciIVA;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as CodiceIVA;
            if (item == null)
                return;

            if (_selection)
            {
                // The selected code reaches the caller only through this message, so a subscriber
                // for "SelectCodIva" must exist before this page is shown in selection mode.
                MessagingCenter.Send(item, "SelectCodIva");
                await Navigation.PopAsync();
                return;
            }


            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads at most once per state: skips if items exist, a load has completed, or one is
            // running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Reapplies the current search text so the list reflects any filter still typed in.
            SearchBar_TextChanged(null, null);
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
            string filt = searchbar1.Text.ToLower();
            // Case-insensitive substring match on either field, null fields counting as empty;
            // typing "22" keeps code "22" and any description containing "22".
            var f = viewModel.Items.Where(o => (o.Codice ?? "").ToLower().Contains(filt) || (o.Descrizione ?? "").ToLower().Contains(filt));
            ItemsListView.ItemsSource = f;
        }
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if(aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewCodiceIvaPage());
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn.BindingContext is CodiceIVA item)
            {
                await Navigation.PushAsync(new NewCodiceIvaPage(AppManager.CodiciIVA.Duplica(item)));
                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn.BindingContext is CodiceIVA item)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                // Nothing is removed here; whichever subscriber handles "DeleteCodIva" performs
                // the deletion.
                if (answer)
                    MessagingCenter.Send(item, "DeleteCodIva");
            }
        }
    }
}
