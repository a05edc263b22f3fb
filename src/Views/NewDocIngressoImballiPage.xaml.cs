/*
 * Lets the user create or edit a DocumentoIngresso and its list of packaging items, with the page
 * itself as binding context. The toolbar handler branches on which toolbar item was tapped: save
 * and print first validate, then store the document, while allinea realigns it and aggiungi opens
 * an editor page. Added or edited ImballoUsato objects come back through one-shot MessagingCenter
 * subscriptions under "AddImballoUsato" and "EditImballoUsato". CleanUp drops any subscription
 * still pending.
 */
using System;
using System.Linq;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocIngressoImballiPage : ContentPage, ICleanUp
    {
        public DocumentoIngresso Item { get; set; }

        public NewDocIngressoImballiPage()
        {
            InitializeComponent();
            Title = "Imballi";
            // A new document gets a fresh Guid string as its id and is marked Nuovo.
            Item = new DocumentoIngresso
            {
                Id = Guid.NewGuid().ToString(),
                Nuovo = true,
                DataCreazione = DateTime.Now
            };
            BindingContext = this;
            this.AddCommonToolbar();
        }

        public NewDocIngressoImballiPage(DocumentoIngresso item)
        {
            InitializeComponent();
            Title = "Imballi";
            Item = item;
            BindingContext = this;
            this.AddCommonToolbar();
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                string controllo = "";
                // Checks run in order and the first failure wins: supplier, then at least one lot
                // or package. CheckEsistente is reached only when both pass, and any non-empty
                // message blocks the save.
                if (Item.Fornitore == null) controllo = "Inserire il fornitore";
                else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0) controllo = "Inserire almeno un lotto o un imballaggio";
                else
                    controllo = AppManager.DDTIngresso.CheckEsistente(Item);


                if (controllo != "")
                {
                    await DisplayAlert(" Inserimento dati", controllo, "Ok");
                    return;
                }

                AppManager.DDTIngresso.SalvaDocumento(Item);
             
                await Navigation.PopAsync();

            }
            else if (sender == print)
            {
                // Unlike save, this path does not call CheckEsistente before saving and printing.
                string controllo = "";
                if (Item.Fornitore == null) controllo = "Inserire il fornitore";
                else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0) controllo = "Inserire almeno un lotto o un imballaggio";
                if (controllo != "")
                {
                    await DisplayAlert(" Inserimento dati", controllo, "Ok");
                    return;
                }
                AppManager.DDTIngresso.SalvaDocumento(Item);

                // The contact stays null when the supplier has none, and null is passed on to the
                // printer.
                Contatto contatto = null;
                if (Item.Fornitore.Contatti.Count > 0) contatto = Item.Fornitore.Contatti[0];
                await DependencyService.Get<IStampa>().Stampa(Item, contatto, Parent as Page);
            }
            else if (sender == allinea)
            {
                var risp=await DisplayAlert("Allineamento dati", "Effettuare il riallineamento degli imballaggi con il documento?", "Allinea", "Annulla");
                if (risp)  Item.AllineaConArrivi();
                
            }
            else if (sender == aggiungi)
            {
                // The handler unsubscribes itself first, so only the first message is handled even
                // if more arrive.
                MessagingCenter.Subscribe<ImballoUsato>(this, "AddImballoUsato", (select) => {
                    MessagingCenter.Unsubscribe<ImballoUsato>(this, "AddImballoUsato");

                    // The message is dropped if this page's parent is no longer on the navigation
                    // stack.
                    if (!Navigation.NavigationStack.Contains(Parent))
                        return;


                    if (select != null)
                        Item.Imballi.Add(select);
                });
                await Navigation.PushAsync(new NewtImballoUsatoPage());
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var imballo = args.SelectedItem as ImballoUsato;
            if (imballo != null)
            {
                // A missing id, or one equal to Guid.Empty, is replaced so that the edited copy
                // can later be matched back by Id.
                if (string.IsNullOrEmpty(imballo.Id) || imballo.Id == Guid.Empty.ToString())
                    imballo.Id = Guid.NewGuid().ToString();

                MessagingCenter.Subscribe<ImballoUsato>(this, "EditImballoUsato", (select) =>
                {
                    MessagingCenter.Unsubscribe<ImballoUsato>(this, "EditImballoUsato");

                    if (!Navigation.NavigationStack.Contains(Parent))
                        return;

                    // A match is replaced at the same index, which keeps the list order. If no
                    // entry has that Id, the copy is appended instead.
                    var r = Item.Imballi.Where(arg => arg.Id == select.Id).FirstOrDefault();
                    if (r != null)
                    {
                        var ind = Item.Imballi.IndexOf(r);
                        Item.Imballi.RemoveAt(ind);
                        Item.Imballi.Insert(ind,select);
                    }
                    else
                        Item.Imballi.Add(select);
                });
                // The editor receives a binary clone, so the list entry changes only when the
                // edited copy arrives through the message.
                await Navigation.PushAsync(new NewtImballoUsatoPage(Serializzatore<ImballoUsato>.BinaryClone(imballo)));

                ((ListView)sender).SelectedItem = null;
            }
        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Any toggle, on or off, zeroes the deposit, taxable amount, VAT and total.
            Item.Cauzione = 0;
            Item.Imponibile = 0;
            Item.IVA = 0;
            Item.Totale = 0;
        }

        void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any selection change resets the same four amounts.
            Item.Cauzione = 0;
            Item.Imponibile = 0;
            Item.IVA = 0;
            Item.Totale = 0;
        }

        public void CleanUp()
        {
            // Both subscriptions are removed, so a handler registered by aggiungi or row selection
            // cannot run after cleanup.
            MessagingCenter.Unsubscribe<ImballoUsato>(this, "AddImballoUsato");
            MessagingCenter.Unsubscribe<ImballoUsato>(this, "EditImballoUsato");
        }
    }
}
