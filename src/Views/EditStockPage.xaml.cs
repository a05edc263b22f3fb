/*
 * Edits an existing lot found by barcode. Each barcode change replaces Item with the lot that
 * AppManager.Lotti returns for it. Product and packaging codes, typed in or picked on a list page,
 * fill in the lot's fields through SetProdotto and SetImballo. The save toolbar items publish the
 * lot on MessagingCenter as "EditLotto", and any other toolbar item prints it. The page is its own
 * BindingContext, so every change ends with OnPropertyChanged(nameof(Item)) to refresh the
 * bindings.
 */
using System;
using System.Linq;
using MelleZo.Models;
using MelleZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditStockPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Plain auto-property with no change notification, so every method that replaces or edits
        /// it raises PropertyChanged itself.
        /// </summary>
        public Lotto Item { get; set; }

        public EditStockPage()
        {
            InitializeComponent();
            Title = "Modifica lotto";
            BindingContext = this;
            this.AddCommonToolbar();
        }

        public EditStockPage(string barcode)
        {
            InitializeComponent();
            Title = "Modifica lotto";
            BindingContext = this;
            this.AddCommonToolbar();
            // Runs after InitializeComponent, because entry_barcode only exists once the XAML has
            // loaded.
            entry_barcode.Text = barcode;
        }

        private void Barcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            var select = AppManager.Lotti.GetBarcode(e.NewTextValue);
            Item = select;
            // Needed because the Item setter raises no notification, so bound fields would
            // otherwise keep showing the previous lot.
            OnPropertyChanged(nameof(Item));
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Both salva and zino save the lot; any other toolbar item prints.
            if (sender == salva || sender == zino)
            {
                if (Item != null)
                {
                    // The lot is sent with its price reset to the suggested price, so any other
                    // price on it is overwritten.
                    Item.Prezzo = Item.PrezzoConsigliato;
                    MessagingCenter.Send(Item, "EditLotto");
                }
                // Runs even when no lot was found, so the entry is always emptied for the next
                // scan.
                entry_barcode.Text = "";
            }
            else
            {
                // Parent is cast with as, so a parent that is not a Page is passed as null.
                await DependencyService.Get<IStampa>().Stampa(Item, Parent as Page, 1);
            }
        }

        private async void Articolo_Clicked(object sender, EventArgs e)
        {
            // The subscription is made before the list page is pushed, so a selection sent from
            // that page reaches this handler.
            MessagingCenter.Subscribe<Prodotto>(this, "SelectProdotto", (select) =>
            {
                // The handler removes itself, so each selection is handled only once.
                MessagingCenter.Unsubscribe<Prodotto>(this, "SelectProdotto");

                // Ignores selections that arrive after this page has left the navigation stack.
                if (!Navigation.NavigationStack.Contains(this)) return;

                if (select != null && Item != null)
                    SetProdotto(select);
            });

            await Navigation.PushAsync(new ProdottiPage(true));
        }

        private async void Imballo_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", (select) =>
            {
                MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");

                if (!Navigation.NavigationStack.Contains(this)) return;

                if (select != null && Item != null)
                {
                    SetImballo(select);
                }
            });

            await Navigation.PushAsync(new ImballiPage(true));
        }

        private void entry_articolo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Item == null) return;

            var code = e.NewTextValue ?? "";
            // The typed code is upper-cased before the exact match. Empty or unknown text finds
            // nothing, so SetProdotto(null) clears the product fields and turns the entry red.
            var select = AppManager.Prodotti.Items.FirstOrDefault(o => o.Codice == code.ToUpper());
            SetProdotto(select);
        }

        private void entry_imballo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Item == null) return;

            var code = e.NewTextValue ?? "";
            // Same lookup as for products; no match clears the packaging and sets Tara to 0.
            var select = AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == code.ToUpper());
            SetImballo(select);
        }

        private void SetImballo(Imballo select)
        {
            if (select == null)
            {
                Item.IdImballo = null;
                Item.DescrizioneImballo = null;
                Item.Tara = 0;
                entry_imballo.TextColor = Color.Red;
            }
            else
            {
                Item.IdImballo = select.Id;
                Item.CodiceImballo = select.Codice;
                Item.DescrizioneImballo = select.Descrizione;
                Item.Tara = select.Tara;
                entry_imballo.TextColor = Color.Green;
            }

            OnPropertyChanged(nameof(Item));
        }

        private void SetProdotto(Prodotto select)
        {
            if (select == null)
            {
                Item.DescArticolo = null;
                Item.IdArticolo = null;
                Item.CodiceIVA = null;
                Item.Descrizione = null;
                entry_articolo.TextColor = Color.Red;

            }
            else
            {

                // controllo se esiste già un lotto del prodotto in questione
                if (!string.IsNullOrEmpty(Item?.IdFornitore))
                {
                    // If the supplier already has a lot of this product, its pricing, packaging
                    // and origin values are copied onto this lot.
                    var lotto = AppManager.Arrivi.GetLastLotto(Item.IdFornitore, select.Codice);
                    if (lotto != null)
                    {
                        Item.Calibro = lotto.Calibro;
                        Item.CodiceImballo = lotto.CodiceImballo;
                        Item.DescrizioneImballo = lotto.DescrizioneImballo;
                        Item.Costo = lotto.Costo;
                        Item.IdImballo = lotto.IdImballo;
                        Item.Prezzo = lotto.Prezzo;
                        Item.Categoria = lotto.Categoria;
                        Item.Origine = lotto.Origine;
                        Item.PrezzoConsigliato = lotto.PrezzoConsigliato;
                        Item.Provenienza = lotto.Provenienza;
                        Item.Tara = lotto.Tara;
                        Item.Varieta = lotto.Varieta;

                        // The previous lot's shelf life is kept. For example, a lot created on the
                        // 1st that expires on the 8th gives 7 days, so a lot created on the 10th
                        // expires on the 17th.
                        var tempoScadenzaOriginario = lotto.DataScadenza - lotto.DataCreazione;
                        Item.DataScadenza = Item.DataCreazione.AddDays(tempoScadenzaOriginario.TotalDays);
                    }
                    else
                        Item.DataScadenza = Item.DataCreazione.AddDays((double)select.GiorniScadenza);
                } else
                    Item.DataScadenza = Item.DataCreazione.AddDays((double)select.GiorniScadenza);

                // Product identity is set last, whichever branch set the expiry.
                Item.CodiceArticolo = select.Codice;
                Item.DescArticolo = select.Descrizione;
                Item.IdArticolo = select.Id;
                Item.CodiceIVA = select.CodiceIVA;
                Item.Descrizione = select.Descrizione;
                entry_articolo.TextColor = Color.Green;
            }

            OnPropertyChanged(nameof(Item));
        }

        public void CleanUp()
        {
            // Removes subscriptions left over when a list page is closed without a selection.
            MessagingCenter.Unsubscribe<Prodotto>(this, "SelectProdotto");
            MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
        }
    }
}
