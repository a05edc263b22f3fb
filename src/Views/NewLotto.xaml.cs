/*
 * A page for creating a new Lotto or editing an existing one, with the page itself as the binding
 * context so the XAML binds through Item. Product and packaging come either from codes typed into
 * entries or from selection pages pushed on the navigation stack, whose choices arrive back
 * through MessagingCenter. Both paths end in SetProdotto or SetImballo, which copy fields into
 * Item and refresh the bindings. Confirming validates Item, broadcasts it as "CaricaLotto", raises
 * RefreshLotto and pops the page. The subscriptions stay active until CleanUp runs or a message
 * arrives after the page has left the navigation stack.
 */
using MelleZo.Models;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewLotto : ContentPage, ICleanUp
    {
        /// <summary>
        /// When not empty, choosing a product also copies the details of this supplier's last lot
        /// for that product code.
        /// </summary>
        private string _idfornitore;

        public Lotto Item { get; set; }
        /// <summary>
        /// Raised with the confirmed Item, after the "CaricaLotto" message and before the page is
        /// popped.
        /// </summary>
        public event EventHandler<Lotto> RefreshLotto;
        public NewLotto( string idfornitore=null)
        {
            InitializeComponent();

            // The expiry defaults to three days after creation; choosing a product later
            // recomputes it from the product's own shelf days.
            Item = new Lotto
            {
                Id = Guid.NewGuid().ToString(),
                DataCreazione = DateTime.Now,
                DataScadenza = DateTime.Now.AddDays(3)
            };

            // Not awaited, so the constructor goes on while the next id is fetched; Id, LottoCode
            // and BarCode are overwritten when that call completes.
            Button_Clicked(null, null);

            BindingContext = this;
            Title = "Nuovo";
            this.AddCommonToolbar();
            AddHandler();

            // The new-code button is usable only while NumCode is 0.
            new_code.IsEnabled = (Item.NumCode == 0);
            _idfornitore = idfornitore;
        }

        public NewLotto(Lotto lotto, string idfornitore = null)
        {
            InitializeComponent();

            // Item is the lotto passed in, so every edit made on this page lands on that object.
            Item = lotto;
            BindingContext = this;
            Title = "Modifica";
            this.AddCommonToolbar();
            AddHandler();

            new_code.IsEnabled = (Item.NumCode == 0);
            _idfornitore = idfornitore;
        }

        private void AddHandler()
        {
            // Each handler first checks that this page is still on the navigation stack; once it
            // has been popped, all three subscriptions are removed and the message is ignored.
            MessagingCenter.Subscribe<Prodotto>(this, "SelectProdotto", (select) =>
            {
                if (!(Navigation.NavigationStack.Contains(this))) { RemoveHandler(); return; }

                if (select != null) SetProdotto(select);
            });

            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", (select) =>
            {
                if (!(Navigation.NavigationStack.Contains(this))) { RemoveHandler(); return; }

                if (select != null)
                {
                    SetImballo(select);
                }
            });

            MessagingCenter.Subscribe<Lotto>(this, "PostAddLotto", (select) =>
            {
                if (!(Navigation.NavigationStack.Contains(this))) { RemoveHandler(); return; }

                if (select != null)
                {
                    // An existing barcode is kept; it is filled from the message's Codice only
                    // when empty.
                    if (string.IsNullOrEmpty(Item.BarCode)) Item.BarCode = select.Codice;
                    Item.NumCode = select.NumCode;
                    new_code.IsEnabled = (Item.NumCode == 0);
                }
            });
        }

        /// <summary>
        /// A null selection clears the id, description and tare but leaves CodiceImballo as it is,
        /// and shows the entry in red.
        /// </summary>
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
            // Raising a change for "Item" makes every binding that goes through Item read its
            // values again.
            OnPropertyChanged("Item");
        }

        /// <summary>
        /// A null selection clears the product fields but leaves CodiceArticolo as it is, and shows
        /// the entry in red.
        /// </summary>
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
                // The copy from the last lot comes first, so the product fields set below take
                // precedence over it.
                if (!string.IsNullOrEmpty(_idfornitore))
                {
                    Lotto ulotto = AppManager.Arrivi.GetLastLotto(_idfornitore, select.Codice);
                    if (ulotto != null)
                    {
                        Item.Calibro = ulotto.Calibro;
                        Item.CodiceImballo = ulotto.CodiceImballo;
                        Item.DescrizioneImballo = ulotto.DescrizioneImballo;
                        Item.Costo = ulotto.Costo;
                        Item.IdImballo = ulotto.IdImballo;
                        Item.Prezzo = ulotto.Prezzo;
                        Item.Categoria = ulotto.Categoria;
                        Item.Origine = ulotto.Origine;
                        Item.PrezzoConsigliato = ulotto.PrezzoConsigliato;
                        Item.Provenienza = ulotto.Provenienza;
                        Item.Tara = ulotto.Tara;
                        Item.Varieta = ulotto.Varieta;
                    }
                }


                // For example, creation on the 1st with GiorniScadenza 5 gives an expiry on the
                // 6th; this replaces both the three-day default and nothing copied, since expiry
                // is not among the copied fields.
                Item.DataScadenza = Item.DataCreazione.AddDays((double)select.GiorniScadenza);
                Item.CodiceArticolo = select.Codice;
                Item.DescArticolo = select.Descrizione;
                Item.IdArticolo = select.Id;
                Item.CodiceIVA = select.CodiceIVA;
                Item.Descrizione = select.Descrizione;
                entry_articolo.TextColor = Color.Green;

            }
            OnPropertyChanged("Item");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);


            // Below 800 units of width the two groups stack vertically; otherwise they sit side by
            // side.
            if (width < 800)
                laychange.Orientation = StackOrientation.Vertical;
            else
                laychange.Orientation = StackOrientation.Horizontal;
        }

        private void RemoveHandler()
        {
            MessagingCenter.Unsubscribe<Prodotto>(this, "SelectProdotto");
            MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
            MessagingCenter.Unsubscribe<Lotto>(this, "PostAddLotto");
        }

        async private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            string errore = "";
            if (sender == assegna)
            {
                // Only the first failing check is reported, in this order: product, cost, then
                // packages.
                if (String.IsNullOrEmpty(Item.IdArticolo)) errore = "Inserire il prodotto";
                else if (Item.Costo == 0) errore = "Inserire un costo > 0 per il lotto";
                else if (Item.Colli == 0) errore = "Inserire il numero di colli";

                if (errore != "")
                {
                    await DisplayAlert("Inserimento dati", errore, "Ok"); return;
                }
                // The selling price is always reset to the suggested price at confirmation.
                Item.Prezzo = Item.PrezzoConsigliato;

                MessagingCenter.Send(Item, "CaricaLotto");
                RefreshLotto?.Invoke(this, Item);
                await Navigation.PopAsync();
            }
            else if (sender == stampa)
            {
                // Prints one label per package, using Colli converted to int.
                await DependencyService.Get<Services.IStampa>().Stampa(Item, Parent as Page, (int)Item.Colli);
            }
        }

        private async void Articolo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProdottiPage(true));
        }

        private async void Imballo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ImballiPage(true));
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Asks for the next id within the creation year; the returned NumCode becomes
            // LottoCode, and BarCode is then taken from Item.Codice.
            Item id = await AppManager.Lotti.CreaNextId(Item.DataCreazione.Year);
            Item.Id = id.Id;
            Item.LottoCode = id.NumCode;
            Item.BarCode = Item.Codice;
        }

        private async void etiquette_Clicked(object sender, EventArgs e)
        {
            await DependencyService.Get<Services.IStampa>().Stampa(Item, Parent as Page, Item.Colli);
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            // Goes through the same validation as the confirm toolbar item.
            ToolbarItem_Clicked(assegna, null);
        }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            ToolbarItem_Clicked(stampa, null);
        }

        private void entry_articolo_TextChanged(object sender, TextChangedEventArgs e)
        {
            string code = e.NewTextValue ?? "";
            // The typed text is upper-cased and must equal a product code exactly, so "ab1"
            // matches "AB1"; empty or unmatched text gives null, which clears the product.
            Prodotto select = AppManager.Prodotti.Items.FirstOrDefault(o => o.Codice == (code.ToUpper()));
            SetProdotto(select);
        }

        private void entry_imballo_TextChanged(object sender, TextChangedEventArgs e)
        {
            string code = e.NewTextValue ?? "";
            // The same exact, upper-cased match, here against the packaging codes.
            Imballo select = AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == (code.ToUpper()));
            SetImballo(select);
        }

        /// <summary>
        /// Removes the three MessagingCenter subscriptions made by AddHandler.
        /// </summary>
        public void CleanUp()
        {
            RemoveHandler();
        }
    }
}
