/*
 * Shows a client's contacts and lets the user pick, edit, delete or add them, or save the client.
 * In selection mode a tapped contact is broadcast through MessagingCenter as "SelectContatto" and
 * the page closes. Otherwise, taps and edit buttons open NewContattoPage with a list of the
 * client's shipping addresses. Deletions and additions change the client's own Contatti collection
 * and, for a client that isn't new, send it as "EditCliente". The save toolbar button sends the
 * client as "AddCliente" or "EditCliente" and then pops the page.
 */
using MelleZo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContattiPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// This is the same collection object as the client's Contatti, so Add and Remove here
        /// change the client directly.
        /// </summary>
        public ObservableCollection<Contatto> Items { get; set; }
        private Cliente _cliente;
        /// <summary>
        /// When true, tapping a contact returns it to the caller instead of opening it for editing.
        /// </summary>
        private bool _selection;
        public ContattiPage(Cliente cliente, bool selection = false)
        {
            InitializeComponent();
            _cliente = cliente;
            Items = cliente.Contatti;
            BindingContext = this;
            _selection = selection;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing and then reassigning the context makes the bindings re-read values edited
            // on pushed pages, because assigning the same object again would not raise a change.
            BindingContext = null;
            BindingContext = this;
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Contatto;
            if (item == null)
                return;
            if (_selection)
            {

                // The early return skips the manual deselect below, since the page is closing
                // anyway.
                MessagingCenter.Send(item, "SelectContatto");
                await Navigation.PopAsync();
                return;
            }
            else
            {
                // Copies the shipping addresses and puts the contact's own Sede instance in place
                // of any address with the same Id: addresses A(1) and B(2) with a contact Sede
                // B'(2) give A, B'.
                var sedi = _cliente.IndirizziSpedizione.ToList();
                if(item.Sede!=null)
                {
                    sedi.RemoveAll(o => o.Id == item.Sede.Id);
                    sedi.Add(item.Sede);
                }
                await Navigation.PushAsync(new NewContattoPage(item) { Sedi = sedi });

            }

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var item = (sender as Button).BindingContext as Contatto;
            if (item != null)
            { 
                // Builds the same address list as a tapped row does.
                var sedi = _cliente.IndirizziSpedizione.ToList();
                if (item.Sede != null)
                {
                    sedi.RemoveAll(o => o.Id == item.Sede.Id);
                    sedi.Add(item.Sede);
                }
                await Navigation.PushAsync(new NewContattoPage(item) { Sedi= sedi });
            }
        }
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var item = (sender as Button).BindingContext as Contatto;
            if (item != null)
            {
                if (await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla"))
                {
                    Items.Remove(item);
                    // A new client is announced only when it is saved, as AddCliente.
                    if (!_cliente.IsNuovo) MessagingCenter.Send(_cliente, "EditCliente");
                }
            }
        }
        
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "AddContatto");
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "EditContatto");
        }
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (this.aggiungi == sender)
            {
                MessagingCenter.Subscribe<Contatto>(this, "AddContatto", (contatto) =>
                {
                    // The handler removes itself on the first message, so each tap of the add
                    // button accepts at most one new contact.
                    MessagingCenter.Unsubscribe<Contatto>(this, "AddContatto");
                    // The contact is added only while this page's parent is still on the
                    // navigation stack.
                    if (Navigation.NavigationStack.Contains(Parent))
                    {
                        Items.Add(contatto);
                        if (!_cliente.IsNuovo) MessagingCenter.Send(_cliente, "EditCliente");
                    }
                }, null);
                var sedi = _cliente.IndirizziSpedizione.ToList();
                await Navigation.PushAsync(new NewContattoPage() { Sedi = sedi });
            }
            if (this.salva == sender)
            {
                
                // A new client is marked as no longer new before it is sent, so later changes go
                // out as EditCliente.
                if(_cliente.IsNuovo)
                {
                    _cliente.IsNuovo = false;
                    MessagingCenter.Send(_cliente, "AddCliente");
                }
                else
                    MessagingCenter.Send(_cliente, "EditCliente");
                await Navigation.PopAsync();
            }
        }
        async void Cell_Clicked(object sender, EventArgs e)
        {
            var item = (sender as Button).BindingContext as Contatto;
            if (item != null)
            {
                // Either branch only shows a message and no call is placed.
                if(!string.IsNullOrEmpty(item.Cellulare))
                    await DisplayAlert("Chiama cellulare", "Chiamata non realizzabile","OK");
                else
                    await DisplayAlert("Nessun numero", "Chiamata non realizzabile", "OK");
            }
        }
        
        async void Email_Clicked(object sender, EventArgs e)
        {
            var item = (sender as Button).BindingContext as Contatto;
            
            if (item != null)
            {
                // MailPage opens only when the personal email is non-empty.
                if (!string.IsNullOrEmpty(item.EmailPersonale))
                    await Navigation.PushAsync(new MailPage(email:item));
                else
                    await DisplayAlert("Nessun indirizzo email", "Operazione non realizzabile", "OK");
            }
        }
    }
}
