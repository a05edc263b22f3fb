/*
 * Page for creating or editing a ProdottoBW, bound to itself so the XAML edits Item directly. The
 * parameterless constructor builds a new item with defaults and a VAT code. The other constructor
 * wraps an existing item and leaves nuovo false. Saving validates Item, publishes it through
 * MessagingCenter under an add or edit message, raises Salva and pops the page.
 */
using MelleZo.Models;
using MelleZo.Models.BW;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewArticoloBWPage : ContentPage
    {
        /// <summary>
        /// Chooses which message is sent on save; only the parameterless constructor sets it true.
        /// </summary>
        private bool nuovo;

        public ProdottoBW Item { get; set; }

        public event EventHandler<ProdottoBW> Salva;

        public NewArticoloBWPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new ProdottoBW()
            {
                Id = Guid.NewGuid().ToString(),
                UM = "n.",
                Quanto = 1,
                DataCreazione = DateTime.Now,
            };
            // With no codes loaded, CodiceIVA stays unset. When Forfettario is true, a code equal
            // to "esente" in any letter case is used as is; otherwise, or if none matches, a
            // duplicate of the first code is assigned.
            if (AppManager.CodiciIVA.Items.Count > 0)
            {
                if (AppManager.Forfettario)
                {
                    CodiceIVA iva = AppManager.CodiciIVA.Items.FirstOrDefault(o => o.Codice.ToLower() == "esente");
                    if (iva != null)
                        Item.CodiceIVA = iva;
                    else
                        Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
                }
                else
                    Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
            }
            BindingContext = this;
            Title = "Nuovo prodotto";
            this.AddCommonToolbar();
        }

        public NewArticoloBWPage(ProdottoBW servizio)
        {
            InitializeComponent();
            this.Item = servizio;
            BindingContext = this;
            Title = "Modifica prodotto";
            this.AddCommonToolbar();
        }


        /// <summary>
        /// Code list for binding, rebuilt from AppManager on every read.
        /// </summary>
        public List<string> NomiIVA { get { return AppManager.CodiciIVA.Items.Select(b => b.Codice).ToList(); } }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var ToolbarItem = sender as ToolbarItem;

            if (ToolbarItem.Text == "Salva")
            {
                string txt = "";
                // UM is forced back to "n." even for edited items.
                Item.UM = "n.";

                // Checks run in order and only the first failure is shown; e.g. an empty
                // description with a zero price reports only the description.
                if (String.IsNullOrEmpty(Item.Descrizione)) txt = "Inserire la descrizione del prodotto";
                else
                if (Item.Quanto <= 0) txt = "Inserire la quantità.";
                else
                if (Item.Prezzo <= 0) txt = "Inserire il prezzo.";

                if (txt != "")
                {
                    await DisplayAlert(" Inserimento dati", txt, "Ok");
                    return;
                }

                if (!String.IsNullOrEmpty(Item.Codice)) Item.Codice = Item.Codice.ToUpper();

                // Subscribers get the message before Salva fires and before the page is popped.
                if (nuovo) MessagingCenter.Send(Item, "AddProdottoBW");
                else MessagingCenter.Send(Item, "EditProdottoBW");
                Salva?.Invoke(this, Item);
                await Navigation.PopAsync();
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Routes through the toolbar handler with the save item, so it acts only if that
            // item's Text is "Salva".
            ToolbarItem_Clicked(save, null);
        }
    }
}
