/*
 * Edits a Conto through the page's Item property. A new one gets a fresh Id and today as
 * DataSaldo; an existing one is edited in place. Saving checks Codice and then Descrizione, sends
 * AddConto or EditConto, and closes the page.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    //Nuovo conto o modifica di uno esistente
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewContoPage : ContentPage
    {
        /// <summary>
        /// True only for a conto created by the parameterless constructor.
        /// </summary>
        bool nuovo;
        public Conto Item { get; set; }

        public NewContoPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new Conto { Id = Guid.NewGuid().ToString(), DataSaldo = DateTime.Today };
            BindingContext = this;
            Title = "Nuovo conto";
            this.AddCommonToolbar();
        }

        public NewContoPage(Conto conto)
        {
            InitializeComponent();
            Item = conto;
            BindingContext = this;
            Title = "Modifica conto";
            this.AddCommonToolbar();
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            string msg = "";
            // Only one message is shown; when both fields are empty the code is asked for first.
            if (String.IsNullOrEmpty(Item.Codice)) msg = "Inserire il codice.";
            else if (String.IsNullOrEmpty(Item.Descrizione)) msg = "Inserire la descrizione";
            if (msg != "")
            {
                await DisplayAlert(" Inserimento dati", msg, "Ok");
                return;
            }
            if (nuovo) MessagingCenter.Send(Item, "AddConto");
            else MessagingCenter.Send(Item, "EditConto");
            await Navigation.PopAsync();
        }
    }
}
