/*
 * Create or edit page for an Ente, bound to itself with the common toolbar. Saving sends AddEnte
 * for a new entity or EditEnte otherwise, raises Salva and closes the page.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    //Nuovo ente o modifica di un ente (EntiPage)
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewEntePage : ContentPage
    {
        public Ente Item { get; set; }
        /// <summary>
        /// Set only by the parameterless constructor; when editing it stays false, which selects
        /// EditEnte.
        /// </summary>
        bool nuovo;

        public event EventHandler<Ente> Salva;

        public NewEntePage()
        {
            InitializeComponent();
            nuovo = true;
            // A new entity gets its GUID id before editing starts.
            Item = new Ente { Id = Guid.NewGuid().ToString() };
            BindingContext = this;
            Title = "Nuovo";
            this.AddCommonToolbar();
        }

        public NewEntePage(Ente ente)
        {
            InitializeComponent();
            Item = ente;
            BindingContext = this;
            Title = "Modifica";
            this.AddCommonToolbar();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (nuovo) MessagingCenter.Send(Item, "AddEnte");
            else MessagingCenter.Send(Item, "EditEnte");
            Salva?.Invoke(this, Item);
            await Navigation.PopAsync();
        }
    }
}
