/*
 * A page for picking a lot by barcode, editing its price, weight and package count, and handing
 * back an edited copy. Barcode text is typed, scanned on Android or iOS, or chosen from a stock
 * list, and is looked up through AppManager.Magazzino to replace Item. Fatto clones Item with the
 * edited values, raises OnReturn and closes the page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LottoResoPage : ContentPage
    {
        public Models.Lotto Item { get; set; }
        public event EventHandler<Models.Lotto> OnReturn;

        public LottoResoPage()
        {
            InitializeComponent();
            // The page is its own binding context, so the XAML binds straight to Item, Prezzo,
            // Peso and Colli.
            BindingContext = this;
            this.AddCommonToolbar();
        }

        public LottoResoPage(Models.Lotto item)
        {
            InitializeComponent();
            Item = item;
            // The editable fields start from the passed lot, and Peso takes its QuantoDisponibile.
            Prezzo = item.Prezzo;
            Peso = item.QuantoDisponibile;
            Colli = item.Colli;
            BindingContext = this;
            this.AddCommonToolbar();
        }

        private async void Magazzino_Clicked(object sender, EventArgs e)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:
                    var scanPage = new ZXingScannerPage();
                    scanPage.OnScanResult += (ZXing.Result result) => {
                        scanPage.IsScanning = false;

                        // Popping and setting the entry run on the main thread, and setting Text
                        // triggers Barcode_TextChanged.
                        Device.BeginInvokeOnMainThread(() => {
                            Navigation.PopAsync();
                            entry_barcode.Text = result.Text;
                        });
                    };
                    await Navigation.PushAsync(scanPage);

                    break;
                default:
                    // The handler unsubscribes on its first message, then ignores it if this page
                    // has left the navigation stack or the stock is null.
                    MessagingCenter.Subscribe<Models.Stock>(this, "SelectStock", (Models.Stock stock) =>
                    {
                        MessagingCenter.Unsubscribe<Models.Stock>(this, "SelectStock");
                        if (!Navigation.NavigationStack.Contains(this)) return;
                        if (stock == null) return;
                        entry_barcode.Text = stock.Lotto.BarCode;
                    }, null);
                    await Navigation.PushAsync(new StockListPage(true));
                    break;
            }
        }

        public decimal Prezzo { get; set; }
        public int Colli { get; set; }
        public decimal Peso { get; set; }

        private async void Fatto_Clicked(object sender, EventArgs e)
        {
            if (Item != null)
            {
                // The clone leaves Item untouched. With no Item, nothing is returned and the page
                // stays open.
                var lotto = Serializzatore<Models.Lotto>.BinaryClone(Item);
                lotto.QuantoDisponibile = Peso;
                lotto.Colli = Colli;
                lotto.Prezzo = Prezzo;

                OnReturn?.Invoke(this, lotto);
                await Navigation.PopAsync();
            }
        }

        private void Barcode_TextChanged(object sender, TextChangedEventArgs ee)
        {
            // Every text change looks the barcode up again, and no match clears Item. Item's
            // setter raises no notification, hence the explicit call below.
            var stock = AppManager.Magazzino.GetAllBarcode(ee.NewTextValue);
            if (stock == null) Item = null;
            else Item = stock.Lotto;
            OnPropertyChanged(nameof(Item));
        }
    }
}
