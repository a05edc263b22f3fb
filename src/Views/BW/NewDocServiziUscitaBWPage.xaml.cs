/*
 * A Xamarin.Forms page for creating or editing an outgoing pro forma document held in Item, with
 * its customer, referrer, services and warehouse products. Child pages for picking or editing
 * entries report back either through events (Salva, Seleziona) or through MessagingCenter
 * subscriptions that unsubscribe themselves on their first reply. Each reply updates Item and then
 * raises OnPropertyChanged("Item") so the bindings refresh. Products are kept in both Servizi and
 * ListaProdotti and matched by Id, so an edit replaces the entry in both lists. The toolbar
 * validates the customer and the services before it saves, prints or prints a label.
 */
using MelleZo.Util;
using MelleZo.Models;
using MelleZo.Models.BW;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocServiziUscitaBWPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Root of the bindings: BindingContext is the page itself, so the XAML reaches the
        /// document through this property.
        /// </summary>
        public DocumentoUscita Item { get; set; }

        public NewDocServiziUscitaBWPage()
        {
            InitializeComponent();

            // A new document gets a fresh Guid id, the current time and the Fattura cause, and is
            // flagged Nuovo so that a later change of cause renumbers it.
            Item = new DocumentoUscita
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoUscita.Fattura,
                Nuovo = true,
                IsServizio = true,
                DataCreazione = DateTime.Now
            };

            // Imposta il prossimo numero
            Item.Numero = AppManager.FattureProForma.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);

            // The referrer picker list starts with a placeholder "Nessuno" at index 0, so index 0
            // means no referrer. For example, entities A and B give [Nessuno, A, B], and choosing
            // B is index 2.
            var l = new List<Ente>();
            l.Add(new Ente { Nome = "Nessuno" });
            l.AddRange(AppManager.Enti.Items);

            segnalato.ItemsSource = l;
            segnalato.SelectedIndex = 0;

            // Set after the picker is filled, so the bindings resolve Item, CausaleNomi and the
            // DDT flags against this page.
            BindingContext = this;

            this.AddCommonToolbar();

            Title = "Fattura Pro Forma";

            // Visibilità virtuale in base a se forfettario oppure no
            marca_stack.IsVisible = AppManager.Forfettario;
        }

        /// <summary>
        /// Opens an existing document. It keeps its number and cause, and the title follows the
        /// cause.
        /// </summary>
        public NewDocServiziUscitaBWPage(DocumentoUscita fattura)
        {
            InitializeComponent();

            Item = fattura;

            var l = new List<Ente>();
            l.Add(new Ente { Nome = "Nessuno" });
            l.AddRange(AppManager.Enti.Items);

            segnalato.ItemsSource = l;

            // The referrer is looked up again by Id in AppManager.Enti, the same collection that
            // fills the picker, so the selection uses that collection's entry and not the object
            // stored on the document.
            if (Item.SegnalatoDa != null)
            {
                var i = AppManager.Enti.GetItem(Item.SegnalatoDa.Id);
                segnalato.SelectedItem = i;
            }
            else
                segnalato.SelectedIndex = 0;

            BindingContext = this;

            this.AddCommonToolbar();

            Title = $"{fattura.Causale.ToString().SplitCamelCase()} Pro Forma";

            // Visibilità virtuale in base a se forfettario oppure no
            marca_stack.IsVisible = AppManager.Forfettario;
        }

        /// <summary>
        /// One display name for each enum member, in the order GetEnumNames returns them, with each
        /// name passed through SplitCamelCase.
        /// </summary>
        public List<string> CausaleNomi => typeof(CausaleDocumentoUscita).GetEnumNames().Select(b => b.SplitCamelCase()).ToList();

        //Un documento nuovo prende il numero successivo della causale scelta
        private void Causale_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a new document is renumbered. The number depends on both the cause and the year
            // of Data, so different causes keep separate sequences.
            if (Item.Nuovo)
                Item.Numero = AppManager.FattureProForma.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);
            Title = $"{Item.Causale.ToString().SplitCamelCase()} Pro Forma";
            OnPropertyChanged("Item");
        }

        /// <summary>
        /// The three actions are told apart only by the toolbar item's Text, so renaming a toolbar
        /// label in the XAML silently disables its branch here.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var toolbar = sender as ToolbarItem;

            if (toolbar.Text == "Salva")
            {
                // Checks run in order and only the first error is shown: a missing customer hides
                // a missing service.
                string Error = "";
                if (Item.Cliente == null)
                    Error = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    Error = "Inserire almeno un servizio";

                if (Error != "")
                {
                    await DisplayAlert(" Inserimento dati",Error, "Ok");
                    return;
                }

                // Leggi la segnalazione
                if (segnalato.SelectedIndex > 0)
                    Item.SegnalatoDa = segnalato.SelectedItem as Ente;
                else
                    Item.SegnalatoDa = null;

                // Salva nel database
                AppManager.FattureProForma.SalvaDocumentoBW(Item);

                // The page closes only after a save that passed validation.
                await Navigation.PopAsync();
            }
            else
            if (toolbar.Text == "Stampa")
            {

                string Error = "";
                if (Item.Cliente == null)
                    Error = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    Error = "Inserire almeno un servizio";

                if (Error != "")
                {
                    await DisplayAlert(" Inserimento dati", Error, "Ok");
                    return;
                }

                // Leggi la segnalazione
                if (segnalato.SelectedIndex > 0)
                    Item.SegnalatoDa = segnalato.SelectedItem as Ente;
                else
                    Item.SegnalatoDa = null;

                // Printing saves first, so the printed document matches what is stored.
                AppManager.FattureProForma.SalvaDocumentoBW(Item);

                Contatto c = null;

                // The first contact of the customer, if any, is passed to the printer. Otherwise
                // null is passed.
                if (Item.Cliente?.Contatti.Count > 0)
                    c = Item.Cliente.Contatti[0];

                await DependencyService.Get<IStampa>().Stampa(Item, c, Parent as Page);
            }
            else
            if (toolbar.Text == "Stampa Etichetta")
            {

                // Label printing validates like the other actions, but it does not save and does
                // not read the referrer picker.
                string Error = "";
                if (Item.Cliente == null)
                    Error = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    Error = "Inserire almeno un servizio";

                if (Error != "")
                {
                    await DisplayAlert(" Inserimento dati", Error, "Ok");
                    return;
                }

                Contatto c = null;

                if (Item.Cliente?.Contatti.Count > 0)
                    c = Item.Cliente.Contatti[0];

                await DependencyService.Get<IStampa>().StampaEtichetta(Item, Parent as Page, 1);
            }
        }

        // Selezione articoli
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Setting ServiziListView.SelectedItem to null below raises this event again with a
            // null item, and this guard ends that second call.
            var item = args.SelectedItem as Servizio;
            if (item == null)
                return;

            // Se l'articolo è su magazzino allora apri quello
            var prod = Item.ListaProdotti.Find(o => o.Id == item.Id);
            // An Id found in ListaProdotti marks a warehouse product, which opens the article
            // editor. Anything else is a plain service and opens the service editor.
            if (prod!=null)
            {
                var page = new NewArticoloBWPage(prod);
                // The saved article replaces any entry with the same Id in both lists and is
                // appended at the end, so an edited row moves to the bottom of the list.
                page.Salva += (sendi, select) =>
                {
                    if (select != null)
                    {
                        // Rimuove l'elemento di lista se presente
                        var ser = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                        if (ser != null)
                            Item.Servizi.Remove(ser);

                        // Rimuove l'entry dalla lista se presente
                        var pro = Item.ListaProdotti.Find(o => o.Id == select.Id);
                        if (pro != null)
                            Item.ListaProdotti.Remove(pro);

                        Item.Servizi.Add(select);
                        Item.ListaProdotti.Add(select);

                        OnPropertyChanged("Item");
                    }
                };

                await Navigation.PushAsync(page);

                // Clearing the selection lets the same row be tapped again.
                ServiziListView.SelectedItem = null;
            }
            else
            {
                // Responsa modifica
                MessagingCenter.Subscribe<Servizio>(this, "EditServizio", (select) => {
                    // Unsubscribing first means only one reply is handled for each edit.
                    MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");

                    if (select != null)
                    {
                        // Rimuove l'elemento di lista se presente
                        var el = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                        if (el != null)
                            Item.Servizi.Remove(el);

                        Item.Servizi.Add(select);

                        OnPropertyChanged("Item");
                    }
                });

                // The editor works on a binary clone, so backing out leaves the listed service
                // untouched. A confirmed edit replaces the original by Id.
                var page = new NewServizioPage(Serializzatore<Servizio>.BinaryClone(item));
                await Navigation.PushAsync(page);

                ServiziListView.SelectedItem = null;
            }
        }

        // Questo documento può accettare i DDT
        public bool IsDDTSelectable => Item.Causale == CausaleDocumentoUscita.FatturaDifferita;

        /// <summary>
        /// The inverse of IsDDTSelectable, kept as a separate property for bindings.
        /// </summary>
        public bool NotDDTSelectable => Item.Causale != CausaleDocumentoUscita.FatturaDifferita;

        // Riferisci
        private async void Ddt_Clicked(object sender, EventArgs e)
        {
            // This subscription stays active across replies until a reply arrives while the page's
            // parent is still in the navigation stack.
            MessagingCenter.Subscribe<GruppoDDT>(this, "NewGruppoDDT", (gruppo) =>
            {
                // Responsa alla finestra di selezione DDT
                if (!Navigation.NavigationStack.Contains(Parent)) return;

                // Handles only one reply per selection.
                MessagingCenter.Unsubscribe<GruppoDDT>(this, "NewGruppoDDT");

                // The chosen DDT group replaces all references, services and products rather than
                // merging with them.
                Item.Riferiti.Clear();
                Item.Servizi.Clear();
                Item.ListaProdotti.Clear();

                foreach (var doc in gruppo)
                {
                    Item.Riferiti.Add(doc.Documento.Id);

                    foreach (var se in doc.Documento.Servizi)
                    {
                        Item.Servizi.Add(se);
                    }

                    // Only DDTs that are DocumentoUscita contribute warehouse products. Their
                    // services are added regardless.
                    if (doc.Documento is DocumentoUscita dd)
                    {
                        Item.ListaProdotti.AddRange(dd.ListaProdotti);
                    }
                }

                if (gruppo.Count > 0)
                {
                    // The customer is taken from the first DDT. If that DDT is not a
                    // DocumentoUscita, Cliente becomes null.
                    var bcli = gruppo[0].Documento as DocumentoUscita;
                    Item.Cliente = bcli?.Cliente;

                    OnPropertyChanged("Item");
                }
            });

            // Passes the current references so the selection page knows which DDTs are already
            // linked.
            await Navigation.PushAsync(new SelectDDTOutPage(Item.Riferiti, CausaleDocumentoUscita.DDT));
            
        }

        // Seleziona fornitore
        private async void Fornitore_Clicked(object sender, EventArgs e)
        {
            // Acts only for the infos button with a customer set, and reloads that customer by Id
            // before showing its accounting page.
            if (sender == infos && Item.Cliente != null)
            {
                var c = AppManager.Clienti.GetItem(Item.Cliente.Id);
                if (c != null)
                    await Navigation.PushAsync(new SituazioneContabilePage(c));
            }
        }

        // Seleziona cliente
        private async void Cliente_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) => {
                // Bindings are refreshed even when the reply is null and the customer is left
                // unchanged.
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");

                // Responsa alla finestra di selezione prodotti
                if (select != null)
                    Item.Cliente = select;

                OnPropertyChanged("Item");
            });

            await Navigation.PushAsync(new ClientiBWPage(true));
        }

        /// <summary>
        /// Each stepper change moves the bound service's price by exactly one cent in the direction
        /// of the change, whatever the stepper's increment. For example, 5 to 6 adds 0.01 and 6 to
        /// 5 subtracts 0.01.
        /// </summary>
        private void Ste_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var ste = sender as Stepper;
            var se = ste.BindingContext as Servizio;

            if (se == null)
                return;

            // Equal old and new values count as an increase.
            se.Prezzo += e.NewValue >= e.OldValue ? 0.01m : -0.01m;

            OnPropertyChanged("Item");
        }

        // Prodotti
        private async void Prodotti_Clicked(object sender, EventArgs e)
        {
            var page = new MagazzinoBWPage(true);

            // Responsa selezione articoli
            page.Seleziona += (sendi, select) =>
            {
                // Same replace-by-Id rule as the article editor: remove any existing entry from
                // both lists, then append.
                if (select != null)
                {
                    // Rimuove l'elemento di lista se presente
                    var ser = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (ser != null)
                        Item.Servizi.Remove(ser);

                    // Rimuove l'entry dalla lista se presente
                    var pro = Item.ListaProdotti.Find(o => o.Id == select.Id);
                    if (pro != null)
                        Item.ListaProdotti.Remove(pro);
                    
                    Item.Servizi.Add(select);
                    Item.ListaProdotti.Add(select);

                    OnPropertyChanged("Item");
                }
            };

            // Se nota di credito allora in più deve mostrare anche gli articoli storicizzati
            if (Item.Causale == CausaleDocumentoUscita.NotaCredito)
                page.IsStorico = true;

            // For a credit note the page is also told to show archived articles before it opens.
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Creates a product with a fresh Guid id, so its first save always appends, while later
        /// saves of the same object replace it.
        /// </summary>
        private async void NOCode_Clicked(object sender, EventArgs e)
        {
            // Aggiunge un prodotto senza codice
            var c=new ProdottoBW
            {
                Id = Guid.NewGuid().ToString(),
                Codice = "NoCode"
            };

            // Products without a code created on a DDT get the code "NoCode_DDT" instead of
            // "NoCode".
            if (Item.Causale == CausaleDocumentoUscita.DDT)
            {
                c.Codice += "_DDT";
            }

            var page = new NewArticoloBWPage(c);
            page.Salva += (sendi, select) =>
            {
                if (select != null)
                {
                    // Rimuove l'elemento di lista se presente
                    var ser = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (ser != null)
                        Item.Servizi.Remove(ser);

                    // Rimuove l'entry dalla lista se presente
                    var pro = Item.ListaProdotti.Find(o => o.Id == select.Id);
                    if (pro != null)
                        Item.ListaProdotti.Remove(pro);
                    Item.Servizi.Add(select);
                    Item.ListaProdotti.Add(select);

                    OnPropertyChanged("Item");
                }
            };

            await Navigation.PushAsync(page);

            ServiziListView.SelectedItem = null;
        }

        // Servizi
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Service replies are deduplicated by Id only in Servizi, because plain services never
            // enter ListaProdotti.
            MessagingCenter.Subscribe<Servizio>(this, "SelectServizio", (select) => {
                MessagingCenter.Unsubscribe<Servizio>(this, "SelectServizio");

                // Responsa alla finestra di selezione servizi
                if (select != null)
                {
                    var el = Item.Servizi.FirstOrDefault(o => o.Id == select.Id);
                    if (el != null)
                        Item.Servizi.Remove(el);

                    Item.Servizi.Add(select);

                    OnPropertyChanged("Item");
                }
            });

            await Navigation.PushAsync(new ServiziPage(true));
        }

        /// <summary>
        /// The row's delete button carries its Servizio through its BindingContext.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var bbt = sender as Button;
            var d = bbt.BindingContext as Servizio;

            if (d == null)
                return;
            bool res=await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");

            if (res)
            {
                // The row is removed from Servizi as that object, and from ListaProdotti by every
                // entry sharing its Id.
                Item.Servizi.Remove(d);
                Item.ListaProdotti.RemoveAll(o => o.Id == d.Id);
                OnPropertyChanged("Item");
            }
        }


        // Cleanup
        public void CleanUp()
        {
            // Drops these three subscriptions in case a child page was left without replying.
            MessagingCenter.Unsubscribe<Servizio>(this, "EditServizio");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Servizio>(this, "SelectServizio");
        }
    }
}
