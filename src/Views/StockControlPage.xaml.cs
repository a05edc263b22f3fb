/*
 * Shows the warehouse stock list from the shared view model, leaving out every item whose lot code
 * contains "i", and filters it by the search bar text. The same list query is rebuilt whenever the
 * search text changes, the page appears, the underlying collection changes or a stock switch is
 * toggled. Collection-change notifications are wired only while the page is visible. Toggling an
 * item's switch archives or unarchives it through the shared view model, and a button opens the
 * edit page for the item's lot barcode.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using System.Linq;
using ZXing.Net.Mobile.Forms;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockControlPage : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance of this page; while one toggle is being
        /// handled, any other Toggled event, including one raised from inside the handler, is
        /// ignored.
        /// </summary>
        private static bool busy;
        public ViewModels.MagazzinoViewModel viewModel { get; set; }
        public StockControlPage()
        {
            InitializeComponent();

            viewModel = AppManager.Magazzino;
            ItemsListView.ItemsSource =
                viewModel.Items
                    .Where(o => !(o.Lotto.Codice.Contains("i")));
            this.AddCommonToolbar();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so a page that is not on screen is
            // not refreshed.
            if (viewModel.Items is INotifyCollectionChanged items)
                items.CollectionChanged += Items_CollectionChanged;
            // Reapplies the current search text so changes made while the page was hidden show up.
            SearchBar_TextChanged(searchbar1, null);
        }

        protected override void OnDisappearing()
        {
            if (viewModel.Items is INotifyCollectionChanged items)
                items.CollectionChanged -= Items_CollectionChanged;
            base.OnDisappearing();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Marshalled to the main thread because the collection can change from a background
            // load, and ItemsSource must be set on the UI thread.
            Device.BeginInvokeOnMainThread(() => SearchBar_TextChanged(searchbar1, null));
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var o = args.SelectedItem as Stock;
            // Clearing the selection below raises this event again with null, which this check
            // ignores; clearing it also lets the same row be tapped again.
            if (o != null)
            {
                await Navigation.PushAsync(new StockDetailPage(o));
                ((ListView)sender).SelectedItem = null;
            }
        }

        void Filter()
        {
            // Matching is case-insensitive: the text "ABC" becomes "abc" and matches an item whose
            // Text is "xAbCx". Only reached with non-empty text, because SearchBar_TextChanged
            // checks first.
            var fi = searchbar1.Text.ToLower();
            var lista = viewModel.Items.Where(o => !(o.Lotto.Codice.Contains("i")) && ((o.Text ?? "").ToLower().Contains(fi) || (o.Description ?? "").ToLower().Contains(fi)
                || (o.Lotto?.BarCode ?? "").ToLower().Contains(fi))
                );
            this.ItemsListView.ItemsSource = lista;
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
                AppManager.Magazzino.LoadItemsCommand.Execute(null);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                ItemsListView.ItemsSource =
                    viewModel.Items
                    .Where(o => !(o.Lotto.Codice.Contains("i")));
            }
            else
            {
                Filter();
            }

        }
        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (busy)
                return;
            busy = true;
            var toggle = sender as Switch;
            var item = toggle.BindingContext as Stock;
            if (item == null)
            {
                busy = false;
                return;
            }
            try
            {
                // Acts only when the switch and the stored state disagree, so an event that finds
                // them already equal changes nothing.
                if (item.SwitchEsaurito && !item.IsEsaurito)
                {
                    item.IsEsaurito = true;
                    AppManager.Magazzino.Archivia(item);
                }

                else if (!item.SwitchEsaurito && item.IsEsaurito)
                {
                    item.IsEsaurito = false;
                    AppManager.Magazzino.UnArchivia(item);
                }
                // Rebuilds the list so it reflects the archive change.
                SearchBar_TextChanged(searchbar1, null);

            }
            catch (Exception exc)
            {
                // Errors are not rethrown; they are published under "Error" for a subscriber to
                // show.
                MessagingCenter.Send(exc, "Error");
            }
            finally
            {
                busy = false;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var item = button.BindingContext as Stock;
            if (item != null)
            {
                await Navigation.PushAsync(new EditStockPage(item.Lotto.BarCode));
            }
        }
    }
}
