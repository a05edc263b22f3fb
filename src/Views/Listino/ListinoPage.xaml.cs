/*
 * Shows warehouse stock grouped by lot, keeping only items whose remaining weight is above 1 and,
 * when the search bar has text, only those that match it. Appearing, typing in the search bar and
 * the button all rebuild the list through Filter. Tapping a group opens its stock list.
 */
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.Listino
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPage : ContentPage
    {
        public MagazzinoViewModel viewModel { get; set; }
        public ListinoPage()
        {
            InitializeComponent();
            // The page uses the shared AppManager.Magazzino view model, and Filter does nothing
            // while it is null.
            viewModel = AppManager.Magazzino;
            this.AddCommonToolbar();
            
            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReloadItems();
        }
        private void ReloadItems()
        {
            Filter();
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Util.GruppoLotti;
            // Clearing SelectedItem below raises this event again with null, and this check ends
            // that second call.
            if (item == null)
                return;

            await Navigation.PushAsync(new StockListPage(item, false));

            // Manually deselect item.
            ItemsListView.SelectedItem = null;

        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }
        private void Filter()
        {
            if (viewModel == null) return;

            List<Util.GruppoLotti> tappeStock = new List<Util.GruppoLotti>();
            List<Models.Stock> stocks = new List<Models.Stock>();
            // The check is strict, so a stock with PesoResiduo exactly 1 is dropped.
            stocks = viewModel.Items.Where(o => o.PesoResiduo > 1).ToList();

            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                string key = searchbar1.Text.ToLower();
                // The match is a case-insensitive substring test on any of four fields, with null
                // fields read as empty; for example, key "ab" matches code "XAB1".
                stocks = stocks.Where(o => (o.Text??"").ToLower().Contains(key) || (o.CodiceArticolo ?? "").ToLower().Contains(key) || (o.Lotto?.BarCode ?? "").ToLower().Contains(key) || (o.Description ?? "").ToLower().Contains(key)).ToList();
            }

            tappeStock = viewModel.GetGruppi(stocks);
            // Groups come from GetGruppi and are sorted by article code before binding.
            tappeStock = tappeStock.OrderBy(o => o.CodiceArticolo).ToList();
            ItemsListView.ItemsSource = tappeStock;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Filter();
        }


        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
        }

      
    }
}
