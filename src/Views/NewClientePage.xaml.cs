/*
 * Creates or edits a customer record and binds the page to itself, so the XAML reads Item,
 * Province and CausaleNomi. Child pages for contacts and shipping addresses report changes through
 * MessagingCenter messages, which this page applies to Item's lists. When an existing customer is
 * being edited, each such change is re-sent as "EditCliente". Saving checks the required fields,
 * then sends "AddCliente" or "EditCliente" and pops the page. The constructors subscribe to the
 * messages, and any handler that finds neither the page nor its parent on the navigation stack
 * unsubscribes them all.
 */
using FatturaElettronica.Tabelle;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewClientePage : ContentPage, ICleanUp
    {
        public Models.Cliente Item { get; set; }
        /// <summary>
        /// True only when creating a customer. It picks "AddCliente" over "EditCliente" on save and
        /// stops child changes from being re-sent before that save.
        /// </summary>
        private bool nuovo;

        public NewClientePage()
        {
            InitializeComponent();
            nuovo = true;
            // The new customer gets a fresh GUID Id and the next code offered by the customer
            // list.
            Item = new Models.Cliente { Id = Guid.NewGuid().ToString(), Codice = AppManager.Clienti.GetNextCode() };
            BindingContext = this;
            Title = "Nuovo";
            // Other workstation types still see the page, but every control on it is disabled.
            if (AppManager.Postazione != TipoPostazione.Amministrativa
                && AppManager.Postazione != TipoPostazione.Dirigente)
                IsEnabled = false;
            // Subscribing comes after Item is set, because every handler changes Item's lists.
            AddHandler();
        }

        /// <summary>
        /// Item is the caller's object, so edits apply to it directly. Passing isnuovo true makes
        /// Save send "AddCliente" for an object that already exists.
        /// </summary>
        public NewClientePage(Models.Cliente cliente, bool isnuovo = false)
        {
            InitializeComponent();
            Item = cliente;
            Provincia provincia;
            if (string.IsNullOrEmpty(Item.Codice))
                Item.Codice = AppManager.Clienti.GetNextCode();
            // A province longer than two characters is treated as a full name and matched
            // case-insensitively against the table's names. A match is replaced by its code, while
            // an unmatched name is kept as it is.
            if (Item.Provincia?.Length > 2)
            {
                provincia = new Provincia();
                var p = provincia.List.FirstOrDefault(o => o.Nome.ToLower() == Item.Provincia.ToLower());
                if (p!=null)
                    Item.Provincia = p.Codice;
            }
            BindingContext = this;
            // Set after the name-to-code step, so the picker selects the normalized code.
            prov.SelectedItem = Item.Provincia;
            Title = "Modifica";
            if (AppManager.Postazione != TipoPostazione.Amministrativa
                && AppManager.Postazione != TipoPostazione.Dirigente)
                IsEnabled = false;
            this.nuovo = isnuovo;
            AddHandler();
        }

        /// <summary>
        /// Each read builds a new Provincia and a new list of codes.
        /// </summary>
        public List<string> Province => new Provincia().Codici.ToList();

        /// <summary>
        /// RegimeFiscale enum names, split at camel-case boundaries for display.
        /// </summary>
        public List<string> CausaleNomi => Enum.GetNames(typeof(RegimeFiscale))
            .Select(b => b.SplitCamelCase()).ToList();

        /// <summary>
        /// Each handler has three outcomes. If neither the page nor its parent is on the navigation
        /// stack, the page unsubscribes. If the page is on the stack or is the current tab of a
        /// TabbedPage parent, it applies the change. Otherwise it ignores the message.
        /// </summary>
        void AddHandler() {
            MessagingCenter.Subscribe<Models.Contatto>(this, "EditContatto", (contatto) =>
            {
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) { RemoveHandler(); }
                else if (Navigation.NavigationStack.Contains(this) || (Parent as TabbedPage)?.CurrentPage == this)
                {
                    // Matching is by Id. The old entry is replaced at the same index, so the list
                    // order is kept, e.g. editing the second of three contacts leaves it second.
                    var toRefreshItem = Item.Contatti.Where(arg => arg.Id == contatto.Id).FirstOrDefault();

                    if (toRefreshItem != null)
                    {
                        int index = Item.Contatti.IndexOf(toRefreshItem);
                        Item.Contatti.RemoveAt(index);
                        Item.Contatti.Insert(index, contatto);
                    }

                    // Even when no Id matched, an existing customer is still re-sent as
                    // "EditCliente".
                    if (!nuovo) MessagingCenter.Send(Item, "EditCliente");
                }
            });
            MessagingCenter.Subscribe<Models.Contatto>(this, "AddContatto", (contatto) =>
            {
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) { RemoveHandler(); }
                else if (Navigation.NavigationStack.Contains(this) || (Parent as TabbedPage)?.CurrentPage == this)
                {
                    // Added without checking for a duplicate Id.
                    Item.Contatti.Add(contatto);
                    if (!nuovo) MessagingCenter.Send(Item, "EditCliente");
                }
            });
            MessagingCenter.Subscribe<Models.Contatto>(this, "DeleteContatto", (contatto) =>
            {
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) { RemoveHandler(); }
                else if (Navigation.NavigationStack.Contains(this) || (Parent as TabbedPage)?.CurrentPage == this)
                {
                    var toRefreshItem = Item.Contatti.Where(arg => arg.Id == contatto.Id).FirstOrDefault();

                    // An unknown Id removes nothing.
                    if (toRefreshItem != null) Item.Contatti.Remove(toRefreshItem);
                    if (!nuovo) MessagingCenter.Send(Item, "EditCliente");
                }
            });

            MessagingCenter.Subscribe<Models.IndirizzoSpedizione>(this, "AddIndirizzo", (indirizzo) =>
            {
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) { RemoveHandler(); }
                else if (Navigation.NavigationStack.Contains(this) || (Parent as TabbedPage)?.CurrentPage == this)
                {
                    Item.IndirizziSpedizione.Add(indirizzo);
                    if (!nuovo) MessagingCenter.Send(Item, "EditCliente");
                }
            });
            MessagingCenter.Subscribe<Models.IndirizzoSpedizione>(this, "EditIndirizzo", (indirizzo) =>
            {
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) { RemoveHandler(); }
                else if (Navigation.NavigationStack.Contains(this) || (Parent as TabbedPage)?.CurrentPage == this)
                {
                    // Same in-place replacement by Id as for contacts.
                    var toRefreshItem = Item.IndirizziSpedizione.Where(arg => arg.Id == indirizzo.Id).FirstOrDefault();

                    if (toRefreshItem != null)
                    {
                        int index = Item.IndirizziSpedizione.IndexOf(toRefreshItem);
                        Item.IndirizziSpedizione.RemoveAt(index);
                        Item.IndirizziSpedizione.Insert(index, indirizzo);
                    }

                    if (!nuovo) MessagingCenter.Send(Item, "EditCliente");
                }
            });
            MessagingCenter.Subscribe<Models.IndirizzoSpedizione>(this, "DeleteIndirizzo", (indirizzo) =>
            {
                if (!Navigation.NavigationStack.Contains(this) && !Navigation.NavigationStack.Contains(Parent)) { RemoveHandler(); }
                else if (Navigation.NavigationStack.Contains(this) || (Parent as TabbedPage)?.CurrentPage == this)
                {
                    var toRefreshItem = Item.IndirizziSpedizione.Where(arg => arg.Id == indirizzo.Id).FirstOrDefault();

                    if (toRefreshItem != null) Item.IndirizziSpedizione.Remove(toRefreshItem);
                    if (!nuovo) MessagingCenter.Send(Item, "EditCliente");
                }
            });
        }
        /// <summary>
        /// Drops the same six message/type pairs that AddHandler registers.
        /// </summary>
        void RemoveHandler() {
            MessagingCenter.Unsubscribe<Models.Contatto>(this, "EditContatto");
            MessagingCenter.Unsubscribe<Models.Contatto>(this, "AddContatto");
            MessagingCenter.Unsubscribe<Models.Contatto>(this, "DeleteContatto");
            MessagingCenter.Unsubscribe<Models.IndirizzoSpedizione>(this, "EditIndirizzo");
            MessagingCenter.Unsubscribe<Models.IndirizzoSpedizione>(this, "AddIndirizzo");
            MessagingCenter.Unsubscribe<Models.IndirizzoSpedizione>(this, "DeleteIndirizzo");
        }

        /// <summary>
        /// The contact page receives a binary clone, so its edits reach Item only through the
        /// "EditContatto" message.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Models.Contatto;
            if (item != null)
            {
                var sedi = Item.IndirizziSpedizione.ToList();
                // The contact's own sede replaces any address with the same Id. For example, with
                // addresses A and B and a sede that is a copy of B, the list becomes A and then
                // that copy.
                if (item.Sede != null)
                {
                    sedi.RemoveAll(o => o.Id == item.Sede.Id);
                    sedi.Add(item.Sede);
                }
                // The selection is cleared after the push, so the same row can be tapped again.
                await Navigation.PushAsync(new NewContattoPage(Serializzatore<Models.Contatto>.BinaryClone(item)) { Sedi = sedi });
                ((ListView)sender).SelectedItem = null;
            }
        }
        async void OnIndiSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Models.IndirizzoSpedizione;
            if (item != null)
            {
                // A clone here too; changes return via "EditIndirizzo".
                await Navigation.PushAsync(new NewIndirizzoPage(Serializzatore<Models.IndirizzoSpedizione>.BinaryClone(item)));
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// One handler serves three toolbar items, chosen by their Text. Renaming an item in the
        /// XAML makes its branch unreachable.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            var item = sender as ToolbarItem;

            if (item.Text == "Salva")
            {
                // The province is read from the picker first, so the checks below see the current
                // choice.
                Item.Provincia = prov.SelectedItem as string;
                var msg = "";
                if (string.IsNullOrEmpty(Item.Nome))
                {
                    msg += "Indicare la Ragione Sociale\r";
                }
                if (string.IsNullOrEmpty(Item.Indirizzo))
                {
                    msg += "Indicare un indirizzo\r";
                }
                if (string.IsNullOrEmpty(Item.CAP))
                {
                    msg += "Indicare il CAP\r";
                }
                if (string.IsNullOrEmpty(Item.Citta))
                {
                    msg += "Indicare la Città\r";
                }
                if (string.IsNullOrEmpty(Item.Provincia))
                {
                    msg += "Indicare la provincia\r";
                }
                // Either the VAT number or the tax code is enough.
                if (string.IsNullOrEmpty(Item.PartitaIVA) && string.IsNullOrEmpty(Item.CodiceFiscale))
                {
                    msg += "Indicare la Partita IVA o il Codice Fiscale\r";
                }
                // Every missing field is listed in one alert, separated by \r, and nothing is sent
                // or saved.
                if (msg.Length > 0)
                {
                    await DisplayAlert("Inserimento dati", msg, "OK");
                    return;
                }
                // IsNuovo is cleared before the object is sent to subscribers.
                Item.IsNuovo = false;
                if (nuovo)
                    MessagingCenter.Send(Item, "AddCliente");
                else
                    MessagingCenter.Send(Item, "EditCliente");
                await Navigation.PopAsync();
                msg = null;
            }
            else if (item.Text == "Aggiungi Contatto")
            {
                // The new contact's sede choices are the customer's current shipping addresses.
                await Navigation.PushAsync(new NewContattoPage
                {
                    Sedi = Item.IndirizziSpedizione.ToList()
                });
            }
            else if (item.Text == "Aggiungi Indirizzo")
            {
                await Navigation.PushAsync(new NewIndirizzoPage());
            }
        }

        async void Nav_Clicked(object sender, EventArgs e)
        {
            var item = Item;
            // The position comes from a platform service resolved through DependencyService, which
            // is given the parent page.
            item.Posizione = await DependencyService.Get<Services.IGetLocation>()
                .GetLocation(this.Parent as Page);
            item = null;
            // Item itself is not replaced, so this notification makes bindings on Item re-read it,
            // including Posizione.
            OnPropertyChanged("Item");
        }

        /// <summary>
        /// The delete button sits in a list row, and its BindingContext is that row's contact.
        /// After confirmation, the page's own "DeleteContatto" subscription removes it.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var item = button.BindingContext as Models.Contatto;
            if (item != null)
            {
                var delete = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (delete)
                    MessagingCenter.Send(item, "DeleteContatto");
            }
        }

        /// <summary>
        /// Same flow for shipping addresses, handled by the "DeleteIndirizzo" subscription.
        /// </summary>
        async void Button_Indi_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var item = button.BindingContext as Models.IndirizzoSpedizione;
            if (item != null)
            {
                var delete = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (delete)
                    MessagingCenter.Send(item, "DeleteIndirizzo");
            }
        }

        public void CleanUp()
        {
        }
    }
}
