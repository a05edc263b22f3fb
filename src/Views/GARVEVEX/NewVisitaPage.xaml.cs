/*
 * Edits a Visita through the page's own Item property, which is also the binding context. A null
 * item is replaced by a new one with a fresh Id, done today and due one year later. On save the
 * item goes out through MessagingCenter as an add or an edit, then the page closes.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    //Visita di una persona: descrizione, data di esecuzione e scadenza
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewVisitaPage : ContentPage
    {
        /// <summary>
        /// True only when the constructor built the item itself; it chooses between AddNewVisita
        /// and EditNewVisita.
        /// </summary>
        bool nuovo;

        public Visita Item { get; set; }

        public NewVisitaPage(Visita item)
        {
            InitializeComponent();

            Item = item;
            if (Item == null)
            {
                Item = new Visita
                {
                    Id = Guid.NewGuid().ToString(),
                    Eseguita = DateTime.Today,
                    Scadenza = DateTime.Today.AddYears(1)
                };
                nuovo = true;
            }
            Title = "Visita";
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            if (nuovo)
                MessagingCenter.Send(Item, "AddNewVisita");
            else
                MessagingCenter.Send(Item, "EditNewVisita");
            await Navigation.PopAsync();
        }
    }
}
