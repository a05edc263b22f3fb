/*
 * Creates or edits a Servizio and publishes it on save. The new-item constructor assigns a fresh
 * id, the next code and a default VAT code. The edit constructor loads an existing item and writes
 * its activities into a text field. The save handler parses that text back into the list,
 * validates the item, normalizes its code and VAT code, sends an add or edit message and closes
 * the page.
 */
using MelleZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewServizioPage : ContentPage
    {
        bool nuovo;
        public Servizio Item { get; set; }
        public NewServizioPage()
        {
            InitializeComponent();

            nuovo = true;

            Item = new Servizio() {Id = Guid.NewGuid().ToString(),UM="n.",Quanto=1, Codice = AppManager.Servizi.GetNextCodice(), Descrizione ="" };
            // Default VAT lookup: under Forfettario, the code matching "esente" ignoring case,
            // otherwise the code "22". If neither is found, a duplicate of the first listed code
            // is used. With an empty list, CodiceIVA stays unset here and is filled on save.
            if (AppManager.CodiciIVA.Items.Count > 0)
            {
                if (AppManager.Forfettario)
                {
                    CodiceIVA iva = AppManager.CodiciIVA.Items.FirstOrDefault(o => o.Codice.ToLower() == "esente");
                    if (iva != null) Item.CodiceIVA = iva;
                    else Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
                }
                else
                {
                    CodiceIVA iva = AppManager.CodiciIVA.Items.FirstOrDefault(o => o.Codice.ToLower() == "22");
                    if (iva != null) Item.CodiceIVA = iva;
                    else Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
                }
            }

            BindingContext = this;
            Title = "Nuovo servizio";
            this.AddCommonToolbar();
        }

        public NewServizioPage(Servizio servizio)
        {
            InitializeComponent();

            Item = servizio;
            StringBuilder sb = new StringBuilder();
            // Each activity is followed by a carriage return, so activities a and b become a\rb\r;
            // the save handler splits on the same character.
            foreach(var a in Item.Attivita)
            {
                sb.Append(a + "\r");
            }
            attivita_list.Text = sb.ToString();
            BindingContext = this;
            Title = "Modifica servizio";
            this.AddCommonToolbar();
        }

        public List<string> NomiIVA
        {
            get
            {
                // Rebuilt from the current VAT list on every read.
                return AppManager.CodiciIVA.Items.Select(b => b.Codice).ToList();
            }
        }

       
        public List<string> Codici
        {
            get
            {
                // A new list of these fixed codes is built on each read.
                string[] codici = { "TRASPORTO", "BOLLETTE", "MEDIAZIONE","MULTA","MANUTENZIONE","COLLABORATORI","SPESE-VARIE-INTERNE","DIFFERITE","VARIE", "IMBALLI", "COSTI AGGIUNTIVI" };

                return new List<string>(codici);
            }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var item = sender as ToolbarItem;
            // The sender is matched by its text, not by reference, so Button_Clicked reaches this
            // branch only while the save item's Text is Salva.
            if (item.Text == "Salva")
            {
                if (string.IsNullOrEmpty(attivita_list.Text)) Item.Attivita = new List<string>();
                else
                {
                    string[] temp = attivita_list.Text.Split('\r');
                    Item.Attivita.Clear();
                    Item.Attivita.AddRange(temp);
                    // Splitting a\rb\r gives a, b and an empty entry, and empty entries are
                    // removed here.
                    Item.Attivita.RemoveAll(o => o.Length == 0);
                }

                string error = "";
                Item.UM = "n.";
                // The checks stop at the first failure, in the order description, quantity, price,
                // so only one message is shown.
                if (string.IsNullOrEmpty(Item.Descrizione))
                    error = "Inserire la descrizione del servizio";
                else if (Item.Quanto<=0) error = "Inserire la quantità.";
                else if(Item.Prezzo<=0) error = "Inserire il prezzo.";

                if (error != "")
                {
                    await DisplayAlert(" Inserimento dati", error, "Ok");
                    return;
                }

                if (!string.IsNullOrEmpty(Item.Codice)) Item.Codice = Item.Codice.ToUpper();
                // An edited item may reach this point without a VAT code. The same fallback
                // applies, "22" first and then a duplicate of the first code, and the code stays
                // null if none exist.
                if (Item.CodiceIVA == null)
                {
                    CodiceIVA iva = AppManager.CodiciIVA.Items.FirstOrDefault(o => o.Codice.ToLower() == "22");
                    if (iva != null) Item.CodiceIVA = iva;
                    else if (AppManager.CodiciIVA.Items.Count > 0) Item.CodiceIVA = AppManager.CodiciIVA.Duplica(AppManager.CodiciIVA.Items[0]);
                }

                if (nuovo) MessagingCenter.Send(Item, "AddServizio");
                else MessagingCenter.Send(Item, "EditServizio");

                await Navigation.PopAsync();
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            ToolbarItem_Clicked(save,null);
        }
    }
}
