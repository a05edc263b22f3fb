/*
 * Edits a Corsista record. The constructor adopts the item passed in, or creates one with a new id
 * and the next code, turns a full province name into its code, and binds the page to itself.
 * Results leave the page only through MessagingCenter: Save sends "AddCorsista" or "EditCorsista".
 * Picking a client or a certification first subscribes a handler that removes itself on its first
 * message, then pushes the child page that publishes the result. CleanUp drops any subscriptions
 * still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using MelleZo.ViewModels;
using MelleZo.Views.BW;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCorsistaPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// True only when the constructor created the item. It decides between "AddCorsista" and
        /// "EditCorsista", and stops child-page callbacks from publishing a record that was never
        /// added.
        /// </summary>
        bool nuovo = false;

        public Corsista Item { get; set; }

        public NewCorsistaPage(Corsista item = null)
        {
            InitializeComponent();

            Item = item;

            if (Item != null)
            {
                Title = "Modifica";
            }
            else
            {
                Item = new Corsista { Id = Guid.NewGuid().ToString(), Codice = AppManager.Corsisti.GetNextCode() };
                nuovo = true;
                Title = "Nuovo";
            }

            // An existing item with an empty code also gets the next code, so every record shown
            // has one.
            if (string.IsNullOrEmpty(Item.Codice)) Item.Codice = AppManager.Corsisti.GetNextCode();

            // Values longer than two characters are treated as full names and matched without
            // regard to case. On a match they are replaced by the table's Codice so the picker,
            // which lists codes, can select them. Unmatched values stay as they are.
            if (Item.Provincia?.Length > 2)
            {

                var p = new FatturaElettronica.Tabelle.Provincia();

                var t = p.List.FirstOrDefault(o => o.Nome.ToLower() == Item.Provincia.ToLower());
                if (t != null)
                    Item.Provincia = t.Codice;
            }

            BindingContext = this;
            prov.SelectedItem = Item.Provincia;

            this.AddCommonToolbar();
        }


        /// <summary>
        /// Builds a new province table on every get and returns only its codes.
        /// </summary>
        public List<string> Province
        {
            get
            {

                var p = new FatturaElettronica.Tabelle.Provincia();

                return p.Codici.ToList();
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            var toolbaritem = (sender as ToolbarItem);

            // Toolbar items are told apart by their Text; an item with any other text does
            // nothing.
            if (toolbaritem.Text == "Salva")
            {

                // The picker's current value is copied into Item before publishing, so the sent
                // record carries the chosen province.
                Item.Provincia = prov.SelectedItem as string;

                if (nuovo)
                    MessagingCenter.Send(Item, "AddCorsista");
                else
                    MessagingCenter.Send(Item, "EditCorsista");

                await Navigation.PopAsync();
            }
            else if (toolbaritem.Text == "Aggiungi Certificazione")
            {
                // The handler unsubscribes on its first message, so one push adds at most one
                // certification.
                MessagingCenter.Subscribe<Certificazione>(this, "AddNewCertificazione", contatto =>
                {
                    MessagingCenter.Unsubscribe<Certificazione>(this, "AddNewCertificazione");
                    Item.Certificazioni.Add(contatto);
                }, null);

                await Navigation.PushAsync(new NewCertificazionePage());
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {


            var button = sender as Button;

            // The removal changes only the in-memory list; it lasts only if the corsista is saved
            // afterwards.
            if (button.BindingContext is Certificazione c)
            {
                var resp = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato? Salvare il corsista per rendere permanente la modifica.", "Elimina", "Annulla");

                if (resp)
                {
                    Item.Certificazioni.Remove(c);
                }

            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", select =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                // Ignores the result if neither this page nor its parent is still on the
                // navigation stack.
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) return;

                if (select != null)
                {
                    Item.Azienda = select;
                    Item.Provincia = prov.SelectedItem as string;

                    // An existing corsista is republished at once; a new one waits for Save.
                    if (!nuovo) MessagingCenter.Send(Item, "EditCorsista");
                    OnPropertyChanged("Item");
                }
            }, null);

            await Navigation.PushAsync(new ClientiBWPage(true));
        }

        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Certificazione>(this, "AddNewCertificazione");
            MessagingCenter.Unsubscribe<Certificazione>(this, "EditNewCertificazione");
        }

        private async void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var certificazione = e.SelectedItem as Certificazione;

            if (certificazione != null)
            {
                MessagingCenter.Subscribe<Certificazione>(this, "EditNewCertificazione", contatto =>
                {
                    MessagingCenter.Unsubscribe<Certificazione>(this, "EditNewCertificazione");
                    // The edited copy is matched by Id, and the old entry is removed before the
                    // copy is appended, so the edited certification moves to the end of the list.
                    var vecchia = Item.Certificazioni.FirstOrDefault(o => o.Id == contatto.Id);
                    if (vecchia != null) Item.Certificazioni.Remove(vecchia);
                    Item.Certificazioni.Add(contatto);

                    Item.Provincia = prov.SelectedItem as string;
                    if (!nuovo) MessagingCenter.Send(Item, "EditCorsista");
                    OnPropertyChanged("Item");
                }, null);

                // The child page edits a binary clone, so the list entry stays unchanged unless an
                // edited copy is sent back.
                await Navigation.PushAsync(new NewCertificazionePage(Serializzatore<Certificazione>.BinaryClone(certificazione)));

                // Clearing the selection lets the same row be tapped again.
                ItemsListView.SelectedItem = null;
            }
        }
    }
}
