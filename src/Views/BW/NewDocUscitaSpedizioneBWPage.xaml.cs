/*
 * Edit page for the shipping data of a DocumentoUscita, with the page as its own binding context.
 * One constructor creates a new DDT service document with a fresh id and the next number. The
 * other takes an existing document and fills empty shipping fields with defaults or sums from its
 * ordered lots. Toolbar actions check for a client, then save, print or print a label. The address
 * and carrier pickers push a selection page and receive the choice through a one-shot
 * MessagingCenter subscription, which CleanUp also removes.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocUscitaSpedizioneBWPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Porto choices in display order; index 0 is the default that the second constructor
        /// applies.
        /// </summary>
        private string[] zippo = new string[] { "Franco", "Assegnato", "Franco Magazzino Venditore", "Franco Magazzino Compratore" };
        public NewDocUscitaSpedizioneBWPage()
        {
            InitializeComponent();

            Item = new DocumentoUscita()
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoUscita.DDT,
                Nuovo = true,
                DataCreazione = DateTime.Now,
                IsServizio = true,
            };

            // The number is requested only after Item exists, because it depends on the document's
            // Causale and the year of its Data.
            Item.Numero = AppManager.FattureProForma.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);

            // Bindings resolve against this page's properties, reaching the document through Item.
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Spedizione";
        }
        public NewDocUscitaSpedizioneBWPage(DocumentoUscita doc)
        {
            InitializeComponent();

            Item = doc;

            // Defaults touch only empty values: Nessuno transport becomes Cedente, and blank text
            // or zero counts are filled.
            if (Item.DatiSpedizione.Trasporto == Trasporto.Nessuno)
                Item.DatiSpedizione.Trasporto = Trasporto.Cedente;

            if (String.IsNullOrEmpty(Item.DatiSpedizione.Porto))
                Item.DatiSpedizione.Porto = zippo[0];

            if (String.IsNullOrEmpty(Item.DatiSpedizione.AspettoEsteriore))
                Item.DatiSpedizione.AspettoEsteriore = "Pacchi";

            // Example: ordered lots with 2 and 3 colli give NumeroColli 5, while an existing
            // non-zero value is kept.
            if (Item.DatiSpedizione.NumeroColli == 0)
                Item.DatiSpedizione.NumeroColli = Item.LottiOrdinati.Sum(o => o.NumeroColli);

            if (Item.DatiSpedizione.PesoLordo == 0)
                Item.DatiSpedizione.PesoLordo = Item.LottiOrdinati.Sum(o => o.Lordo);

            if (Item.DatiSpedizione.PesoNetto == 0)
                Item.DatiSpedizione.PesoNetto = Item.LottiOrdinati.Sum(o => o.Netto);

            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Spedizione";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Raised on every appearance, so bindings re-read Item after a pushed page has changed
            // it.
            OnPropertyChanged("Item");
        }

        public bool IsVettore
        {
            get => Item.DatiSpedizione.Trasporto == Trasporto.Vettore;
        }
        public bool IsSpedibile
        {
            // Compares the underlying enum value, so any Trasporto member above zero counts as
            // shippable.
            get => Item.DatiSpedizione.Trasporto > 0;
        }
        public List<String> CausaleNomi
        {
            get
            {
                // Enum.GetNames lists members by underlying value, and each name is passed through
                // SplitCamelCase.
                return Enum.GetNames(typeof(Trasporto)).Select(b => b.SplitCamelCase()).ToList();
            }
        }
        public List<String> Porto
        {
            get
            {
                // A fresh list on each call, so callers cannot change the shared array.
                return new List<String>(zippo);
            }
        }

        /// <summary>
        /// Replaces each weighing's lot entries with the matching ordered-lot objects, matched on
        /// lot id and equal Netto. A matched ordered lot is dropped from the working copy, so two
        /// identical weighings take two different ordered lots. FatturaDifferita documents are left
        /// untouched.
        /// </summary>
        private void PreparaPesate()
        {
            if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita)
                return;

            var ordinati = Item.LottiOrdinati.ToList();

            foreach (var pesata in Item.Pesate)
            {
                // Loops over a copy because the body removes from and adds to pesata.Lotti.
                foreach (var loto in pesata.Lotti.ToList())
                {
                    var lo = ordinati.FirstOrDefault(o => o.Lotto.Id == loto.Lotto.Id && o.Netto == loto.Netto);
                    if (lo != null)
                    {
                        ordinati.Remove(lo);
                        pesata.Lotti.Remove(loto);
                        // The replacement is appended, so matched entries move to the end of the
                        // list.
                        pesata.Lotti.Add(lo);
                    }
                }
            }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var toolbar = sender as ToolbarItem;
            // Save and print are told apart by the toolbar text, while the label action is matched
            // by reference to etichetta.
            if (toolbar.Text == "Salva")
            {
                var msg = "";
                if (Item.Cliente == null)
                    msg = "Inserire il cliente";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                // The document is saved before the page is popped.
                AppManager.FattureProForma.SalvaDocumentoBW(Item);
                await Navigation.PopAsync();
                return;
            }
            if (toolbar.Text == "Stampa")
            {
                var msg = "";
                if (Item.Cliente == null)
                    msg = "Inserire il cliente";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                // Printing also saves first, then passes the client's first contact, or null when
                // the client has none.
                AppManager.FattureProForma.SalvaDocumentoBW(Item);
                Contatto c = null;
                if (Item.Cliente.Contatti.Count > 0)
                    c = Item.Cliente.Contatti[0];

                // The parent is passed only when it is a Page; otherwise null is passed.
                await DependencyService.Get<Services.IStampa>().Stampa(Item, c, this.Parent as Page);
                return;
            }
            // Besides a client, label printing requires at least one service.
            if (sender == etichetta)
            {
                var msg = "";
                if (Item.Cliente == null)
                    msg = "Inserire il cliente";
                else if (Item.Servizi.Count == 0)
                    msg = "Inserire almeno un servizio";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }

                Contatto c = null;
                if (Item.Cliente?.Contatti.Count > 0)
                    c = Item.Cliente.Contatti[0];

                await DependencyService.Get<Services.IStampa>().StampaEtichetta(Item, this.Parent as Page, 1);
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (Item.Cliente == null)
            {
                await DisplayAlert(" Inserimento dati", "Inserire il cliente", "Ok");
                return;
            }
            // The subscription is made before pushing so the selection page's message is caught.
            // The handler unsubscribes on its first call, which makes it one-shot.
            MessagingCenter.Subscribe<IndirizzoSpedizione>(this, "SelectIndirizzo", select =>
            {
                MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "SelectIndirizzo");
                // The choice is applied only while this page's parent is still on the stack, so a
                // message that arrives after leaving is ignored. A null selection keeps the
                // current address but still refreshes the bindings.
                if (Navigation.NavigationStack.Contains(Parent))
                {
                    if (select != null)
                        Item.DatiSpedizione.Spedizione = select;
                    OnPropertyChanged("Item");
                }
            });
            // The selection page gets the client as loaded by id from AppManager.Clienti.
            await Navigation.PushAsync(new IndirizziPage(AppManager.Clienti.GetItem(Item.Cliente.Id), true));
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Same one-shot pattern as the address picker, but this action needs no client.
            MessagingCenter.Subscribe<Vettore>(this, "SelectVettore", select =>
            {
                MessagingCenter.Unsubscribe<Vettore>(this, "SelectVettore");
                if (Navigation.NavigationStack.Contains(Parent))
                {
                    if (select != null)
                        Item.DatiSpedizione.Vettore = select;
                    OnPropertyChanged("Item");
                }
            });
            await Navigation.PushAsync(new VettoriPage(true));
        }
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both flags derive from Trasporto and raise no notification of their own, so they are
            // re-announced when the picker changes.
            OnPropertyChanged("IsSpedibile");
            OnPropertyChanged("IsVettore");
        }

        public DocumentoUscita Item { get; set; }

        /// <summary>
        /// Drops any pending picker subscription, for example when a selection page was left
        /// without choosing.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "SelectIndirizzo");
            MessagingCenter.Unsubscribe<Vettore>(this, "SelectVettore");
        }
    }
}
