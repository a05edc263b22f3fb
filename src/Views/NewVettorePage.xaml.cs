/*
 * Edits a carrier and its list of contacts, broadcasting the carrier as "AddVettore" or
 * "EditVettore" on save. The three subscriptions set up in AddHandler apply contact changes to
 * Item.Contatti. These changes arrive as MessagingCenter messages from the contact page, or from
 * this page for deletions. Each subscription unsubscribes all three once the page is no longer on
 * its navigation stack, and CleanUp removes them as well. Existing contacts are opened as binary
 * clones, so the list changes only when an EditContatto message comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FatturaElettronica.Tabelle;

using MelleZo.Models;
using MelleZo.Services;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewVettorePage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Set only by the parameterless constructor; editing an existing carrier leaves it false,
        /// so save sends "EditVettore".
        /// </summary>
        bool nuovo;
        public Models.Vettore Item { get; set; }
        
        public NewVettorePage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new Vettore { Id = Guid.NewGuid().ToString() };
            BindingContext = this;
            Title = "Nuovo";
            this.AddCommonToolbar();
            AddHandler();
        }

        public NewVettorePage(Vettore vettore)
        {
            InitializeComponent();
            // Item is the caller's object, so contact messages change its Contatti list directly,
            // even before save is pressed.
            this.Item = vettore;
            BindingContext = this;
            Title = "Nuovo";
            this.AddCommonToolbar();
            AddHandler();
        }

        void AddHandler()
        {
            MessagingCenter.Subscribe<Contatto>(this, "EditContatto", (contatto) =>
            {
                // A message arriving after the page has left the navigation stack detaches all
                // three handlers and is otherwise ignored.
                if (!(this.Navigation.NavigationStack).Contains(this))
                {
                    RemoveHandler();
                    return;

                }
                    var currentContatto = Item.Contatti.Where(arg => arg.Id == contatto.Id).FirstOrDefault();
                if (currentContatto != null)
                {
                    // Replacing at the same index keeps the list order; a contact whose Id is not
                    // in the list is ignored.
                    var index = Item.Contatti.IndexOf(currentContatto);
                    Item.Contatti.RemoveAt(index);
                    Item.Contatti.Insert(index, contatto);
                }

            });
            MessagingCenter.Subscribe<Contatto>(this, "AddContatto", (contatto) =>
            {
                if (!(this.Navigation.NavigationStack).Contains(this))
                {
                    RemoveHandler();
                    return;

                }
                // No Id check is made, so every AddContatto message appends a new entry.
                Item.Contatti.Add(contatto);
            
            });
            MessagingCenter.Subscribe<Contatto>(this, "DeleteContatto", (contatto) =>
            {
                if (!(this.Navigation.NavigationStack).Contains(this))
                {
                    RemoveHandler();
                    return;

                }
                var currentContatto = Item.Contatti.Where(arg => arg.Id == contatto.Id).FirstOrDefault();
                if (currentContatto != null)
                    Item.Contatti.Remove(currentContatto);
            });
            
        }

        void RemoveHandler()
        {
            MessagingCenter.Unsubscribe<Contatto>(this, "EditContatto");
            MessagingCenter.Unsubscribe<Contatto>(this, "AddContatto");
            MessagingCenter.Unsubscribe<Contatto>(this, "DeleteContatto");
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var contatto = args.SelectedItem as Contatto;
            if (contatto == null)
                return;
            // Editing a clone leaves the list entry untouched if the contact page is left without
            // saving.
            await Navigation.PushAsync(new NewContattoPage(Serializzatore<Contatto>.BinaryClone(contatto)));

            // Manually deselect item.
            ContactListView.SelectedItem = null;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            var toolbarItem = sender as ToolbarItem;
            // The action is chosen by the toolbar item's display text; any other text does
            // nothing.
            if (toolbarItem.Text == "Salva")
            {
                if(nuovo)
                    MessagingCenter.Send(Item, "AddVettore");
                else
                    MessagingCenter.Send(Item, "EditVettore");

                await Navigation.PopAsync();
            }
            else if (toolbarItem.Text == "Aggiungi Contatto")
            {
                
                // The new contact comes back through the AddContatto subscription.
                await Navigation.PushAsync(new NewContattoPage());
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var contatto = button.BindingContext as Models.Contatto;
            if(contatto != null)
            {
                var result = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                // The message is handled by this page's own DeleteContatto subscription, which
                // removes the entry with the matching Id.
                if (result)
                    MessagingCenter.Send(contatto, "DeleteContatto");
            }
            
        }

        public void CleanUp()
        {
            // Detaches the same three subscriptions that the navigation-stack check removes.
            RemoveHandler();
        }
    }
}
