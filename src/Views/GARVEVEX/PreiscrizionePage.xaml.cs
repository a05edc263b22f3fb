/*
 * Shows the pre-registrations for one course and lets the user refresh, add, delete or edit them,
 * or turn them all into a new classroom. The page is its own binding context. ReloadData filters
 * the shared view model's Items by the course Id, fills the list and recomputes Totale, and runs
 * on every appearance and after each change. Converting to a classroom copies the course, builds
 * the trainee list from the pre-registrations, stores the classroom, removes those
 * pre-registrations and opens the classroom page.
 */
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreiscrizionePage : ContentPage
    {
        public PreiscrizioniViewModel viewModel { get; set; }
        Corso Item { get; set; }
        public PreiscrizionePage(Corso item)
        {
            InitializeComponent();

            Item = item;

            viewModel = AppManager.Iscrizioni;

            Title = item.Descrizione;
            // The page itself is the binding context, so XAML bindings resolve against Totale and
            // viewModel on this class.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading here also refreshes the list after returning from the pages pushed by the
            // toolbar.
            ReloadData();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                ReloadData();
                return;
            }

            if (aggiungi == sender)
            {
                var page = new NewIscrizioneTabbedPage(Item.Id);
                page.Iscrizione +=
                    (ss, ee) =>
                {
                    // The new entry is tied to this course before it is stored, so the Id filter
                    // in ReloadData includes it.
                    ee.Corso = Item;
                    viewModel.AddItem(ee);
                    ReloadData();
                };
                await Navigation.PushAsync(page);
            }

            if (aula == sender)
            {
                var preiscrizioni = viewModel.Items.Where(o => o.Corso.Id == Item.Id);

                // Inside this block the name aula is the new classroom, shadowing the toolbar item
                // with the same name.
                var aula = new Aula()
                {
                    Id = Guid.NewGuid().ToString(),
                    DataInizio = DateTime.Today,
                    InCorso = true
                };

                aula.Corso = AppManager.Corsi.Duplica(Item);
                foreach (var item in aula.Corso.Argomenti)
                {
                    item.Data = DateTime.Today;
                    item.Orario = DateTime.Now.TimeOfDay;
                }

                foreach (var preiscrizione in preiscrizioni)
                {
                    if (preiscrizione.Corsista != null)
                    {
                        aula.Corsisti.Add(preiscrizione.Corsista);
                        continue;
                    }
                    // A pre-registration without a named trainee expands into Partecipanti
                    // placeholder trainees copied from its company; for example Partecipanti 3
                    // yields three entries named "Corsista di " plus the company name, and 0
                    // yields none.
                    for (int i = 0; i < preiscrizione.Partecipanti; i++)
                        aula.Corsisti.Add(new Corsista()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Azienda = preiscrizione.Azienda,
                            CAP = preiscrizione.Azienda.CAP,
                            Citta = preiscrizione.Azienda.Citta,
                            Indirizzo = preiscrizione.Azienda.Indirizzo,
                            Nome = "Corsista di " + preiscrizione.Azienda.Nome
                        });
                }

                AppManager.Aule.AddItem(aula);

                // The preiscrizioni query is deferred, so it is read above before any removal, and
                // here it is copied with ToList so RemoveItem doesn't change Items while the query
                // is still enumerating them.
                foreach (var item in preiscrizioni.ToList())
                    viewModel.RemoveItem(item);

                var page = new NewAulaTabbedPage(aula);

                await Navigation.PushAsync(page);
            }
        }
        public int Totale { get; set; }
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Preiscrizione;

            if (item == null) return;
            // Clearing the selection lets the same row be tapped again; selecting does nothing
            // else.
            ItemsListView.SelectedItem = null;

        }
        void ReloadData()
        {
            // Clearing ItemsSource first makes the list drop the old rows before the new sorted
            // copy is set.
            ItemsListView.ItemsSource = null;
            var items = viewModel.Items.Where(o => o.Corso.Id == Item.Id);
            ItemsListView.ItemsSource = items.OrderBy(o => o.Data).ToList();
            Totale = (items.Sum(o => o.Partecipanti));
            // Totale has no change notification of its own, so it is raised by hand; two entries
            // with 2 and 3 participants give 5.
            OnPropertyChanged("Totale");
        }
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            // The row's binding context identifies which pre-registration the delete button
            // belongs to.
            var iscrizone = button.BindingContext as Preiscrizione;

            if (iscrizone != null)
            {
                var elimina = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (elimina)
                {
                    viewModel.RemoveItem(iscrizone);
                    ReloadData();
                }
            }
        }
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            var moduloCorsista = entry.BindingContext as Preiscrizione;

            if (moduloCorsista == null)
                return;

            int val = 1;
            // TryParse writes 0 on failure, so empty or non-numeric text sets Partecipanti to 0,
            // not 1.
            int.TryParse(e.NewTextValue, out val);
            // The message is sent only when the count actually changes, so text set to the same
            // value sends nothing.
            if (val != moduloCorsista.Partecipanti)
            {
                moduloCorsista.Partecipanti = val;
                MessagingCenter.Send(moduloCorsista, "EditPreiscrizione");
            }
        }
    }
}
