/*
 * Provides a page for creating or editing a service invoice, held in Item and bound to the XAML
 * through the page itself. The parameterless constructor builds a new document and takes its
 * number from AppManager.DDTUscita, while the other constructor wraps an existing one. Child pages
 * for services and clients send their results back through MessagingCenter. Each subscription is
 * made just before the child page is pushed and is dropped on the first message it receives, and
 * CleanUp removes any that are still pending. Saving and printing both require a client and at
 * least one service before anything is stored.
 */
using Newtonsoft.Json;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocServiziUscitaPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Set only by the second constructor; when true, printing marks the first client contact
        /// with "elettronica".
        /// </summary>
        private bool _efat;

        public DocumentoUscita Item { get; set; }

        public NewDocServiziUscitaPage()
        {
            InitializeComponent();

            Item = new DocumentoUscita()
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoUscita.Fattura,
                Nuovo = true,
                IsServizio = true,

                DataCreazione = DateTime.Now
            };

            // The number depends on both the causale and the year of Data, so these must be set
            // before this call.
            Item.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);

            // The page is its own binding context, so the XAML binds through Item paths and
            // raising PropertyChanged for Item refreshes them.
            BindingContext = this;

            this.AddCommonToolbar();
            Title = "Fattura di servizi";
        }

        public NewDocServiziUscitaPage(DocumentoUscita fattura, bool efat = false)
        {
            _efat = efat;
            InitializeComponent();

            Item = fattura;

            BindingContext = this;

            this.AddCommonToolbar();
            Title = "Fattura di servizi";
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var item = sender as ToolbarItem;

            // Actions are chosen by the toolbar item's visible Text, so these strings must match
            // the toolbar labels.
            if (item.Text == "Salva")
            {
                // An empty string means the checks passed; only the first failed check is
                // reported.
                var result = "";

                if (Item.Cliente == null)
                    result = "Inserire il cliente";

                else if (Item.Servizi.Count == 0)
                    result = "Inserire almeno un servizio";

                if (result != "")
                {
                    await DisplayAlert(" Inserimento dati", result, "Ok");
                    return;
                }
                AppManager.DDTUscita.SalvaDocumento(Item);

                await Navigation.PopAsync();
            }
            else if (item.Text == "Stampa")
            {
                var result = "";

                if (Item.Cliente == null)
                    result = "Inserire il cliente";

                else if (Item.Servizi.Count == 0)
                    result = "Inserire almeno un servizio";

                if (result != "")
                {
                    await DisplayAlert(" Inserimento dati", result, "Ok");
                    return;
                }

                // The document is saved before printing, so printing always stores the current
                // state first.
                AppManager.DDTUscita.SalvaDocumento(Item);
                Contatto contatto = null;

                // If Cliente is null, the null-conditional makes the comparison false, leaving
                // contatto null.
                if (Item.Cliente?.Contatti.Count > 0)
                    contatto = Item.Cliente.Contatti[0];
                if (_efat && contatto != null)
                    contatto.Note = "elettronica";

                // The contact may be null here when the client has no contacts.
                await DependencyService.Get<IStampa>().Stampa(Item, contatto, Parent as Page);

            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Servizio item)
            {
                // Subscribes before pushing the child page, so its reply cannot arrive with no
                // listener.
                MessagingCenter.Subscribe<Servizio>(this, "EditServizio", (select) =>
                {
                    MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");

                    // Results that arrive after this page has left the navigation stack are
                    // ignored.
                    if (!Navigation.NavigationStack.Contains(this))
                        return;

                    if (select != null)
                    {
                        // Matching by Id makes the edited copy replace the original entry instead
                        // of adding a duplicate.
                        var old = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                        if (old != null)
                            Item.Servizi.Remove(old);
                        Item.Servizi.Add(select);

                        OnPropertyChanged(nameof(Item));
                    }
                }, null);


                // The child page edits a clone, so leaving it without sending a message leaves the
                // listed service unchanged.
                var copia = Serializzatore<Servizio>.BinaryClone(item);
                NewServizioPage newListPage = new NewServizioPage(copia);
                await Navigation.PushAsync(newListPage);

                // Clearing the selection lets the same row be tapped again, because ItemSelected
                // fires only when the selection changes.
                ServiziListView.SelectedItem = null;
            }
        }

        async void Fornitore_Clicked(object sender, EventArgs e)
        {
            // Only acts when the event comes from the infos element; the client is reloaded by Id
            // before its accounts page opens.
            if (sender == infos && Item.Cliente != null)
            {
                var cliente = AppManager.Clienti.GetItem(Item.Cliente.Id);
                if (cliente != null)
                    await Navigation.PushAsync(new SituazioneContabilePage(cliente));
            }
        }


        async void Cliente_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");

                if (!Navigation.NavigationStack.Contains(this))
                    return;

                if (select != null)
                    Item.Cliente = select;

                // Raised even when no client was chosen, which only refreshes the bindings.
                OnPropertyChanged(nameof(Item));
            }, null);

            await Navigation.PushAsync(new ClientiPage(true));
        }

        private void Ste_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!(sender is Stepper stepper))
                return;

            if (!(stepper.BindingContext is Servizio item))
                return;

            // Each step changes the price by one cent, whatever the stepper's own increment; for
            // example, stepping up from 10.00 gives 10.01.
            item.Prezzo += e.NewValue > e.OldValue ? 0.01M : -0.01M;
            OnPropertyChanged(nameof(Item));
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Servizio>(this, "AddServizio", (select) =>
            {
                MessagingCenter.Unsubscribe<Servizio>(this, "AddServizio");

                if (!Navigation.NavigationStack.Contains(this))
                    return;

                if (select != null)
                {
                    // New services are also matched by Id, so a returned service whose Id is
                    // already in the list replaces that entry.
                    var old = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (old != null)
                        Item.Servizi.Remove(old);

                    Item.Servizi.Add(select);

                    OnPropertyChanged(nameof(Item));
                }
            }, null);

            var newListPage = new NewServizioPage();
            await Navigation.PushAsync(newListPage);
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            if (sender is Button button)
            {
                if (button.BindingContext is Servizio model)
                {
                    // The service is removed only when the user confirms with "Elimina".
                    var result = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                    if (result)
                    {
                        Item.Servizi.Remove(model);
                        OnPropertyChanged(nameof(Item));
                    }
                }
            }
        }

        /// <summary>
        /// Removes any subscriptions left open when a child page was closed without sending its
        /// message.
        /// </summary>
        public void CleanUp()
        {
            //pulisco se c'erano sottoscrizioni 
            MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Servizio>(this, "AddServizio");
        }
    }
}
