/*
 * Builds a new Contratto in memory and lets the user pick a client, site, referring Ente, state
 * and services, then save it, print it or open a copy. Child pages for choosing a client, choosing
 * a service or editing a service reply through MessagingCenter. Each handler subscribes a one-shot
 * callback before pushing its child page. The callback unsubscribes itself, updates Item or Sedi,
 * and raises a change notification. Picker selections for site and referrer are copied into Item
 * only when saving or printing.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.ViewModels;
using MelleZo.Views.BW;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewContrattoPage : ContentPage, ICleanUp
    {
        public Contratto Item { get; set; }
 
        public NewContrattoPage()
        {
            InitializeComponent();
            // New contract defaults: a fresh Guid id, dated today and expiring 364 days later,
            // marked Nuovo and IsServizio.
            Item = new Contratto()
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Today,
                DataScadenza = DateTime.Today.AddDays(364),
                Nuovo = true,

                IsServizio = true,
                DataCreazione = DateTime.Now,
            };
            // The number depends on Item.Data.Year, so it must be assigned after Data is set.
            Item.Numero = AppManager.Contratti.GetNextNumeroDocumento(Item.Data.Year);
            var lst = new List<Ente>();
            // The placeholder "Nessuno" sits at index 0, and saving treats index 0 as no referrer,
            // so it must stay first.
            lst.Add(new Ente { Nome = "Nessuno" });
            lst.AddRange(AppManager.Enti.Items);
            segnalato.ItemsSource = lst;
            segnalato.SelectedIndex = 0;
            // Bindings resolve against the page itself, so raising OnPropertyChanged("Item") or
            // ("Sedi") refreshes the view.
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Contratto";
            marca_stack.IsVisible = false;

        }

        private void Stato_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker index is cast straight to the Stato enum, so the picker's item order must
            // match the enum values.
            Item.Stato = (Stato)stato.SelectedIndex;
        }

        /// <summary>
        /// Filled only when a client is selected, so it is null until then.
        /// </summary>
        public List<IndirizzoSpedizione> Sedi { get; set; }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var tb = sender as ToolbarItem;
            // Save and print are told apart by their Text; copia is matched by reference.
            if (tb.Text == "Salva")
            {
                // The client is checked first, so only the first missing field is reported.
                var err = "";
                if (Item.Cliente == null)
                    err = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    err = "Inserire almeno un servizio";
                if (err != "")
                {
                    await DisplayAlert(" Inserimento dati", err, "Ok");
                    return;
                }

                // A null site selection, including one cleared by Nosede, clears Item.Sede.
                Item.Sede = sede.SelectedItem as IndirizzoSpedizione;
                if( segnalato.SelectedIndex > 0)
                    Item.SegnalatoDa = segnalato.SelectedItem as Ente;
                else 
                    Item.SegnalatoDa = null;

                AppManager.Contratti.SalvaDocumento(Item);
                await Navigation.PopAsync();
            }

            else if (tb.Text == "Stampa")
            {
                var err = "";
                if (Item.Cliente == null)
                    err = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    err = "Inserire almeno un servizio";
                if (err != "")
                {
                    await DisplayAlert(" Inserimento dati", err, "Ok");
                    return;
                }

                Item.Sede = sede.SelectedItem as IndirizzoSpedizione;
                if( segnalato.SelectedIndex > 0)
                    Item.SegnalatoDa = segnalato.SelectedItem as Ente;
                else 
                    Item.SegnalatoDa = null;

                // Printing also saves first, so the printed contract matches the stored one.
                AppManager.Contratti.SalvaDocumento(Item);

                // Uses the client's first contact, or null when the client has none.
                Contatto c = null;
                if (Item.Cliente?.Contatti.Count > 0)
                    c = Item.Cliente.Contatti[0];

                await DependencyService.Get<IStampa>().Stampa(Item, c, Parent as Page);
            }
            else if (tb == copia)
            {
                // Opens a new contract built from this one in a tabbed page.
                await Navigation.PushAsync(new NewContrattoTabbedPage(AppManager.Contratti.CreaContratto(Item)));
            }

        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var Select = args.SelectedItem as Servizio;
            if (Select != null)
            {

                // Subscribes before pushing the editor so its reply is caught. The edited copy
                // replaces the entry with the same Id and is appended at the end of the list.
                MessagingCenter.Subscribe<Servizio>(this, "EditServizio", (Servizio select) =>
                {
                    MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
                    if (select != null)
                    {
                        var orig = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                        if (orig != null)
                            Item.Servizi.Remove(orig);
                        Item.Servizi.Add(select);
                        OnPropertyChanged("Item");
                    }
                }, null);

                // The editor works on a binary clone, so leaving without a reply does not change
                // the original.
                var p = new NewServizioPage(Serializzatore<Servizio>.BinaryClone( Select));
                await Navigation.PushAsync(p);
                // Clearing the selection lets the same row be tapped again.
                ServiziListView.SelectedItem = null;
            }
        }

        private async void Fornitore_Clicked(object sender, EventArgs e)
        {
            if (sender == infos && Item.Cliente != null)
            {
                // Reloads the client from the store by Id and opens its accounting situation only
                // if it is found.
                var cl = AppManager.Clienti.GetItem(Item.Cliente.Id);
                if (cl != null)
                    await Navigation.PushAsync(new SituazioneContabilePage(cl));

            }
        }


        private async void Cliente_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (Cliente select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                if (select != null)
                {
                    Item.Cliente = select;
                    // The client's shipping addresses become the site choices.
                    Sedi = select.IndirizziSpedizione.ToList();
                    OnPropertyChanged("Sedi");
                }
                // Raised even when the picker returns null.
                OnPropertyChanged("Item");

            }, null);
            await Navigation.PushAsync(new ClientiBWPage(true));
        }


        private void Ste_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var stepper = sender as Stepper;
            var obj = stepper.BindingContext as Servizio;
            if (obj == null)
                return;

            // Only the stepper's direction is used, and each step moves the price by exactly 0.01;
            // for example, one step up takes 10.00 to 10.01.
            obj.Prezzo += e.NewValue < e.OldValue ? -0.01m : 0.01m;
            OnPropertyChanged("Item");
        }
        private void Nosede_Clicked(object sender, EventArgs e)
        {
            sede.SelectedItem = null;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Choosing a service that is already listed replaces it instead of duplicating it.
            MessagingCenter.Subscribe<Servizio>(this, "SelectServizio", (Servizio select) =>
            {
                MessagingCenter.Unsubscribe<Servizio>(this, "SelectServizio");
                if (select != null)
                {
                    var orig = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (orig != null)
                        Item.Servizi.Remove(orig);
                    Item.Servizi.Add(select);
                    OnPropertyChanged("Item");
                }

            }, null);
            var p = new ServiziPage(true);
            await Navigation.PushAsync(p);
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var Select = sender as Button;
            var cg = Select.BindingContext as Servizio;
            if (cg == null)
                return;
            var ok = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
            if (ok)
            {
                Item.Servizi.Remove(cg);
                OnPropertyChanged("Item");
            }
        }

        /// <summary>
        /// Drops any subscription still waiting when the page closes before a child page replied.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Servizio>(this, "SelectServizio");
        }
    }
}
