/*
 * Lists TerminiPagamento items from a view model taken from AppManager.TerminiPagamento and reacts
 * to taps, row buttons and toolbar items. In selection mode a tapped item is sent under the
 * "SelectTP" message and the page pops; otherwise ItemDetailPage is pushed. Row buttons either
 * push NewTPPage with the result of Duplica or, after confirmation, send the item under
 * "DeleteTP".
 */
using MelleZo.Models;
using MelleZo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminiPagamentoPage : ContentPage
    {
        private TerminiPagamentoViewModel viewModel;
        private bool _selection;

        public TerminiPagamentoPage(bool selection = false)
        {
            InitializeComponent();

            // The view model is not created here, so the list and its load flags are whatever
            // AppManager holds.
            BindingContext = viewModel = AppManager.TerminiPagamento;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            
            // OnItemSelected reads this to choose between returning the item and opening its
            // details; it defaults to false.
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as TerminiPagamento;
            if (item == null)
                return;
            if (_selection)
            {
                // The item goes to "SelectTP" subscribers before the pop, and the list selection
                // is not cleared on this path.
                MessagingCenter.Send<TerminiPagamento>(item, "SelectTP");
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));
                // Manually deselect item. 
                ItemsListView.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when the list is empty, no load has completed and none is running, so
            // returning from a pushed page does not reload; an empty completed load stays empty
            // until the refresh toolbar item is used.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            // The row button's BindingContext is expected to be its item; any other context is
            // ignored.
            var item = button.BindingContext as TerminiPagamento;
            if (item != null)
            {
                await Navigation.PushAsync(new NewTPPage(AppManager.TerminiPagamento.Duplica(item)));
                // Manually deselect item. 
                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            var item = button.BindingContext as TerminiPagamento;

            if(item != null)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");                
                // Only the message is sent; removal is left to whoever subscribes to "DeleteTP".
                if(answer) MessagingCenter.Send<TerminiPagamento>(item, "DeleteTP");
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Both toolbar items share this handler, and the sender's identity picks the action.
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            else if (aggiungi == sender)
                await Navigation.PushAsync(new NewTPPage());
        }
    }
}
