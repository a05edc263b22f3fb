/*
 * Creates or edits an AVisita record together with its list of Visita entries, binding the page to
 * Item and exchanging records with other pages through MessagingCenter. Before pushing a child
 * page (NewVisitaPage, CorsistiPage or ClientiBWPage), a handler subscribes to the message that
 * page returns; the handler removes its own subscription on first delivery. Results are merged
 * into Item, and Item is published as AddAVisita or EditAVisita depending on whether the page
 * created it. CleanUp removes any handlers still registered.
 */
using FatturaElettronica.Tabelle;
using MelleZo.Models;
using MelleZo.Views.BW;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAVisitaPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// The record shown and edited; an import replaces it with a new instance.
        /// </summary>
        public AVisita Item { get; set; }
        /// <summary>
        /// True only when the constructor created Item. It selects AddAVisita over EditAVisita on
        /// save, and it stops sub-edits from publishing EditAVisita for a record that does not
        /// exist yet.
        /// </summary>
        bool nuovo=false;

        public NewAVisitaPage(AVisita item = null)
        {
            InitializeComponent();

            Item = item;
            if (Item != null)
            {
                Title = "Modifica";
            }
            else
            {
                // A new record gets a fresh Guid string as Id and the next AVisita code.
                Item = new AVisita
                {
                    Id = Guid.NewGuid().ToString(),
                    Codice = AppManager.AVisita.GetNextCode(),
                };
                nuovo = true;
                Title = "Nuovo";
            }

            if (string.IsNullOrEmpty(Item.Codice)) Item.Codice = AppManager.Corsisti.GetNextCode();
            // A Provincia longer than two characters is treated as a full name. It is matched
            // case-insensitively against the Provincia list and replaced by that entry's Codice.
            // If nothing matches, the value is left unchanged.
            if (Item.Provincia?.Length > 2)
            {
                var p = new Provincia();

                var find = p.List.FirstOrDefault(o => o.Nome.ToLower() == Item.Provincia.ToLower());
                if (find != null) Item.Provincia = find.Codice;
            }
            // The page itself is the binding context, so bindings reach Item and Province through
            // page properties. OnPropertyChanged("Item") later makes them re-read a replaced or
            // modified Item.
            BindingContext = this;
            prov.SelectedItem = Item.Provincia;
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Builds a new Provincia on every read and returns its codes. These are the values
        /// prov.SelectedItem is expected to hold.
        /// </summary>
        public List<string> Province
        {
            get
            {
                var p = new Provincia();
                return p.Codici.ToList();
            }
        }

        /// <summary>
        /// Dispatches on the toolbar item's Text, or on its identity for importa.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (sender is ToolbarItem t)
            {
                if (t.Text == "Salva")
                {
                    // The selected province is copied into Item before Item is published. The
                    // other handlers do the same copy before they notify.
                    Item.Provincia = prov.SelectedItem as string;
                    if (nuovo) MessagingCenter.Send<AVisita>(Item, "AddAVisita");
                    else MessagingCenter.Send<AVisita>(Item, "EditAVisita");
                    await Navigation.PopAsync();
                }
                else if (t.Text == "Aggiungi Visita")
                {
                    // The subscription is made before the push and is removed on the first
                    // AddNewVisita, so each visit to the child page adds at most one Visita.
                    MessagingCenter.Subscribe<Visita>(this, "AddNewVisita", (visita) =>
                    {
                        MessagingCenter.Unsubscribe<Visita>(this, "AddNewVisita");
                        Item.Visite.Add(visita);
                    });
                    await Navigation.PushAsync(new NewVisitaPage(null));
                }
                else if (importa == sender)
                {
                    // An import discards the current Item and builds a new AVisita from the chosen
                    // Corsista, with its own Id and next code. nuovo is left unchanged, so Salva
                    // still sends the message that matches how the page was opened.
                    MessagingCenter.Subscribe<Corsista>(this, "SelectCorsista", (Corsista select) =>
                    {
                        MessagingCenter.Unsubscribe<Corsista>(this, "SelectCorsista");
                        if (select != null)
                        {
                            var newcorsista = new AVisita
                            {
                                Id = Guid.NewGuid().ToString(),
                                Azienda = select.Azienda,
                                CAP = select.CAP,
                                Citta = select.Citta,
                                CodiceFiscale = select.CodiceFiscale,
                                Codice = AppManager.AVisita.GetNextCode(),
                                Email = select.Email,
                                Fax = select.Fax,
                                Indirizzo = select.Indirizzo,
                                Indirizzo2 = select.Indirizzo2,
                                Nome = select.Nome,
                                Paese = select.Paese,
                                PartitaIVA = select.PartitaIVA,
                                Pec = select.Pec,
                                Provincia = select.Provincia,
                                Telefono = select.Telefono,
                                Web = select.Web,
                                RegimeFiscale = select.RegimeFiscale,
                                Nota = select.Nota
                            };
                            Item = (newcorsista);

                            OnPropertyChanged("Item");
                            prov.SelectedItem = Item.Provincia;
                        }
                    });
                    // CorsistiPage is opened with true, and its SelectCorsista message is handled
                    // above.
                    await Navigation.PushAsync(new CorsistiPage(true));
                }
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            if (sender is Button b)
            {
                if (b.BindingContext is Visita v)
                {
                    // Only the in-memory Visite list changes; no message is sent here.
                    var del = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato? Salvare per rendere permanente la modifica.", "Elimina", "Annulla");
                    if (del)
                    {
                        Item.Visite.Remove(v);
                    }
                }
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (Cliente select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                // A reply that arrives after this page has left the navigation stack is ignored.
                if (!Navigation.NavigationStack.Contains(this)) return;
                if (select != null)
                {
                    Item.Azienda = select;
                    Item.Provincia = prov.SelectedItem as string;
                    // An existing record is published at once; a new one waits for Salva.
                    if (!nuovo) MessagingCenter.Send<AVisita>(Item, "EditAVisita");
                    OnPropertyChanged("Item");
                }
            }
            );
            await Navigation.PushAsync(new ClientiBWPage(true));
        }

        /// <summary>
        /// Removes handlers that are still registered when a child page was closed without sending
        /// its message.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");

            MessagingCenter.Unsubscribe<Certificazione>(this, "AddNewVisita");
            MessagingCenter.Unsubscribe<Certificazione>(this, "EditNewVisita");

            MessagingCenter.Unsubscribe<Corsista>(this, "SelectCorsista");
        }

        private async void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Visita cer)
            {

                MessagingCenter.Subscribe<Visita>(this, "EditNewVisita", (visita) =>
                {
                    MessagingCenter.Unsubscribe<Visita>(this, "EditNewVisita");
                    // Matching is by Id. The old entry is removed and the edited one appended, so
                    // an edited visit moves to the end of the list.
                    var find = Item.Visite.FirstOrDefault(o => o.Id == visita.Id);
                    if (find != null) Item.Visite.Remove(find);
                    Item.Visite.Add(visita);
                    Item.Provincia = prov.SelectedItem as string;
                    if (!nuovo) MessagingCenter.Send<AVisita>(Item, "EditAVisita");
                    OnPropertyChanged("Item");
                });

                // The child page gets a binary clone, so the listed Visita changes only when
                // EditNewVisita returns. Leaving without saving keeps the original.
                await Navigation.PushAsync(new NewVisitaPage(Serializzatore<Visita>.BinaryClone(cer)));
                // Clearing the selection lets the same row be tapped again.
                ItemsListView.SelectedItem = null;
            }
        }
    }


}
