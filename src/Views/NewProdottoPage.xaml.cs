/*
 * Edits a Prodotto through the page's Item property. A new one gets a fresh Id and, if any VAT
 * code exists, what Duplica returns for the first one in AppManager.CodiciIVA. Saving checks
 * Codice and then Descrizione, uppercases the code, sends AddProdotto or EditProdotto, and pops
 * the page.
 */
using MelleZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    // Scheda di un prodotto: nuovo o modifica (la lista passa una copia)
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProdottoPage : ContentPage
    {
        /// <summary>
        /// True only for a prodotto created by the parameterless constructor.
        /// </summary>
        bool nuovo;

        public Prodotto Item { get; set; }

        public NewProdottoPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new Prodotto { Id = Guid.NewGuid().ToString() };
            // When no VAT code exists, the new prodotto's CodiceIVA is left unset.
            if (AppManager.CodiciIVA.Items.Count > 0)
                Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
            BindingContext = this;
            Title = "Nuovo prodotto";
            this.AddCommonToolbar();
        }

        public NewProdottoPage(Prodotto prodotto)
        {
            InitializeComponent();
            Item = prodotto;
            BindingContext = this;
            Title = "Modifica prodotto";
            this.AddCommonToolbar();
        }

        /// <summary>
        /// The codes of all VAT codes, rebuilt each time the binding reads it.
        /// </summary>
        public List<string> NomiIVA => AppManager.CodiciIVA.Items.Select(b => b.Codice).ToList();

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The handler responds only to the toolbar item named save.
            if (sender == save)
            {
                string msg = "";
                if (String.IsNullOrEmpty(Item.Codice)) msg = "Inserire il codice.";
                else if (String.IsNullOrEmpty(Item.Descrizione)) msg = "Inserire la descrizione";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                // The code is uppercased only after it has passed the check, e.g. abc12 becomes
                // ABC12.
                Item.Codice = Item.Codice.ToUpper();
                if (nuovo) MessagingCenter.Send(Item, "AddProdotto");
                else MessagingCenter.Send(Item, "EditProdotto");
                await Navigation.PopAsync();
            }
        }
    }
}
