/*
 * Edits the packaging lines of an outgoing document, or its returned packaging when built with the
 * two-argument constructor. Toolbar buttons validate and save, save and print, realign the
 * document, or open a child page that adds an entry. The child page sends its result back through
 * the MessagingCenter messages "AddImballoUsato" and "EditImballoUsato". This page subscribes just
 * before pushing the child and drops the subscription on the first delivery or in CleanUp.
 * Changing the switch or picker zeroes the document's money totals.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocUscitaImballiPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Chooses whether add and edit work on ImballiResi or Imballi, and which child constructor
        /// is used; only the two-argument constructor sets it, and that constructor ignores the
        /// value of its bool.
        /// </summary>
        bool isreso = false;
        public DocumentoUscita Item { get; set; }
        public NewDocUscitaImballiPage()
        {
            InitializeComponent();
            Title = "Imballi";
            // A new document gets a fresh Guid id and Nuovo set to true, so the realign button
            // does nothing until the document is no longer new.
            Item = new DocumentoUscita()
            {
                Id = Guid.NewGuid().ToString(),
                Nuovo = true,
                DataCreazione = DateTime.Now
            };
            BindingContext = this;
            this.AddCommonToolbar();
        }

        public NewDocUscitaImballiPage(DocumentoUscita item)
        {
            InitializeComponent();
            Title = "Imballi";
            Item = item;
            BindingContext = this;
            this.AddCommonToolbar();
        }
        public NewDocUscitaImballiPage(DocumentoUscita item, bool resi)
        {
            InitializeComponent();
            Title = "Imballi resi";
            Item = item;
            isreso = true;
            BindingContext = this;
            this.AddCommonToolbar();
            // The returned-packaging list is bound here in code; the other constructors leave
            // ItemsSource as they find it.
            ImbListView.ItemsSource = item.ImballiResi;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Raising a change for Item on every appearance refreshes the bindings after a child
            // page has altered the document.
            OnPropertyChanged("Item");
        }
        /// <summary>
        /// Swaps each weighed lot for an ordered lot with the same Lotto.Id and Netto, using each
        /// ordered lot at most once. For example, with ordered A(10) and A(10) and weighed A(10),
        /// A(10), A(10), the first two become the two ordered objects and the third stays as it
        /// was. Swapped lots move to the end of pesa.Lotti. The ToList copies let both collections
        /// change inside the loops.
        /// </summary>
        private void PreparaPesate()
        {
            if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita) return;
            var lotti = Item.LottiOrdinati.ToList();
            foreach (var pesa in Item.Pesate)
            {
                foreach (var loto in pesa.Lotti.ToList())
                {
                    var bb = lotti.FirstOrDefault(o => o.Lotto.Id == loto.Lotto.Id && o.Netto == loto.Netto);
                    if (bb != null)
                    {
                        lotti.Remove(bb);
                        pesa.Lotti.Remove(loto);
                        pesa.Lotti.Add(bb);
                    }
                }
            }
        }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                // An empty err means valid: the customer comes first, then at least one lot or
                // packaging entry.
                var err = "";
                if (Item.Cliente == null) err = "Inserire il cliente";
                else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0) err = "Inserire almeno un lotto o un imballaggio";
                if (err != "")
                {
                    await DisplayAlert(" Inserimento dati", err, "Ok");
                }
                else
                {
                    PreparaPesate();
                    // Lots are matched before saving, so the saved document holds the ordered lot
                    // objects.
                    AppManager.DDTUscita.SalvaDocumento(Item);
                    await Navigation.PopAsync();
                }
            }
            else if (sender == print)
            {
                var err = "";
                if (Item.Cliente == null) err = "Inserire il cliente";
                else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0) err = "Inserire almeno un lotto o un imballaggio";
                if (err != "")
                {
                    await DisplayAlert(" Inserimento dati", err, "Ok");
                }
                else
                {
                    PreparaPesate();
                    AppManager.DDTUscita.SalvaDocumento(Item);
                    Contatto defaultC = null;
                    // The first contact is used when there is one; otherwise the printer gets
                    // null.
                    if (Item.Cliente.Contatti.Count > 0) defaultC = Item.Cliente.Contatti[0];
                    // Printing follows the save, and the page stays open.
                    await DependencyService.Get<IStampa>().Stampa(Item, defaultC, this.Parent as Page);
                }
            }
            else if (sender == allinea)
            {
                if (Item.Nuovo) return;
                var atr = await DisplayAlert("Allineamento dati", "Effettuare il riallineamento del documento?", "Allinea", "Annulla");
                if (atr)
                {
                    // Causale picks the source the document is realigned against.
                    if (Item.Causale == CausaleDocumentoUscita.NotaCredito) Item.AllineaConArrivi();
                    else if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita) Item.AllineaConDDT();
                    else Item.AllineaConPesate();
                }
            }
            else if (sender == aggiungi)
            {
                // The handler unsubscribes itself, so it runs once. It ignores the result when
                // this page's parent is no longer on the navigation stack, and a null result adds
                // nothing.
                MessagingCenter.Subscribe<ImballoUsato>(this, "AddImballoUsato", (select) =>
                {
                    MessagingCenter.Unsubscribe<ImballoUsato>(this, "AddImballoUsato");
                    if (!Navigation.NavigationStack.Contains(this.Parent)) return;
                    if (select != null)
                    {
                        if (isreso)
                        {
                            Item.ImballiResi.Add(select);
                        }
                        else Item.Imballi.Add(select);
                    }
                });
                if (isreso)
                    await Navigation.PushAsync(new NewtImballoUsatoPage(true));
                else await Navigation.PushAsync(new NewtImballoUsatoPage());
            }
        }
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var edit = args.SelectedItem as ImballoUsato;
            if (edit != null)
            {
                // An entry without an id gets one, so the edited clone can be matched back to it
                // by Id.
                if (string.IsNullOrEmpty(edit.Id) || edit.Id == Guid.Empty.ToString()) edit.Id = Guid.NewGuid().ToString();
                MessagingCenter.Subscribe<ImballoUsato>(this, "EditImballoUsato", (select) =>
                {
                    MessagingCenter.Unsubscribe<ImballoUsato>(this, "EditImballoUsato");
                    if (!Navigation.NavigationStack.Contains(this.Parent)) return;
                    if (isreso)
                    {
                        // The edited copy replaces the original at the same index, which keeps the
                        // list order; if no entry has that Id, the result is dropped.
                        var pp = Item.ImballiResi.Where(arg => arg.Id == select.Id).FirstOrDefault();
                        if (pp != null)
                        {
                            var ii = Item.ImballiResi.IndexOf(pp);
                            Item.ImballiResi.RemoveAt(ii);
                            Item.ImballiResi.Insert(ii, select);
                        }
                    }
                    else
                    {
                        var pp = Item.Imballi.Where(arg => arg.Id == select.Id).FirstOrDefault();
                        if (pp != null)
                        {
                            var ii = Item.Imballi.IndexOf(pp);
                            Item.Imballi.RemoveAt(ii);
                            Item.Imballi.Insert(ii, select);
                        }
                    }
                });

                // The child edits a binary clone, so the list entry changes only when the result
                // comes back. Clearing SelectedItem lets the same row be tapped again, and the
                // null event it raises fails the null check.
                await Navigation.PushAsync(new NewtImballoUsatoPage(Serializzatore<ImballoUsato>.BinaryClone(edit), isreso));
                (sender as ListView).SelectedItem = null;
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Each change to the switch or picker zeroes deposit, taxable amount, VAT and total.
            Item.Cauzione = 0;
            Item.Imponibile = 0;
            Item.IVA = 0;
            Item.Totale = 0;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Item.Cauzione = 0;
            Item.Imponibile = 0;
            Item.IVA = 0;
            Item.Totale = 0;
        }

        /// <summary>
        /// Removes both subscriptions for the case where a child page never sent its message.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<ImballoUsato>(this, "AddImballoUsato");
            MessagingCenter.Unsubscribe<ImballoUsato>(this, "EditImballoUsato");
        }
    }
}
