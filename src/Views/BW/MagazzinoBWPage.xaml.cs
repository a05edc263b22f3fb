using MelleZo.Models.BW;
using MelleZo.Models.Documenti;
using MelleZo.ViewModels.BW;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MagazzinoBWPage : ContentPage
    {
        /// <summary>
        /// When true the page works as a picker: tapping an item raises Seleziona and pops the page
        /// instead of opening it for viewing or editing.
        /// </summary>
        private bool _selection;

        public MagazzinoBW viewModel { get; set; }
        public event EventHandler<ProdottoBW> Seleziona;

        public MagazzinoBWPage()
        {
            InitializeComponent();
            _selection = false;
            viewModel = AppManager.MagazzinoBW;
            // The page itself is the binding context, so the XAML binds to the page's own
            // properties such as Costo, Valore, Ricavo and viewModel.
            BindingContext = this;
            Title = "Magazzino";

        }

        public MagazzinoBWPage(bool selezione)
        {
            InitializeComponent();
            _selection = selezione;
            viewModel = AppManager.MagazzinoBW;
            BindingContext = this;
            Title = "Magazzino";
        }

        /// <summary>
        /// With no selection mode, storico items open the outgoing document that contains them and
        /// other items open their edit page. The selection is then cleared so the same row can be
        /// tapped again.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as ProdottoBW;
            if (item == null)
                return;
            if (_selection)
            {
                Seleziona?.Invoke(this, item);
                await this.Navigation.PopAsync();
            }
            else
            {
                if (IsStorico)
                {
                    // Matches on product Id against each outgoing document's product list and
                    // takes the first hit. If no document contains the item, nothing is opened.
                    var doc = AppManager.DDTUscita.Items.FirstOrDefault(o => o.ListaProdotti.Find((a) => a.Id == item.Id) != null);
                    if (doc != null)
                        await this.Navigation.PushAsync(new NewDocUscitaBWTabbedPage(doc));
                    doc = null;
                }
                else
                    await this.Navigation.PushAsync(new NewArticoloBWPage(item));
                ItemsListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Sums only the list currently shown, so after filtering it covers just the visible items.
        /// If the items source is not a ProdottoBW sequence, it returns zero.
        /// </summary>
        public decimal Costo
        {
            get
            {
                if (ItemsListView.ItemsSource is IEnumerable<ProdottoBW> newitem)
                    return newitem.Sum(a => a.Costo);
                else
                    return decimal.Zero;
            }
        }
        public decimal Valore
        {
            get
            {
                if (ItemsListView.ItemsSource is IEnumerable<ProdottoBW> newitem)
                    return newitem.Sum(a => a.Imponibile);
                else
                    return decimal.Zero;
            }
        }
        public decimal Ricavo
        {
            get
            {
                // Margin of the shown items; for example, a Valore of 100 and a Costo of 60 give
                // 40.
                return Valore - Costo;
            }
        }

        public bool IsStorico { get; internal set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (IsStorico)
            {

                // In storico mode the list is pointed at the storico items each time the page
                // appears, which drops any earlier filtered list.
                ItemsListView.ItemsSource = viewModel.Storico.Items;

            }

            // Loads only when nothing is loaded yet and no load is running. Otherwise it raises
            // change notifications so the bound totals are recomputed from the current list.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            else
            {
                OnPropertyChanged("Valore");
                OnPropertyChanged("Costo");
                OnPropertyChanged("Ricavo");
            }
            // Reapplies a search that is still typed in, because the items source may have just
            // been replaced.
            if (!string.IsNullOrEmpty(searchbar1.Text))
                Filter();

        }
        private void Filter()
        {
            if (viewModel == null)
                return;
            // aggiungo un filtro
            List<ProdottoBW> newitem = new List<ProdottoBW>();
            if (!IsStorico)
                newitem = viewModel.Items.ToList();
            else
                newitem = viewModel.Storico.Items.ToList();

            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                string search = searchbar1.Text.ToLower();
                // The match is case-insensitive on any of four fields, and a null field counts as
                // empty text.
                newitem = newitem.Where(o => (o.Text ?? "").ToLower().Contains(search) || (o.Codice ?? "").ToLower().Contains(search) || (o.Descrizione ?? "").ToLower().Contains(search) || (o.Matricola ?? "").ToLower().Contains(search)).ToList();
            }

            // With the date switch on, the newest items come first; otherwise the list is sorted
            // by Codice ascending.
            if (dataord.IsToggled)
                newitem = newitem.OrderByDescending(o => o.DataCreazione).ToList();
            else
                newitem = newitem.OrderBy(o => o.Codice).ToList();

            ItemsListView.ItemsSource = newitem;


            OnPropertyChanged("Valore");
            OnPropertyChanged("Costo");
            OnPropertyChanged("Ricavo");
        }

        /// <summary>
        /// Setting the other switch from inside the handler fires this handler again; the flag
        /// makes that nested call return, so Filter runs once per user toggle. It is static, so it
        /// is shared by every page instance.
        /// </summary>
        static bool fatto;
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (fatto)
                return;
            fatto = true;
            if (sender == dataord)
            {
                if (dataord.IsToggled)
                    prodord.IsToggled = false;
            }
            else if (sender == prodord)
            {
                if (prodord.IsToggled)
                    dataord.IsToggled = false;
            }
            Filter();
            fatto = false;

        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (importa == sender)
                await this.Navigation.PushAsync(new ImporterPage());
            else if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            else if (nuovo == sender)
                await this.Navigation.PushAsync(new NewArticoloBWPage());

        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// Rebuilds the shown list with the current search text and ordering.
        /// </summary>
        void ReloadData()
        {
            Filter();
        }
    }


}
