/*
 * Edits the payment terms of an outgoing document and saves or prints it; the page is its own
 * binding context, so the XAML binds to Item and IsPagabile. On construction a default payment
 * term is assigned if the document can take payments and has none. Save and print both require a
 * client, then align the weighings with the ordered lots before SalvaDocumento. A different term
 * is chosen on TerminiPagamentoPage and comes back through a one-shot "SelectTP" MessagingCenter
 * subscription, which CleanUp also removes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.ViewModels;

namespace MelleZo.Views
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewDocUscitaPagamentiPage : ContentPage, ICleanUp
    {
        public DocumentoUscita Item { get; set; }
        /// <summary>
        /// True when the numeric value of Causale is above 1, for example 2 gives true and 0 or 1
        /// give false; nothing raises a change for it except OnAppearing.
        /// </summary>
        public bool IsPagabile { get => ((int)Item.Causale > 1); }

        public NewDocUscitaPagamentiPage()
        {
            InitializeComponent();            
            Title = "Pagamenti";
            Item = new DocumentoUscita { Id = Guid.NewGuid().ToString(), Nuovo = true, DataCreazione = DateTime.Now };
            CheckPagamento();
            BindingContext = this;
            Extensions.AddCommonToolbar(this);
        }

        public NewDocUscitaPagamentiPage(DocumentoUscita item)
        {
            InitializeComponent();
            Title = "Pagamenti";
            Item = item;
            CheckPagamento();
            BindingContext = this;
            Extensions.AddCommonToolbar(this);
        }

        private void CheckPagamento()
        {
            // Runs only when Pagamenti is still null, so an existing item keeps its terms; the
            // Count check makes Items[0] valid below.
            if (IsPagabile && Item.Pagamenti == null && AppManager.TerminiPagamento.Items.Count > 0)
            {
                // The code "contanti" is matched case-insensitively, and the first term is the
                // fallback.
                var contanti = AppManager.TerminiPagamento.Items.FirstOrDefault(o => o.Codice.ToLower() == "contanti");
                if (contanti != null) Item.Pagamenti = AppManager.TerminiPagamento.Duplica(contanti);
                else Item.Pagamenti = AppManager.TerminiPagamento.Duplica(AppManager.TerminiPagamento.Items[0]);
                UtilPagamenti.CalcolaPagamenti(Item);
            }
        }

        private void PreparaPesate()
        {
            // FatturaDifferita documents keep their weighings unchanged.
            if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita) return;

            // Working copy of LottiOrdinati: each matched entry is removed, so it replaces at most
            // one weighing lot across all weighings, e.g. two ordered lots with the same Lotto.Id
            // and Netto 10 go to two different weighing entries.
            var lotti = Item.LottiOrdinati.ToList();
            foreach (Pesata pesata in Item.Pesate)
            {
                // ToList lets pesata.Lotti be modified inside the loop; a replaced entry moves to
                // the end of the list.
                foreach (LottoOrdinato loto in pesata.Lotti.ToList())
                {
                    var found = lotti.FirstOrDefault(o => o.Lotto.Id == loto.Lotto.Id && o.Netto == loto.Netto);
                    if (found != null)
                    {
                        lotti.Remove(found);
                        pesata.Lotti.Remove(loto);
                        pesata.Lotti.Add(found);
                    }
                }
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save) {
                string msg = "";
                // The client is the only required field; without it nothing is saved.
                if (Item.Cliente == null) msg = "Inserire il cliente";
                if (msg != "")
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                else {
                    PreparaPesate();
                    AppManager.DDTUscita.SalvaDocumento(Item);
                    await Navigation.PopAsync();
                }
            }
            else if (sender == print)
            {
                string msg = "";
                if (Item.Cliente == null) msg = "Inserire il cliente";
                if (msg != "")
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                else
                {
                    PreparaPesate();
                    AppManager.DDTUscita.SalvaDocumento(Item);
                    Contatto ctt = null;
                    // The first contact is passed to printing, or null when the client has none.
                    if (Item.Cliente.Contatti.Count > 0) ctt = Item.Cliente.Contatti[0];
                    await DependencyService.Get<Services.IStampa>()
                        .Stampa(Item, ctt, Parent as Page);
                }
            }
            else if (sender == allinea)
            {
                // Recomputes the payments from the current term and document, then refreshes the
                // bindings.
                UtilPagamenti.CalcolaPagamenti(Item);
                OnPropertyChanged("Item");
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var lotto = args.SelectedItem as Lotto;
            // Ignores the null selection raised when SelectedItem is reset below after returning.
            if (lotto == null)
                return;

            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(lotto)));

            PagamentiListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnPropertyChanged("IsPagabile");
            OnPropertyChanged("Item");
        }

        async void Pagamenti_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<TerminiPagamento>(this, "SelectTP", (select) =>
            {
                // Unsubscribes on the first message, and ignores it if this page's parent is no
                // longer on the navigation stack; a null selection leaves Pagamenti unchanged.
                MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");
                if (!(Navigation.NavigationStack.Contains(Parent))) return;
                if (select != null)
                {
                    Item.Pagamenti = AppManager.TerminiPagamento.Duplica(select);
                    UtilPagamenti.CalcolaPagamenti(Item);
                    OnPropertyChanged("Item");
                }
            }, null);
            await Navigation.PushAsync(new TerminiPagamentoPage(true));
        }

        void Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            var sw = sender as Switch;
            var pg = sw.BindingContext as AtomPagamento;
            if (pg == null) return;
            // On means paid in full, setting the due amount and the current time; off resets the
            // amount to 0 and clears the date.
            if (e.Value == true)
            {
                pg.Importo = pg.ImportoDovuto;
                pg.DataPagamento = DateTime.Now;
            }
            else
            {
                pg.Importo = 0;
                pg.DataPagamento = null;
            }
        }

        public void CleanUp()
        {
            // Removes the subscription when the selection page closed without sending a message.
            MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");
        }
    }
}
