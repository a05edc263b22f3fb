/*
 * Shows a list of Stock items in one of four modes, chosen by the constructor: stocks running low,
 * computed from AppManager.Magazzino; the warehouse collection itself; a caller's list; or the
 * items of a StoricoModelView. OnAppearing rebuilds Items for the first two modes and raises the
 * "Items" notification so bindings pick up the new collection. Tapping a row either sends the
 * Stock through MessagingCenter and returns to the caller, or opens StockDetailPage. Row controls
 * archive or unarchive a stock, print its Lotto, and stamp and save today's control date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelleZo.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using MelleZo.ViewModels;
using MelleZo.Services;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockListPage : ContentPage
    {
        /// <summary>
        /// Bound through BindingContext = this, but the plain auto-property raises nothing on
        /// assignment, so code that replaces it must call OnPropertyChanged itself.
        /// </summary>
        public ObservableCollection<Stock> Items { get; set; }
        
        /// <summary>
        /// Set only by the selection constructor; OnAppearing then reuses the warehouse collection,
        /// and the refresh toolbar reloads it.
        /// </summary>
        private bool load = false;
        

        private bool _selection = false;
        private bool inesaurimento = false;
        private bool storico = false;

        private StoricoModelView _storico;

        /// <summary>
        /// When true, Switch_Toggled ignores every toggle, so no stock is archived or unarchived
        /// from this page.
        /// </summary>
        public bool ReadOnly = false;

        public StockListPage()
        {
            InitializeComponent();
            
            // Items stays null here until OnAppearing builds the low-stock list.
            Title = "Lotti in esaurimento";
            load = false;
            _selection = false;
            inesaurimento = true;
            BindingContext = this;
        }

        public StockListPage(bool selection)
        {
            InitializeComponent();

            BindingContext = this;
            Title = "Lotti in Magazzino";
            load = true;
            _selection = selection;
          
            this.AddCommonToolbar();

        }

        public StockListPage(List<Stock> lista, bool selection = false)
        {
            InitializeComponent();

            // Neither load nor inesaurimento is set, so OnAppearing leaves this list as it is and
            // the refresh toolbar does nothing.
            Items = new ObservableCollection<Models.Stock>(lista);
            BindingContext = this;
            if (Items.Count > 0)
                 Title = Items[0].Lotto.CodiceArticolo + " - "  + Items[0].Lotto.DescArticolo;

            _selection = selection;

            this.AddCommonToolbar();

            if (_selection) Title = "Seleziona Lotto in Magazzino";

        }

        public StockListPage(StoricoModelView storico)
        {
            InitializeComponent();
            _storico = storico;
            this.storico = true;
            // Same collection instance as the view model, so its LoadItemsCommand refreshes this
            // page directly.
            Items = storico.Items;
            BindingContext = this;
            Title = "Lotti esauriti";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (inesaurimento)
            {
                // Either limit is enough: a non-archived stock with PesoResiduo 8 and PezziResidui
                // 50 is listed.
                var lista = AppManager.Magazzino.Items.Where(o=>!o.IsEsaurito && (o.PesoResiduo <= 10 || o.PezziResidui <= 10));

                Items = new ObservableCollection<Stock>(lista);

            }
            else if (load)
            {
                Items = AppManager.Magazzino.Items;
            }

            OnPropertyChanged("Items");
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {

            var item = args.SelectedItem as Stock;
            // The handler fires again with null when the selection is cleared at its end; this
            // return absorbs that call.
            if (item == null)
                return;

            if (_selection)
            {
                // Subscribers to "SelectStock" receive the Stock as the message sender, then the
                // page closes.
                MessagingCenter.Send(item,"SelectStock");
                await Navigation.PopAsync();
                return;
            }
            await Navigation.PushAsync(new StockDetailPage(item));

            // Manually deselect item.
            ((ListView)sender).SelectedItem = null;
        }

        void Filter()
        {
            // Both sides are lowercased, so matching ignores case; null Text, Description, Lotto
            // or BarCode count as an empty string.
            string filtro = searchbar1.Text.ToLower();
            var lista = Items.Where(o => (o.Text??"").ToLower().Contains(filtro) || (o.Description??"").ToLower().Contains(filtro) || (o.Lotto?.BarCode??"").ToLower().Contains(filtro));
            ItemsListView.ItemsSource = lista;
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Only the aggiorna toolbar item acts, and only in storico or load mode.
            if (aggiorna == sender)
            {
                if(storico) _storico.LoadItemsCommand?.Execute(null);
                else if (load) AppManager.Magazzino.LoadItemsCommand.Execute(null);
                return;
            }
        }

        void SearchBar_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(searchbar1.Text))
            {
                this.ItemsListView.ItemsSource = Items;
            }
            else
            {
                Filter();

            }
        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (ReadOnly) return;

            // The flag is static, so while one toggle is being handled, toggles on every instance
            // of this page are ignored.
            if (busy) return;
            busy = true;
            Switch sw = sender as Switch;
            Stock item = sw.BindingContext as Stock;
            if (item == null)
            {
                busy = false;
                return;

            }
            try
            {
                // Acts only when the switch disagrees with the stored state, e.g. SwitchEsaurito
                // true and IsEsaurito false archives the stock.
                if (item.SwitchEsaurito && !item.IsEsaurito)
                {
                    item.IsEsaurito = true;
                    item.LastControl = item.LastControl;
                    (AppManager.Magazzino).Archivia(item);
                }
                else if (!item.SwitchEsaurito && item.IsEsaurito)
                {
                    item.IsEsaurito = false;
                    item.LastControl = item.LastControl;
                    (AppManager.Magazzino).UnArchivia(item);
                }
            }
            catch (Exception ex)
            {
                // Errors from Archivia or UnArchivia are forwarded as an "Error" message instead
                // of propagating.
                MessagingCenter.Send(ex, "Error");
            }
            finally
            {
                // Releases the guard on every path, including failure.
                busy = false;
            }
        }

        static bool busy = false;

        async void Button_Clicked(object sender, EventArgs e)
        {
            // The row's Stock is the button's BindingContext; its Lotto goes to the IStampa
            // service with the parent page and 1.
            var btn = sender as Button;
            var stock = btn.BindingContext as Stock;
            if (stock == null) return;

            //Prints
            await DependencyService.Get<IStampa>().Stampa(stock.Lotto, Parent as Page,1);

        }

        async void LastControl_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var stock = btn.BindingContext as Stock;
            if (stock == null) return;
            stock.LastControl = DateTime.Today;
            // Archived stocks are saved through the Storico data store, others through the
            // warehouse store.
            if (stock.IsEsaurito)
                await (AppManager.Magazzino).Storico.DataStore.UpdateItemAsync(stock);
            else
                await (AppManager.Magazzino).DataStore.UpdateItemAsync(stock);
        }
    }


}
