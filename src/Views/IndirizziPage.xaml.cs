/*
 * Shows a customer's shipping addresses as a bound list and lets the user edit, delete, navigate
 * to or add an address, then save the customer. In selection mode, tapping an address sends it on
 * the "SelectIndirizzo" message and pops back; otherwise it opens a detail page. Changes go
 * straight into the customer's own address collection. A customer not flagged IsNuovo is announced
 * with "EditCliente" after each delete or add. Adding subscribes to "AddIndirizzo" just before
 * pushing the entry page; the handler unsubscribes itself, and CleanUp removes any leftover
 * subscription.
 */
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndirizziPage : ContentPage, ICleanUp
    {
        Cliente _cliente;
        bool _selection;

        public ObservableCollection<IndirizzoSpedizione> Items { get; set; }

        public IndirizziPage(Cliente cliente, bool selection = false)
        {
            InitializeComponent();

            _cliente = cliente;

            // Items refers to the customer's own collection, so the Remove and Add calls below
            // change the customer directly.
            Items = cliente.IndirizziSpedizione;

            BindingContext = this;
            Title = "Indirizzi";

            _selection = selection;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Setting BindingContext to null and back makes every binding read its values again,
            // so changes made on pushed pages show when this page returns.
            BindingContext = null;
            BindingContext = this;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var indirizzo = args.SelectedItem as IndirizzoSpedizione;

            if (indirizzo != null)
            {
                if (_selection)
                {
                    MessagingCenter.Send(indirizzo, "SelectIndirizzo");
                    await Navigation.PopAsync();
                }
                else
                {
                    await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(indirizzo)));

                    // Clearing the selection lets the same row be tapped again; a still-selected
                    // row would raise no SelectedItemChanged.
                    ItemsListView.SelectedItem = null;
                }
            }
        }        

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            var cmd = sender as Button;

            // The address is read from the button's BindingContext; if it is not an
            // IndirizzoSpedizione, nothing happens.
            var indirizzo = cmd.BindingContext as IndirizzoSpedizione;

            if (indirizzo != null)
            {
                await Navigation.PushAsync(new NewIndirizzoPage(indirizzo));

                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(System.Object sender, System.EventArgs e)
        {
            var cmd = sender as Button;

            var indirizzo = cmd.BindingContext as IndirizzoSpedizione;

            if (indirizzo != null)
            {
                var answer = await DisplayAlert("Eliminazione", $"Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer)
                {
                    Items.Remove(indirizzo);
                    // A customer still flagged IsNuovo gets no EditCliente here; it is sent once,
                    // as AddCliente, when saved.
                    if (!_cliente.IsNuovo) MessagingCenter.Send(_cliente, "EditCliente");
                }
            }    
        }

        async void Button_Clicked_2(System.Object sender, System.EventArgs e)
        {
            var cmd = sender as Button;

            var indirizzo = cmd.BindingContext as IndirizzoSpedizione;

            if (indirizzo != null)
            {
                // Parent as Page passes the containing page, or null if the parent is not a Page.
                await DependencyService.Get<IGetLocation>().NavigaVerso(indirizzo, Parent as Page);
            }               
        }

        async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            if (aggiungi == sender)
            {
                // The subscription is made only when adding, so the callback belongs to this one
                // trip to the entry page.
                MessagingCenter.Subscribe<IndirizzoSpedizione>(this, "AddIndirizzo", (indirizzo) =>
                {
                    AggiungiIndirizzo(indirizzo);
                });
                await Navigation.PushAsync(new NewIndirizzoPage(_cliente));
            }
            else if (salva == sender)
            {
                if (_cliente.IsNuovo)
                {
                    // IsNuovo is cleared before sending, so this customer sends AddCliente only
                    // once and later saves send EditCliente.
                    _cliente.IsNuovo = false;
                    MessagingCenter.Send(_cliente, "AddCliente");
                }
                else
                {
                    MessagingCenter.Send(_cliente, "EditCliente");
                }
                await Navigation.PopAsync();
            }
        }

        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "AddIndirizzo");
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "EditIndirizzo");
        }

        void AggiungiIndirizzo(IndirizzoSpedizione indirizzo)
        {
            // Unsubscribing first means one subscription adds at most one address, even if the
            // message is sent again.
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "AddIndirizzo");

            var existingPages = Navigation.NavigationStack;

            // The address is dropped when neither this page nor its parent is still on the
            // navigation stack.
            if (!existingPages.Contains(Parent) && !existingPages.Contains(this))
                return;

            Items.Add(indirizzo);

            if (!_cliente.IsNuovo) MessagingCenter.Send(_cliente, "EditCliente");
        }
    }
}
