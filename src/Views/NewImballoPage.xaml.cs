/*
 * Edits an Imballo through the page's Item property. A new one gets a fresh Id and, when any VAT
 * code exists, what Duplica returns for the first code in AppManager.CodiciIVA. On the save
 * toolbar item the page checks Codice and then Descrizione, uppercases the code, sends AddImballo
 * or EditImballo, and closes.
 */
using MelleZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    // Scheda di un imballaggio: nuovo o modifica (la lista passa una copia)
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewImballoPage : ContentPage
    {
        /// <summary>
        /// True only for an imballo created by the parameterless constructor.
        /// </summary>
        bool nuovo;

        public Imballo Item { get; set; }

        public NewImballoPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new Imballo { Id = Guid.NewGuid().ToString() };
            // With no VAT codes at all, a new imballo starts without one.
            if (AppManager.CodiciIVA.Items.Count > 0)
                Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
            BindingContext = this;
            Title = "Nuovo imballaggio";
            this.AddCommonToolbar();
        }

        public NewImballoPage(Imballo imballo)
        {
            InitializeComponent();
            Item = imballo;
            BindingContext = this;
            Title = "Modifica imballaggio";
            this.AddCommonToolbar();
        }

        /// <summary>
        /// The codes of all VAT codes, rebuilt on each read, for binding.
        /// </summary>
        public List<string> NomiIVA => AppManager.CodiciIVA.Items.Select(b => b.Codice).ToList();

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Only the item named save acts here; any other toolbar item wired to this handler
            // does nothing.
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
                // Uppercased after validation, e.g. cart1 is stored as CART1.
                Item.Codice = Item.Codice.ToUpper();
                if (nuovo) MessagingCenter.Send(Item, "AddImballo");
                else MessagingCenter.Send(Item, "EditImballo");
                await Navigation.PopAsync();
            }
        }
    }
}
