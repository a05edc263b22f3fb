/*
 * Shows a list of data sets, starts loading two of them and tracks their completion in static
 * fields shared by every instance of the page. Picking a list entry opens the page that matches
 * its Id. A barcode typed, scanned with the camera on Android and iOS, or taken from a stock list
 * elsewhere is looked up in the warehouse data and becomes Item. The done button sends Item as an
 * "EditStock" message and clears the barcode.
 */
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using static Plugin.Connectivity.CrossConnectivity;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruscottoMobilePageDetail : ContentPage
    {
        public MelleZo.Models.Stock Item { get; set; }
        /// <summary>
        /// Static, so it is shared by all instances. Once it is true, later pages show the list
        /// with the completed title and do not start loading again.
        /// </summary>
        private static bool loaded = false;
        /// <summary>
        /// Holds only the collections whose completion is counted. In LoadLoader these are Lotti
        /// and Magazzino.
        /// </summary>
        private List<ILodingItems> listone = new List<ILodingItems>();
        private List<LoadingItem> listdue = new List<LoadingItem>();
        /// <summary>
        /// Static count of tracked collections that reached PercentualeLoaded == 1. Loading is
        /// complete when it equals listone.Count.
        /// </summary>
        private static int indice = 0;
        public CruscottoMobilePageDetail()
        {
            InitializeComponent();
            // The page is its own binding source, so XAML bindings read Item from here.
            BindingContext = this;
            // When nothing has loaded yet, the constructor leaves the list empty. LoadLoader,
            // which is public, then has to be called on the instance to fill it and start loading.
            if (loaded)
                LoadLoader();
        }

        public void LoadLoader()
        {
            if (loaded)
                titolo.Text = "Caricamento completato.";
            else
                titolo.Text = "Caricamento in corso ...";
            // Only these two are added to listone, so the completed title depends on Lotti and
            // Magazzino alone. The other entries are listed but not started here.
            listone.Add(AppManager.Lotti);
            listone.Add(AppManager.Magazzino);
            // The Id strings are what OnItemSelected matches to choose a page. Ids "0" and "2"
            // have no page.
            listdue.Add(new LoadingItem(AppManager.Lotti, true) { Text = "Lotti", Id = "0", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Magazzino, true) { Text = "Magazzino", Id = "1", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Saldi, true) { Text = "Saldi iniziali", Id = "2", Description = "" });
            listdue.Add(new LoadingItem(AppManager.PrimaNota, true) { Text = "Prima Nota", Id = "3", Description = "" });
            listdue.Add(new LoadingItem(AppManager.CodiciIVA, true) { Text = "Codici IVA", Id = "4", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Vettori, true) { Text = "Vettori", Id = "5", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Conti, true) { Text = "Conti", Id = "6", Description = "" });
            listdue.Add(new LoadingItem(AppManager.TerminiPagamento, true) { Text = "Termini di pagamento", Id = "7", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Fornitori, true) { Text = "Fornitori", Id = "8", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Clienti, true) { Text = "Clienti", Id = "9", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Prodotti, true) { Text = "Articoli", Id = "10", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Imballi, true) { Text = "Imballaggi", Id = "11", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Arrivi, true) { Text = "Arrivi", Id = "12", Description = "" });
            listdue.Add(new LoadingItem(AppManager.Pesate, true) { Text = "Pesate", Id = "13", Description = "" });
            listdue.Add(new LoadingItem(AppManager.DDTIngresso, true) { Text = "Documenti di ingresso", Id = "14", Description = "" });
            listdue.Add(new LoadingItem(AppManager.DDTUscita, true) { Text = "Documenti di uscita", Id = "15", Description = "" });


            ItemsListView.ItemsSource = listdue;

            if (!loaded)
                StartLoading();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing SelectedItem at the end raises this event again with null. That call
            // returns here.
            if (!(args.SelectedItem is Item item))
                return;

            // Each Id is checked separately and at most one matches. An Id with no page, such as
            // "0", just falls through to the deselect.
            if (item.Id == "1")
                await Navigation.PushAsync(new MagazzinoTabbedPage());

            if (item.Id == "3")
                await Navigation.PushAsync(new PrimaNotaTabbedPage());

            if (item.Id == "4")
                await Navigation.PushAsync(new CodIVAPage(false));
            if (item.Id == "5")
                await Navigation.PushAsync(new VettoriPage(false));
            if (item.Id == "6")
                await Navigation.PushAsync(new ContiPage(false));
            if (item.Id == "7")
                await Navigation.PushAsync(new TerminiPagamentoPage(false));
            if (item.Id == "8")
                await Navigation.PushAsync(new FornitoriPage(false));
            if (item.Id == "9")
                await Navigation.PushAsync(new ClientiPage(false));
            if (item.Id == "10")
                await Navigation.PushAsync(new ProdottiPage(false));
            if (item.Id == "11")
                await Navigation.PushAsync(new ImballiPage(false));
            if (item.Id == "12")
                await Navigation.PushAsync(new ArriviPage());
            if (item.Id == "13")
                await Navigation.PushAsync(new PesatePage());
            if (item.Id == "14")
                await Navigation.PushAsync(new DocIngressoPage());
            if (item.Id == "15")
                await Navigation.PushAsync(new DocUscitaPage());

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }


        void StartLoading()
        {
            foreach (var ilo in listone)
            {
                // The handler runs on every property change of the collection and counts only when
                // PercentualeLoaded is exactly 1. With the two tracked collections, the title
                // changes once indice reaches 2.
                ilo.PropertyChanged += (sendt, ee) =>
                {
                    if (ilo.PercentualeLoaded == 1)
                    {
                        indice++;
                        if (indice == listone.Count)
                        {
                            loaded = true;
                            titolo.Text = "Caricamento completato!";
                        }
                    }
                };
                // Runs the collection's load command with no parameter. A collection whose command
                // is null is not started.
                ilo.LoadItemsCommand?.Execute(null);
            }
        }

        private async void Magazzino_Clicked(object sender, EventArgs e)
        {
            ZXing.Net.Mobile.Forms.ZXingScannerPage scanPage = null;
            string destdevice = Device.RuntimePlatform;
            // Android and iOS get a camera scanner. Any other platform picks a stock from a list
            // page instead.
            switch (destdevice)
            {
                case Device.Android:
                    scanPage = new ZXingScannerPage();
                    //Gestione risultato scanner
                    scanPage.OnScanResult += (result) => {
                        // Stops scanning so further frames raise no more results while the scanner
                        // page is popped.
                        scanPage.IsScanning = false;
                        // Popping the page and setting the Entry are UI work, so they are posted
                        // to the main thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync();
                            // Setting the text raises Barcode_TextChanged, which looks up the
                            // stock for the scanned code.
                            entry_barcode.Text = result.Text;
                        });
                    };
                    await Navigation.PushAsync(scanPage);
                    break;
                case Device.iOS:
                    scanPage = new ZXingScannerPage();
                    //Gestione risultato scanner
                    scanPage.OnScanResult += (result) => {
                        scanPage.IsScanning = false; ;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync();
                            entry_barcode.Text = result.Text;
                        });
                    };
                    await Navigation.PushAsync(scanPage);
                    break;
                default:
                    // The subscription is made before the list page is pushed so the reply is not
                    // missed. It removes itself on the first message, so each click accepts one
                    // selection.
                    MessagingCenter.Subscribe<MelleZo.Models.Stock>(this, "SelectStock", (stock) =>
                    {
                        MessagingCenter.Unsubscribe<MelleZo.Models.Stock>(this, "SelectStock");
                        // A reply that arrives after this page has left the navigation stack is
                        // ignored.
                        if (!Navigation.NavigationStack.Contains(this))
                            return;

                        if (stock == null)
                            return;
                        // Uses the barcode of the stock's lot, which triggers the same lookup as a
                        // scan.
                        entry_barcode.Text = stock.Lotto.BarCode;
                    });
                    await Navigation.PushAsync(new StockListPage(true));
                    break;
            }
        }

        void Fatto_Clicked(object sender, EventArgs e)
        {
            // With no stock matched to the current barcode, nothing is sent.
            if (Item == null)
                return;
            MessagingCenter.Send<MelleZo.Models.Stock>(Item, "EditStock");
            // Clearing the text raises Barcode_TextChanged with an empty value, so Item is looked
            // up again from that empty code.
            entry_barcode.Text = "";
        }

        void Barcode_TextChanged(object sender, TextChangedEventArgs ee)
        {
            // Every text change, including an empty one, replaces Item with the lookup result. If
            // nothing matches and the result is null, Fatto_Clicked does nothing.
            var stock = AppManager.Magazzino.GetBarcode(ee.NewTextValue);
            Item = stock;
            // Item is an auto-property with no notification of its own, so bindings to it are
            // refreshed by hand here.
            this.OnPropertyChanged(nameof(Item));
        }
    }
}
