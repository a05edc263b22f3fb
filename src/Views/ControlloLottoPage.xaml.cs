/*
 * Shows the stock item matching a lot barcode. The barcode comes from the camera scanner on
 * Android and iOS, or from a stock list page on other platforms through the "SelectStock" message.
 * Writing the barcode into the entry raises Barcode_TextChanged, which looks the item up and
 * notifies the bindings.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using MelleZo.Models;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlloLottoPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Set only by Barcode_TextChanged, which raises the change notification by hand because
        /// this plain property does not raise it itself.
        /// </summary>
        public Stock Item { get; set; }

        public ControlloLottoPage()
        {
            InitializeComponent();

            // The page is its own binding source, so XAML bindings to Item resolve against this
            // instance.
            BindingContext = this;
        }

        private async void Magazzino_Clicked(object sender, EventArgs e)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:                    
                    var scanPage = new ZXingScannerPage();

                    scanPage.OnScanResult += (result) =>
                    {
                        // Stop analysis until we navigate away so we don't keep reading barcodes
                        scanPage.IsScanning = false;

                        // Popping the scanner and updating the entry are UI work, so both run on
                        // the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();

                            // Setting the text raises Barcode_TextChanged, which performs the
                            // lookup.
                            entry_barcode.Text = result.Text;
                        }); ;
                    };

                    await Navigation.PushAsync(scanPage);
                    break;

                default:
                    // The subscription is made before the list page is pushed so that the
                    // selection is not missed, and the handler unsubscribes on the first message,
                    // so it runs only once.
                    MessagingCenter.Subscribe<Stock>(this, "SelectStock", (stock) =>
                    {
                        MessagingCenter.Unsubscribe<Stock>(this, "SelectStock");

                        // Se non sei in questa pagina annulla tutto.
                        if (!Navigation.NavigationStack.Contains(this)) return;

                        // Se non hai selezionato nulla annulla tutto.
                        if (stock == null) return;

                        entry_barcode.Text = stock.Lotto.BarCode;
                    });

                    await Navigation.PushAsync(new StockListPage(true));
                    break;
            }
        }

        private void Barcode_TextChanged(object sender, TextChangedEventArgs ee)
        {
            // Empty or cleared text keeps the previous Item rather than resetting it.
            if (!string.IsNullOrEmpty(ee.NewTextValue))
            {
                var item = AppManager.Magazzino.GetFirstBarcode(ee.NewTextValue);

                Item = item;
                OnPropertyChanged("Item");
            }
        }

        public void CleanUp()
        {
            // Drops a list subscription that is still pending if the page closes before any
            // selection arrives.
            MessagingCenter.Unsubscribe<Stock>(this, "SelectStock");
        }
    }
}
