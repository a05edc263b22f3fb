/*
 * Creates or edits an outgoing document whose Causale decides which source fills its lots:
 * weighings, returned arrivals, or earlier DDT documents. Picker pages are pushed onto the
 * navigation stack and report back through MessagingCenter. Each handler subscribes just before
 * pushing its page, and CleanUp removes any subscriptions still pending. After a source changes,
 * the document is realigned, payments are recomputed when present, and PropertyChanged("Item")
 * refreshes the bindings. Save and print share the same validation and the PreparaPesate step
 * before AppManager.DDTUscita.SalvaDocumento is called.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Util;
using Syncfusion.SfSchedule.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    // Implements ICleanUp interface to unsubscribe from MessagingCenter.

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "<In sospeso>")]
    public partial class NewDocUscitaPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// The page itself is the BindingContext, so bindings reach the document through this
        /// property, and edits are published by raising PropertyChanged with the name "Item".
        /// </summary>
        public DocumentoUscita Item { get; set; }

        public NewDocUscitaPage()
        {
            InitializeComponent();
            // A new document gets a fresh Guid id, the current time, DDT as its default Causale
            // and Nuovo = true. Nuovo lets the picker renumber the document and blocks realignment
            // until it has been saved.
            Item = new DocumentoUscita()
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoUscita.DDT,
                Nuovo = true,
                DataCreazione = DateTime.Now,
            };
            // The number is requested per Causale and per year of Data, so it is fetched again in
            // Picker_SelectedIndexChanged whenever the Causale changes.
            Item.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(Item.Causale,Item.Data.Year);
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Generale";
            // Both constructors set this flag, so Picker_SelectedIndexChanged also renumbers an
            // existing document when its Causale changes.
            recalcnumber = true;
        }

        /// <summary>
        /// Keeps the given document as Item, with its existing number, and does not request a new
        /// one here.
        /// </summary>
        public NewDocUscitaPage(DocumentoUscita doc)
        {
            InitializeComponent();
            Item = doc;
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Generale";
            recalcnumber = true;
        }

        /// <summary>
        /// Picking returned arrivals is offered only for a credit note. The XAML binds to these
        /// flags, and Picker_SelectedIndexChanged refreshes them.
        /// </summary>
        public bool IsResoSelectable
        {
            get
            {
                return Item.Causale == CausaleDocumentoUscita.NotaCredito;
            }
        }

        /// <summary>
        /// Only FatturaDifferita builds its lots from previously issued DDT documents.
        /// </summary>
        public bool IsDDTSelectable
        {
            get
            {
                return Item.Causale == CausaleDocumentoUscita.FatturaDifferita;
            }
        }

        /// <summary>
        /// Weighings are the source for DDT, Fattura, CLD and Ricevuta; NotaCredito and
        /// FatturaDifferita are left out.
        /// </summary>
        public bool IsPesateSelectable
        {
            get
            {
                return Item.Causale == CausaleDocumentoUscita.DDT ||
                    Item.Causale == CausaleDocumentoUscita.Fattura ||
                    Item.Causale == CausaleDocumentoUscita.CLD ||
                    Item.Causale == CausaleDocumentoUscita.Ricevuta;
            }
        }


        /// <summary>
        /// Same test as IsResoSelectable, exposed under a separate name for bindings.
        /// </summary>
        public bool IsNota
        {
            get
            {
                return Item.Causale == CausaleDocumentoUscita.NotaCredito;
            }
        }

        /// <summary>
        /// Rebuilt on every get: one label per enum name, in declaration order, each passed through
        /// SplitCamelCase.
        /// </summary>
        public List<string> CausaleNomi { get => Enum.GetNames(typeof(CausaleDocumentoUscita)).Select(b => b.SplitCamelCase()).ToList(); }

        // Save, print or realign the document on toolbar item click
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Save and print are matched on the item's Text, while realign is matched on the
            // identity of the allinea item.
            var settoolbaritem = sender as ToolbarItem;
            if (settoolbaritem.Text == "Salva")
            {
                string msg = "";
                // The client is checked first, then whether there is at least one lot or
                // packaging; only the first failing message is shown.
                if (Item.Cliente == null)
                    msg = "Inserire il cliente";
                else
                if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0)
                    msg = "Inserire almeno un lotto o un imballaggio";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                // Rebinding the weighed lots to the document's ordered lots before saving makes
                // the stored weighings share those LottoOrdinato objects.
                PreparaPesate();
                AppManager.DDTUscita.SalvaDocumento(Item);
                // Saving closes the page, while printing saves and leaves the page open.
                await Navigation.PopAsync();
            }
            else
            if (settoolbaritem.Text == "Stampa")
            {
                string msg = "";
                if (Item.Cliente == null)
                    msg = "Inserire il cliente";
                else
                if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0)
                    msg = "Inserire almeno un lotto o un imballaggio";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                PreparaPesate();
                AppManager.DDTUscita.SalvaDocumento(Item);
                // The client's first contact, if there is one, goes to the printer service;
                // otherwise cnt stays null.
                Contatto cnt = null;
                if (Item.Cliente?.Contatti.Count > 0)
                    cnt = Item.Cliente.Contatti[0];
                // Printing goes through the platform IStampa service, with Parent as the host
                // page; it is null when the parent is not a Page.
                await DependencyService.Get<IStampa>().Stampa(Item, cnt, Parent as Page);
            }
            else
                if (sender == allinea)
            {
                // Realignment applies only to documents already saved (Nuovo false), and only
                // after the user confirms.
                if (!Item.Nuovo)
                {
                    var ok = await DisplayAlert("Allineamento dati", "Effettuare il riallineamento del documento?", "Allinea", "Annulla");
                    if (ok)
                    {
                        // The source follows the Causale: arrivals for NotaCredito, referenced
                        // DDTs for FatturaDifferita, weighings for every other Causale.
                        if (Item.Causale == CausaleDocumentoUscita.NotaCredito)
                            Item.AllineaConArrivi();
                        else
                            if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita)
                            Item.AllineaConDDT();
                        else
                            Item.AllineaConPesate();
                        if (Item.Pagamenti != null)
                            UtilPagamenti.CalcolaPagamenti(Item);
                    }
                }
            }
        }
        /// <summary>
        /// In each weighing, every lot whose lot Id and Netto match an entry of LottiOrdinati is
        /// replaced by that entry. Each matched entry is removed from the working copy, so
        /// duplicates pair up one to one. Example: ordered [A/10, A/10] and weighed [A/10, A/10]
        /// bind to two distinct entries instead of both to the first.
        /// </summary>
        private void PreparaPesate()
        {
            if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita)
                return;
            var ord = Item.LottiOrdinati.ToList();
            foreach (var c in Item.Pesate)
            {
                // The loop iterates over a copy because it removes from and adds to c.Lotti.
                // Replaced lots move to the end of the list.
                foreach (var t in c.Lotti.ToList())
                {
                    var f = ord.FirstOrDefault(o => o.Lotto.Id == t.Lotto.Id && o.Netto == t.Netto);
                    if (f != null)
                    {
                        ord.Remove(f);
                        c.Lotti.Remove(t);
                        c.Lotti.Add(f);
                    }
                }
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Tapping an ordered lot opens its weighing for editing. Taps are ignored for
            // NotaCredito, and for FatturaDifferita the selection is only cleared.
            var item = args.SelectedItem as LottoOrdinato;
            if (item == null)
                return;
            if (Item.Causale == CausaleDocumentoUscita.NotaCredito)
                return;
            if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita)
            {
                LottiListView.SelectedItem = null;
                return;
            }
            // Looks for the weighing that contains a lot with the same Id as the tapped row.
            var pesata = Item.Pesate.FirstOrDefault(o => o.Lotti.FirstOrDefault(a => a.Id == item.Id) != null);
            var colli = Item.LottiOrdinati.ToList();
            // SelectStockPage works on a clone, so the document changes only when OnEditPesata
            // fires. The clone's lots are then rebound to the ordered lots by the same match as
            // PreparaPesate.
            pesata = Serializzatore<Pesata>.BinaryClone(pesata);
            foreach (var loto in pesata.Lotti.ToList())
            {
                var lotord = colli.FirstOrDefault(o => o.Lotto.Id == loto.Lotto.Id && o.Netto == loto.Netto);
                if (lotord != null)
                {
                    colli.Remove(lotord);
                    pesata.Lotti.Remove(loto);
                    pesata.Lotti.Add(lotord);
                }
            }
            var vp = new SelectStockPage(pesata);
            // The edited weighing replaces the one with the same Id, or is appended if there is
            // none. The document is then realigned, its lots rebound and saved at once.
            vp.OnEditPesata += (ss, select) =>
            {
                var ex = Item.Pesate.FirstOrDefault(o => o.Id == select.Id);
                if (ex != null)
                    Item.Pesate.Remove(ex);
                Item.Pesate.Add(select);
                Item.AllineaConPesate();
                PreparaPesate();
                AppManager.DDTUscita.SalvaDocumento(Item);
                OnPropertyChanged("Item");
            };
            await Navigation.PushAsync(vp);
            // Clearing the selection lets the same row be tapped again after returning.
            LottiListView.SelectedItem = null;
        }

        // Select Client from the client list
        async void Cliente_Clicked(object sender, EventArgs e)
        {
            // The callback unsubscribes at once, so it handles a single message. It ignores the
            // message if this page's Parent is no longer on the navigation stack, and a null
            // client leaves the current one in place.
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                if (!Navigation.NavigationStack.Contains(Parent))
                    return;
                if (select != null)
                    Item.Cliente = select;
                OnPropertyChanged("Item");
            });
            await Navigation.PushAsync(new ClientiPage(true));
        }

        async void CLD_Clicked(object sender, EventArgs e)
        {
            // The payload is not read; the message only triggers realignment from the weighings,
            // which are handed to CLDPesatePage.
            MessagingCenter.Subscribe<Item>(this, "ChangeCLD", (select) =>
            {
                MessagingCenter.Unsubscribe<Item>(this, "ChangeCLD");
                if (!Navigation.NavigationStack.Contains(Parent))
                    return;
                Item.AllineaConPesate();
                if (Item.Pagamenti != null)
                    UtilPagamenti.CalcolaPagamenti(Item);
                OnPropertyChanged("Item");
            });
            await Navigation.PushAsync(new CLDPesatePage(Item.Pesate));
        }

        async void Reso_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<GruppoArrivi>(this, "NewGruppoArrivi", (gruppo) =>
            {
                // Here the stack check comes before the unsubscribe, so the subscription stays
                // active when the check returns early.
                if (!Navigation.NavigationStack.Contains(Parent))
                    return;
                MessagingCenter.Unsubscribe<GruppoArrivi>(this, "NewGruppoArrivi");
                // The selected arrivals replace the previous ones, and AllineaConResi rebuilds the
                // document's lots from them.
                Item.Arrivi.Clear();
                foreach (var select in gruppo)
                {
                    Item.Arrivi.Add(select.Arrivo);
                }
                Item.AllineaConResi();
                if (Item.Pagamenti != null)
                    UtilPagamenti.CalcolaPagamenti(Item);
                // Each lot gets an ordered entry with its colli, its available quantity as net
                // weight, its price and a new Guid id.
                foreach (var select in Item.Lotti)
                {
                    Item.LottiOrdinati.Add(new LottoOrdinato()
                    {
                        Lotto = select,
                        NumeroColli = select.Colli,
                        Netto = select.QuantoDisponibile,
                        Id = Guid.NewGuid().ToString(),
                        Prezzo = select.Prezzo,
                    });
                }
                if (gruppo.Count > 0)
                {
                    // The client is the one whose Id equals the supplier id of the first arrival;
                    // it is null if no client matches.
                    Item.Cliente = AppManager.Clienti.Items.Where(o => o.Id == gruppo[0].Arrivo.IdFornitore).FirstOrDefault();
                    OnPropertyChanged("Item");
                }
            });
            await Navigation.PushAsync(new SelectArriviPage(Item.Arrivi.ToList(), CausaleArrivo.Reso));
        }

        async void Pesate_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<GruppoPesate>(this, "NewGruppoPesate", (gruppo) =>
            {
                MessagingCenter.Unsubscribe<GruppoPesate>(this, "NewGruppoPesate");
                if (!Navigation.NavigationStack.Contains(Parent))
                    return;
                if (gruppo.Count > 0)
                {
                    // The client comes from the first weighing's IdCliente. An empty selection
                    // keeps the current client but still clears the weighings.
                    Item.Cliente = AppManager.Clienti.Items.Where(o => o.Id == gruppo[0].Pesata.IdCliente).FirstOrDefault();
                }
                Item.Pesate.Clear();
                foreach (var select in gruppo)
                {
                    Item.Pesate.Add(select.Pesata);
                }
                Item.AllineaConPesate();
                if (Item.Pagamenti != null)
                    UtilPagamenti.CalcolaPagamenti(Item);
                // The list source is reassigned directly after the realignment.
                LottiListView.ItemsSource = Item.LottiOrdinati;
                if (gruppo.Count > 0)
                {
                    OnPropertyChanged("Item");
                }
            });
            await Navigation.PushAsync(new SelectPesatePage(Item.Pesate.ToList(), Item.Id, CausalePesata.Vendita));
        }

        async void Ddt_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<GruppoDDT>(this, "NewGruppoDDT", (gruppo) =>
            {
                if (!Navigation.NavigationStack.Contains(Parent))
                    return;
                MessagingCenter.Unsubscribe<GruppoDDT>(this, "NewGruppoDDT");
                // Riferiti holds the ids of the referenced documents, replaced wholesale by the
                // selection before AllineaConDDT runs.
                Item.Riferiti.Clear();
                foreach (var select in gruppo)
                {
                    Item.Riferiti.Add(select.Documento.Id);
                }
                Item.AllineaConDDT();
                LottiListView.ItemsSource = Item.LottiOrdinati;
                if (gruppo.Count > 0)
                {
                    // The client is copied from the first referenced document; it becomes null if
                    // that document is not a DocumentoUscita.
                    var dd = gruppo[0].Documento as DocumentoUscita;
                    Item.Cliente = dd?.Cliente;
                    OnPropertyChanged("Item");
                }
            });
            await Navigation.PushAsync(new SelectDDTOutPage(Item.Riferiti, CausaleDocumentoUscita.DDT));
        }

        private bool recalcnumber = false;
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change in the bound entry zeroes the deposit, taxable amount, VAT and
            // total.
            Item.Cauzione = 0;
            Item.Imponibile = 0;
            Item.IVA = 0;
            Item.Totale = 0;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Transport is reset to Nessuno for any Causale other than Fattura and DDT.
            if (Item.Causale != CausaleDocumentoUscita.Fattura && Item.Causale != CausaleDocumentoUscita.DDT)
                Item.DatiSpedizione.Trasporto = Trasporto.Nessuno;
            OnPropertyChanged("IsDDTSelectable");
            OnPropertyChanged("IsPesateSelectable");
            OnPropertyChanged("IsResoSelectable");
            // Example: switching a new document from DDT to Fattura fetches the next Fattura
            // number for the year of Data.
            if (Item.Nuovo)
                Item.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);
            else
                if (recalcnumber)
                Item.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);
            OnPropertyChanged("Item");
        }

        // Show the client's account situation when the info button is tapped
        async void Fornitore_Clicked(object sender, EventArgs e)
        {
            // Acts only for the infos button when a client is set. The client is reloaded by Id
            // from AppManager.Clienti, and nothing happens if it is not found.
            if (sender == infos && Item.Cliente != null)
            {
                var cliente = AppManager.Clienti.GetItem(Item.Cliente.Id);
                if (cliente != null)
                {
                    await Navigation.PushAsync(new SituazioneContabilePage(cliente));
                }
            }
        }

        private void Ste_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var stepper = sender as Stepper;
            // The stepper's BindingContext is the row's LottoOrdinato; changing its value clears
            // that row's Titolo1.
            var cliente = stepper.BindingContext as LottoOrdinato;
            if (cliente == null)
                return;
            cliente.Titolo1 = "";
            OnPropertyChanged("Item");
        }

        /// <summary>
        /// Drops all five message subscriptions, including those for pickers that were opened but
        /// never sent a result.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Item>(this, "ChangeCLD");
            MessagingCenter.Unsubscribe<GruppoArrivi>(this, "NewGruppoArrivi");
            MessagingCenter.Unsubscribe<GruppoPesate>(this, "NewGruppoPesate");
            MessagingCenter.Unsubscribe<GruppoDDT>(this, "NewGruppoDDT");
        }
    }
}
