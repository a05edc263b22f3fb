/*
 * Shows the list of Argomento entries in one Corso and lets the user add, edit or remove them,
 * raising Salva with the whole Corso when the save toolbar item is tapped. Adding and editing both
 * open a NewArgomentoPage, whose own Salva event calls back into Page_Salva or Page_Modifica.
 * Those handlers replace the entry by Id and rebind the list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MelleZo.Models;

namespace MelleZo.Views.GARVEVEX
{
    public partial class ArgomentiPage : ContentPage
    {
        public Corso Item { get; set; }
        public bool Completa { get; set; }
        /// <summary>
        /// Read-only negation with no change notification of its own, so the handlers raise
        /// PropertyChanged for both names after each edit.
        /// </summary>
        public bool InCompleta => !Completa;

        public event EventHandler<Corso> Salva;

        public ArgomentiPage(Corso corso, bool completa = false)
        {
            InitializeComponent();
            Item = corso;

            Title = "Argomenti";
            this.AddCommonToolbar();
            Completa = completa;
            // Binding to the page itself lets the XAML reach Item, Completa and InCompleta
            // directly.
            BindingContext = this;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Identifies the tapped toolbar item by reference against the fields filled in by the
            // generated half.
            if (salva == sender)
            {
                Salva?.Invoke(this, Item);
            }
            else if (aggiungi == sender)
            {
                // A new entry starts with a fresh Guid id, 8:00, today's date and one hour.
                Argomento nuovo = new Argomento
                {
                    Id = Guid.NewGuid().ToString(),
                    Orario = new TimeSpan(8, 0, 0),
                    Data = DateTime.Today,
                    NumeroOre = 1
                };
                var page = new NewArgomentoPage(nuovo, Completa);
                page.Salva += Page_Salva;
                await Navigation.PushAsync(page);
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Argomento;
            if (item != null)
            {
                // Editing a clone leaves the listed entry untouched until the edit page raises
                // Salva.
                var clone = Serializzatore<Argomento>.BinaryClone(item);
                var page = new NewArgomentoPage(clone, Completa);
                page.Salva += Page_Modifica;
                await Navigation.PushAsync(page);

                // Clearing the selection lets the same row be tapped again.
                ItemsListView.SelectedItem = null;
            }
        }

        void Page_Modifica(object ss, Argomento ee)
        {
            // Replaces by Id: the old entry is removed and the new one appended, so an edited
            // entry moves to the end.
            var o = Item.Argomenti.Find(o2 => o2.Id == ee.Id);

            if (o != null)
                Item.Argomenti.Remove(o);
            Item.Argomenti.Add(ee);

            // Clearing ItemsSource first makes the ListView reload the same list instance after it
            // was changed in place.
            ItemsListView.ItemsSource = null;
            ItemsListView.ItemsSource = Item.Argomenti;

            OnPropertyChanged("Completa");
            OnPropertyChanged("InCompleta");
        }

        void Page_Salva(object ss, Argomento ee)
        {
            var o = Item.Argomenti.Find(o2 => o2.Id == ee.Id);

            if (o != null)
                Item.Argomenti.Remove(o);
            Item.Argomenti.Add(ee);

            ItemsListView.ItemsSource = null;
            ItemsListView.ItemsSource = Item.Argomenti;

            OnPropertyChanged("Completa");
            OnPropertyChanged("InCompleta");
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button Bottone = sender as Button;
            // Each row's delete button carries that row's Argomento as its BindingContext.
            Argomento contenuto = Bottone.BindingContext as Argomento;
            if (contenuto != null)
            {
                bool res = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezonato?", "Rimuovi", "Annulla");
                if (res)
                {
                    Item.Argomenti.Remove(contenuto);

                    ItemsListView.ItemsSource = null;
                    ItemsListView.ItemsSource = Item.Argomenti;
                }
            }
        }
    }
}
