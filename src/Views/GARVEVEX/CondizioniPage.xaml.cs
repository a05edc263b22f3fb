/*
 * Shows a document's conditions as one editable text, with conditions separated by carriage
 * returns, and writes the edited text back into Item.Condizioni as a cleaned list. The list is
 * rebuilt on every text change and again before saving or printing. Saving and printing both
 * require a client and at least one service. They store the document through the contracts manager
 * when Item is a Contratto and through the quotes manager otherwise, then either close the page or
 * print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Models.Documenti;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CondizioniPage : ContentPage
    {
        /// <summary>
        /// The document being edited, shared by the constructor and every handler and changed in
        /// place.
        /// </summary>
        public PreventivoServizi Item { get; set; }

        public CondizioniPage(PreventivoServizi preventivo)
        {
            Item = preventivo;
            // Must run before condizioni_list is read, because the XAML load creates that control.
            InitializeComponent();
            StringBuilder msg = new StringBuilder();
            // Each condition is followed by "\r", so ["A","B"] becomes "A\rB\r", and the trailing
            // separator later splits into an empty piece.
            foreach (string item in Item.Condizioni)
                msg.Append(item + "\r");
            this.condizioni_list.Text = msg.ToString();
            this.Title = "Termini";
            this.AddCommonToolbar();
            this.BindingContext = this;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var toolbarItem = sender as ToolbarItem;
            // The handler dispatches on the toolbar item's text, and any text other than these two
            // does nothing.
            if (toolbarItem.Text == "Salva")
            {
                var tmp = condizioni_list.Text.Split('\r');
                Item.Condizioni = new List<string>(tmp);
                // Blank pieces are dropped, so "A\r\rB\r" splits into "A","","B","" and leaves
                // ["A","B"].
                Item.Condizioni.RemoveAll(o => o.Length == 0);
                string err = "";
                // The client is checked first, so only one missing field is reported at a time.
                if (Item.Cliente == null)
                    err = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    err = "Inserire almeno un servizio";
                if (err != "")
                {
                    await DisplayAlert(" Inserimento dati", err, "Ok");
                }
                else
                {
                    // The runtime type of Item decides which store receives it.
                    if (Item is Contratto contratto) AppManager.Contratti.SalvaDocumento(contratto); else
                    AppManager.Preventivi.SalvaDocumento(Item);
                    // The page is closed only after validation passes and the save call returns.
                    await Navigation.PopAsync();
                }
            }
            else if(toolbarItem.Text== "Stampa")
            {
                var tmp = condizioni_list.Text.Split('\r');
                Item.Condizioni = new List<string>(tmp);
                Item.Condizioni.RemoveAll(o => o.Length == 0);
                string err = "";
                if (Item.Cliente == null)
                    err = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    err = "Inserire almeno un servizio";
                if (err != "")
                {
                    await DisplayAlert(" Inserimento dati", err, "Ok");
                }
                else
                {
                    if (Item is Contratto contratto) AppManager.Contratti.SalvaDocumento(contratto); else
                    AppManager.Preventivi.SalvaDocumento(Item);
                    Contatto contatto = null;
                    // The first contact of the client is passed to printing, or null when the
                    // client has none.
                    if (Item.Cliente?.Contatti.Count > 0)
                        contatto = Item.Cliente.Contatti[0];
                    await DependencyService.Get<Services.IStampa>().Stampa(Item, contatto, Parent as Page);
                }
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Routes through the toolbar handler with the save element as sender, so the action
            // taken follows that element's Text.
            ToolbarItem_Clicked(save, null);
        }

        private void condizioni_list_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Updates Item's list as the user types, before any save happens.
            var tmp = condizioni_list.Text.Split('\r');
            Item.Condizioni = new List<string>(tmp);
            Item.Condizioni.RemoveAll(o => o.Length == 0);
        }
    }
}
