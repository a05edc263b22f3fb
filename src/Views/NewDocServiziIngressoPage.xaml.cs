/*
 * Lets the user create or edit a services purchase document, held in Item, with its supplier and
 * its list of services. Child pages are pushed to pick a supplier or to add or edit a service, and
 * they send the result back through MessagingCenter. Each handler subscribes just before pushing
 * and unsubscribes on the first reply. CleanUp drops any subscriptions still pending. Saving
 * checks the document, stores it, raises SalvaNuovo and pops the page.
 */
using FatturaElettronica;
using FatturaElettronica.Ordinaria;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewDocServiziIngressoPage : ContentPage, ICleanUp
    {
		/// <summary>
		/// Item raises no change notification itself, so the handlers call
		/// OnPropertyChanged("Item") after each change to refresh the bindings.
		/// </summary>
		public DocumentoIngresso Item
		{
			get;
			set;
		}

        /// <summary>
        /// Raised with the saved document after a successful save and before the page is popped.
        /// </summary>
        public event EventHandler<DocumentoIngresso> SalvaNuovo;

 
        public NewDocServiziIngressoPage()
        {
            InitializeComponent();
            // A new document gets a fresh Guid id, the current time as its date, the purchase
            // invoice reason, and the Nuovo and IsServizio flags.
            Item = new DocumentoIngresso
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoIngresso.FatturaAcquisto,
                Nuovo = true,
                IsServizio = true,
                DataCreazione = DateTime.Now
            };
            // The page is its own binding context, so the XAML binds to Item and CausaleNomi on
            // this class.
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Fattura di servizi";
            
        }

        public NewDocServiziIngressoPage(DocumentoIngresso fattura)
        {       
            InitializeComponent();
            // The given document is assigned by reference, so edits made here change the caller's
            // object even before saving.
            Item = fattura;
            BindingContext = this;
            this.AddCommonToolbar();
            if (fattura.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
                Title = "Notadi credito"; 
            else
                Title = "Fattura di servizi";
        }

        /// <summary>
        /// Returns the enum names in declaration order, each passed through SplitCamelCase.
        /// </summary>
        public List<string> CausaleNomi => Enum.GetNames(typeof(CausaleDocumentoIngresso)).Select(b => b.SplitCamelCase()).ToList();

        private async void ToolbarItem_Clicked(Object sender, EventArgs e)
        {
            var item = sender as ToolbarItem;
            // Toolbar items are told apart by their Text, so renaming a toolbar item in the XAML
            // changes which branch runs.
            if (item.Text == "Salva")
            {
                string msg = "";
                // A missing supplier is reported first. Otherwise CheckEsistente gives the
                // message, and an empty string lets the save go ahead.
                if (Item.Fornitore == null)
                    msg = "Inserire il fornitore";
                else
                    msg = AppManager.DDTIngresso.CheckEsistente(Item);
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                }
                else
                {
                    AppManager.DDTIngresso.SalvaDocumento(Item);
                    SalvaNuovo?.Invoke(this, Item);
                    await Navigation.PopAsync();
                    msg = null;                   
                }
            }
            else if (item.Text == "Stampa")
            {
            }
        }

        async private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var select = args.SelectedItem as Servizio;
            if (select == null)
                return;
            // The lambda parameter shadows the outer select. A reply replaces any service with the
            // same Id and appends it, so an edited service moves to the end of the list.
            MessagingCenter.Subscribe<Servizio>(this, "EditServizio", (select)=> {
                MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
                if (select != null)
                {
                    var remove= Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (remove != null)
                        Item.Servizi.Remove(remove);
                    Item.Servizi.Add(select);
                    OnPropertyChanged("Item");
                }
            }); 
            // The child page edits a binary clone, so the listed service stays unchanged unless a
            // reply comes back.
            var page = new NewServizioPage(Serializzatore<Servizio>.BinaryClone(select));
            await Navigation.PushAsync(page);
            //Deselect Item
            ServiziListView.SelectedItem = null;
        }

        async private void Fornitore_Clicked(object sender, EventArgs e)
        {
            // Only the infos control opens the accounting page, and only when a supplier is set.
            // The supplier is reloaded by Id first.
            if (sender == infos && Item.Fornitore !=null)
            {
                Fornitore item = AppManager.Fornitori.GetItem(Item.Fornitore.Id);
                if (item != null)
                {
                       await Navigation.PushAsync(new SituazioneContabilePage(item));
                }
            }           
        }

        async private void Cliente_Clicked(object sender, EventArgs e)
        {
            // A null reply keeps the current supplier but still refreshes the bindings.
            MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) =>
            {
                MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
                if (select != null)
                    Item.Fornitore = select;
                OnPropertyChanged("Item");
            });
            await Navigation.PushAsync(new FornitoriPage(true));
           
        }

        private void Ste_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var ste = sender as Stepper;
            Servizio c = ste.BindingContext as Servizio;
           
            if (c == null) return;
            // The price moves one cent per stepper change, whatever the step size. For example,
            // going from 1 to 2 turns 10.00 into 10.01.
            c.Prezzo += e.NewValue > e.OldValue ? 0.01m : -0.01m;
            OnPropertyChanged("Item");
        }

        async private void Button_Clicked(object sender, EventArgs e)
        {
            // Adding a service uses the same replace-by-Id rule as editing.
            MessagingCenter.Subscribe<Servizio>(this, "AddServizio", (select) => {
                MessagingCenter.Unsubscribe<Servizio>(this, "AddServizio");
                if (select != null)
                {
                    var remove = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (remove != null)
                        Item.Servizi.Remove(remove);
                    Item.Servizi.Add(select);
                    OnPropertyChanged("Item");
                }
            });
            var page = new NewServizioPage();
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Covers the case where a child page closes without replying, which would leave a
        /// subscription in place.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
            MessagingCenter.Unsubscribe<Servizio>(this, "AddServizio");
        }

        async private void Button_Clicked_1(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var servizio = btn.BindingContext as Servizio;
            if (servizio == null)
                return;
            var option = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
            if (option)
            {
                // Removes the service by reference, but only after the user confirms.
                Item.Servizi.Remove(servizio);
                OnPropertyChanged("Item");
            }
           
        }

      
    }
}
