/*
 * Edits a shipping address bound to the page itself and, on save, broadcasts it through
 * MessagingCenter as an addition or an edit before popping back. The constructor chosen sets the
 * mode. The parameterless and customer constructors create a fresh item with a new Guid id and set
 * nuovo. The address constructor edits the given object in place. The province picker is kept in
 * step with Item.Provincia when the page opens and when customer data is copied, and is read back
 * on save; a location lookup fills Item.Posizione.
 */
using FatturaElettronica.Tabelle;
using MelleZo.Models;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewIndirizzoPage : ContentPage
    {
        /// <summary>
        /// True only when a creation constructor ran; the editing constructor leaves it false, so
        /// save sends "EditIndirizzo" instead of "AddIndirizzo".
        /// </summary>
        bool nuovo;
        public Models.IndirizzoSpedizione Item { get; set; }
        
        public NewIndirizzoPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new IndirizzoSpedizione { Id = Guid.NewGuid().ToString() };
            BindingContext = this;
            Title = "Nuovo";
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Set only by the customer constructor; when non-null, the toolbar item other than save
        /// copies this customer's address fields into Item.
        /// </summary>
        Cliente _cliente;

        public NewIndirizzoPage(Cliente cliente)
        {
            InitializeComponent();
            nuovo = true;
            Item = new IndirizzoSpedizione { Id = Guid.NewGuid().ToString() };
            _cliente = cliente;
            BindingContext = this;
            Title = "Nuovo";
            this.AddCommonToolbar();
        }

        public NewIndirizzoPage(IndirizzoSpedizione indirizzo)
        {
            InitializeComponent();
            this.Item = indirizzo;
            // A province longer than two characters is treated as a full name and mapped to its
            // code by case-insensitive match, so the code-based picker can select it; an unmatched
            // name is left unchanged.
            if (Item.Provincia?.Length >2)
            {
                Provincia prov = new Provincia();
                var provincia = prov.List.FirstOrDefault(o => o.Nome.ToLower() == Item.Provincia.ToLower());
                if (provincia != null)
                    Item.Provincia = provincia.Codice;
            }
            BindingContext = this;

            // Here prov is the page's picker, not the local Provincia instance declared inside the
            // block above.
            prov.SelectedItem = Item.Provincia;
            Title = "Modifica indirizzo";
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Builds a new Provincia and a new code list on every read of the property.
        /// </summary>
        public List<string> Province { get { Provincia prov = new Provincia(); return prov.Codici.ToList(); } }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == salva)
            {
                // The picker value is written back first so the broadcast item carries the chosen
                // province code.
                Item.Provincia = prov.SelectedItem as string;
                if (nuovo)
                    MessagingCenter.Send(Item, "AddIndirizzo");
                else
                    MessagingCenter.Send(Item, "EditIndirizzo");

                await Navigation.PopAsync();
            }
            else if (_cliente != null)
            {


                Item.Indirizzo = _cliente.Indirizzo;
                Item.CAP = _cliente.CAP;
                Item.Citta = _cliente.Citta;
                Item.Provincia = _cliente.Provincia;
                Item.Paese = _cliente.Paese;

                prov.SelectedItem = Item.Provincia;
                // Raising the change for Item makes the bindings reread all the copied fields.
                OnPropertyChanged("Item");
            }


        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var address = Item;
            // GetLocation receives the parent page, or null when Parent is not a Page; its string
            // result is stored in Posizione unchanged.
            string posizione = await DependencyService.Get<IGetLocation>().GetLocation(Parent as Page);
            address.Posizione = posizione;
            OnPropertyChanged("Item");
        }
    }
}
