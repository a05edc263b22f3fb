/*
 * Edits a CodiceIVA through the page's Item property. The parameterless constructor creates one
 * with a fresh Id; the other edits the given instance in place. Saving requires Codice and then
 * Descrizione, sends the item as AddCodIva or EditCodIva, and closes the page.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    //Nuovo codice IVA o modifica di uno esistente
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCodiceIvaPage : ContentPage
    {
        /// <summary>
        /// Set only by the parameterless constructor; it chooses between the add and edit messages.
        /// </summary>
        bool nuovo;
        public CodiceIVA Item { get; set; }

        public NewCodiceIvaPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new CodiceIVA { Id = Guid.NewGuid().ToString() };
            BindingContext = this;
            Title = "Nuovo codice IVA";
            this.AddCommonToolbar();
        }

        public NewCodiceIvaPage(CodiceIVA codice)
        {
            InitializeComponent();
            Item = codice;
            BindingContext = this;
            Title = "Modifica codice IVA";
            this.AddCommonToolbar();
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            string msg = "";
            // Only the first missing field is reported, Codice before Descrizione.
            if (String.IsNullOrEmpty(Item.Codice)) msg = "Inserire il codice.";
            else if (String.IsNullOrEmpty(Item.Descrizione)) msg = "Inserire la descrizione";
            if (msg != "")
            {
                await DisplayAlert(" Inserimento dati", msg, "Ok");
                return;
            }
            // Nothing is saved here; whoever subscribes to these messages stores the item.
            if (nuovo) MessagingCenter.Send(Item, "AddCodIva");
            else MessagingCenter.Send(Item, "EditCodIva");
            await Navigation.PopAsync();
        }
    }
}
