/*
 * Builds a new service quote, lets the user choose a client and a referring body, add, edit,
 * reprice and remove services, and then save it, print it or turn it into a contract. Child pages
 * send their choice back through MessagingCenter. Each handler subscribes before pushing its page,
 * and the callback unsubscribes on the first message. CleanUp drops any of the three subscriptions
 * still pending. Every change to the quote's data is followed by OnPropertyChanged(nameof(Item))
 * so the bound view refreshes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Views.BW;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPreventivoPage : ContentPage, ICleanUp
    {
        public PreventivoServizi Item { get; set; }

        public NewPreventivoPage()
        {
            InitializeComponent();
            // A new quote gets a fresh GUID id and the current time as both its date and creation
            // date, and is flagged as new and as a service quote.
            Item = new PreventivoServizi
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Nuovo = true,
                IsServizio = true,
                DataCreazione = DateTime.Now
            };
            // The number is requested for the year of Data, so it has to come after Data is set.
            Item.Numero = AppManager.Preventivi.GetNextNumeroDocumento(Item.Data.Year);
            // A placeholder "Nessuno" sits at index 0 so the picker can mean "no referrer". Saving
            // maps index 0 back to null.
            var athis = new List<Ente>
            {
                new Ente()
                {
                    Nome = "Nessuno"
                }
            };
            athis.AddRange(AppManager.Enti.Items);
            segnalato.ItemsSource = athis;
            segnalato.SelectedIndex = 0;

            // The page binds to itself, so XAML reaches the quote through the Item property.
            BindingContext = this;

            this.AddCommonToolbar();
            this.Title = "Preventivo";
            marca_stack.IsVisible = false;
        }

        private void Stato_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker index is cast straight to Stato, so the picker's item order must match
            // the enum's values.
            Item.Stato = (Stato)stato.SelectedIndex;
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            ToolbarItem item = sender as ToolbarItem;


            // Save and print are told apart by their Text, while the contract item is matched by
            // reference.
            if (item.Text == "Salva")
            {
                String title = "";
                // The client is checked before the services, and only the first missing piece is
                // reported.
                if (Item.Cliente == null) title = "Inserire il cliente";
                else if (Item.Servizi.Count == 0) title = "Inserire almeno un servizio";

                if (title != "")
                {
                    await DisplayAlert(" Inserimento dati", title, "Ok");
                    return;
                }

                if (segnalato.SelectedIndex > 0) Item.SegnalatoDa = segnalato.SelectedItem as Ente;
                else Item.SegnalatoDa = null;

                AppManager.Preventivi.SalvaDocumento(Item);
                await Navigation.PopAsync();
                title = null;
            }
            else if (item.Text == "Stampa")
            {
                String title = "";
                if (Item.Cliente == null) title = "Inserire il cliente";
                else if (Item.Servizi.Count == 0) title = "Inserire almeno un servizio";

                if (title != "")
                {
                    await DisplayAlert(" Inserimento dati", title, "Ok");
                    return;
                }

                // The quote is saved before printing, so the stored copy matches what is printed.
                AppManager.Preventivi.SalvaDocumento(Item);
                Contatto contatto = null;
                // The printer gets the client's first contact, or null when the client has none.
                if (Item.Cliente?.Contatti.Count > 0) contatto = Item.Cliente.Contatti[0];
                var stampa = DependencyService.Get<IStampa>();
                await stampa.Stampa(Item, contatto, Parent as Page);

                title = null;
                contatto = null;
            }
            else if (item == contratto)
            {
                // A quote may back only one contract, found by matching RiferimentoPreventivo to
                // this quote's Id.
                var contattoo = AppManager.Contratti.Items.FirstOrDefault(o => o.RiferimentoPreventivo == Item.Id);
                if (contattoo != null)
                {
                    await DisplayAlert("Creazione contratto", "Il presente preventivo è gia associato ad un contratto esistente.", "Ok");
                }
                else
                {
                    await Navigation.PushAsync(new NewContrattoTabbedPage(AppManager.Contratti.CreaContratto(Item)));
                    contattoo = null;
                }
            }
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var ItemSelected = args.SelectedItem as Servizio;
            if (ItemSelected != null)
            {
                // The callback unsubscribes itself, so it handles one reply. A returned service
                // replaces the listed one with the same Id, or is appended if none matches.
                MessagingCenter.Subscribe<Servizio>(this, "EditServizio", (select) =>
                {
                    MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio"); ;
                    if (select != null)
                    {
                        Servizio old = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                        if (old != null) Item.Servizi.Remove(old);
                        Item.Servizi.Add(select);
                        OnPropertyChanged(nameof(Item));
                    }
                }, null);

                // The edit page works on a binary clone, so the listed service only changes when
                // the edited copy comes back through the message.
                NewServizioPage _editPage = new NewServizioPage(Serializzatore<Servizio>.BinaryClone(ItemSelected));
                await Navigation.PushAsync(_editPage);
                // Clearing the selection lets the same row be tapped again.
                ServiziListView.SelectedItem = null;
            }
        }


        private async void Fornitore_Clicked(object sender, EventArgs e)
        {
            // This only acts for the infos button with a client set. The client is fetched again
            // by Id, and nothing opens if the lookup returns null.
            if (sender == infos && Item.Cliente != null)
            {
                Cliente cliente = AppManager.Clienti.GetItem(Item.Cliente.Id);
                if (cliente != null) await Navigation.PushAsync(new SituazioneContabilePage(cliente));
            }
        }

        private async void Cliente_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                // A null reply keeps the current client, but the view is still refreshed.
                if (select != null) Item.Cliente = select;
                OnPropertyChanged(nameof(Item));
            }, null);
            await Navigation.PushAsync(new MelleZo.Views.BW.ClientiBWPage(true));
        }

        private void Swarmando_Toggled(object sender, ToggledEventArgs e)
        {
            // Showing or hiding the column is done by switching its width between one star and
            // zero.
            if (e.Value) armandino.Width = new GridLength(1, GridUnitType.Star);
            else armandino.Width = new GridLength(0);
        }

        private void Ste_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Stepper product = sender as Stepper;
            Servizio prod = product.BindingContext as Servizio;
            if (prod == null) return;

            // Only the direction of the stepper counts: each change moves the price by one cent.
            // For example, going from 4 to 5 turns 10.00 into 10.01, and going from 5 to 4 turns
            // it back.
            prod.Prezzo += e.NewValue >= e.OldValue ? 0.01m : -0.01m;
            OnPropertyChanged(nameof(Item));
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // This uses the same subscribe-then-push pattern as editing. A service already in the
            // quote with the same Id is replaced rather than duplicated.
            MessagingCenter.Subscribe<Servizio>(this, "SelectServizio", (select) =>
            {
                MessagingCenter.Unsubscribe<Servizio>(this, "SelectServizio");
                if (select != null)
                {
                    Servizio old = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (old != null) Item.Servizi.Remove(old);
                    Item.Servizi.Add(select);
                    OnPropertyChanged(nameof(Item));
                }
            }, null);

            ServiziPage pp = new ServiziPage(true);
            await Navigation.PushAsync(pp);
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button button = sender as Button;
            Servizio item = button.BindingContext as Servizio;
            if (item == null) return;

            // The service is removed only after the user confirms.
            bool ok = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
            if (ok)
            {
                Item.Servizi.Remove(item);
                OnPropertyChanged(nameof(Item));
            }
        }

        /// <summary>
        /// This removes subscriptions left over when the page is closed before a child page sends
        /// its reply.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Servizio>(this, "SelectServizio");
        }
    }
}
