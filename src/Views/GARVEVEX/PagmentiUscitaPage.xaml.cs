/*
 * Edits the planned payments of an outgoing document. The toolbar can save the document, print it,
 * or open VociPagamentoPage to add a payment. Tapping a list row edits a copy of that payment, and
 * a row button deletes it. The add and edit paths both subscribe to the child page's Salva event,
 * which replaces the entry with the matching Id in place or appends a new one. The page is its own
 * binding context, so the XAML binds through Item.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagmentiUscitaPage : ContentPage
    {

 
        /// <summary>
        /// Payment edits change this document's PagamentiPrevisti list directly. They are written
        /// out only when save or print calls SalvaDocumentoBW.
        /// </summary>
        public DocumentoUscita Item { get; set; }

        public PagmentiUscitaPage()
        {
            InitializeComponent();
            Title = "Pagamenti";
            // A new document gets a fresh Guid id, the current time, and is flagged as new and as
            // a service document.
            Item = new DocumentoUscita() { Id = Guid.NewGuid().ToString(), Nuovo = true, DataCreazione = DateTime.Now, IsServizio = true };

            BindingContext = this;

            this.AddCommonToolbar();
            marca_stack.IsVisible = false;

        }
        public PagmentiUscitaPage(DocumentoUscita item)
        {
            InitializeComponent();
            Title = "Pagamenti";
            Item = item;

            BindingContext = this;

            this.AddCommonToolbar();
            marca_stack.IsVisible = false;
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            #region Salve
            if (sender == this.save)
            {
                string valida = "";

                // The only check is that a customer is set. Messages build up in valida, so an
                // empty string means the input is valid.
                if (Item.Cliente == null)
                    valida += "Inserire il cliente";


                if (valida != "")
                {
                    await DisplayAlert(" Inserimento dati", valida, "Ok");
                }
                else
                {
                    AppManager.FattureProForma.SalvaDocumentoBW(Item);
                    await this.Navigation.PopAsync();
                }
            }
            #endregion
            #region stampa
            else if (sender == this.print)
            {
                string valida = "";

                if (Item.Cliente == null)
                    valida += "Inserire il cliente";


                if (valida != "")
                {
                    await DisplayAlert(" Inserimento dati", valida, "Ok");
                }
                else
                {
                    // Printing saves first, then passes the customer's first contact, or null when
                    // the customer has none.
                    AppManager.FattureProForma.SalvaDocumentoBW(Item);

                    Contatto contatto = null;
                    if (Item.Cliente.Contatti.Count > 0)
                        contatto = Item.Cliente.Contatti[0];

                    await DependencyService.Get<IStampa>().Stampa(Item, contatto, this.Parent as Page);
                }
            }
            #endregion
            #region Aggiungi Pagamento

            else if (sender == this.aggiungi)
            {
                // The new payment is prefilled with the unpaid remainder. For example, Totale 100
                // with payments of 30 and 50 gives 20. If the payments already reach or exceed the
                // total, Importo keeps its default.
                decimal resto = Item.Totale - Item.PagamentiPrevisti.Sum(o => o.Importo);
                //nuovo pagamento
                VocePagamento vp = new VocePagamento() { Id = Guid.NewGuid().ToString() };
                if (resto > 0)
                    vp.Importo = resto;

                VociPagamentoPage pdp = new VociPagamentoPage(vp, true);
                pdp.Salva += (object snd, VocePagamento ee) =>
                {
                    VocePagamento vv = Item.PagamentiPrevisti.FirstOrDefault(o => o.Id == ee.Id);
                    if (vv != null)
                    {

                        // Inserting at i pushes the old entry to i+1 before it is removed, so the
                        // replacement keeps the same position in the list.
                        int i = Item.PagamentiPrevisti.IndexOf(vv);
                        Item.PagamentiPrevisti.Insert(i, ee);
                        Item.PagamentiPrevisti.Remove(vv);
                    }
                    else
                        Item.PagamentiPrevisti.Add(ee);
                };
                await Navigation.PushAsync(pdp);
            }
            #endregion
        }
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is VocePagamento dpr)
            {
                // The child page edits a clone, so cancelling leaves the listed entry untouched.
                // The edited copy replaces it only when Salva fires.
                VociPagamentoPage p = new VociPagamentoPage(Serializzatore<VocePagamento>.BinaryClone(dpr), true);
                p.Salva += (object snd, VocePagamento ee) =>
                {
                    VocePagamento vv = Item.PagamentiPrevisti.FirstOrDefault(o => o.Id == ee.Id);
                    if (vv != null)
                    {

                        int i = Item.PagamentiPrevisti.IndexOf(vv);
                        Item.PagamentiPrevisti.Insert(i, ee);
                        Item.PagamentiPrevisti.Remove(vv);
                    }
                    else
                        Item.PagamentiPrevisti.Add(ee);
                };
                await Navigation.PushAsync(p);
                // Clearing the selection lets the same row be tapped again. The resulting null
                // selection fails the type test above and is ignored.
                this.PagamentiListView.SelectedItem = null;
            }

        }



        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refreshes bindings on Item when returning from a child page.
            OnPropertyChanged("Item");
        }
        #region Funzioni

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Each row's button has that row's payment as its binding context.
            if (sender is Button b && b.BindingContext is VocePagamento ar)
            {
                bool risp = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (risp)
                {
                    Item.PagamentiPrevisti.Remove(ar);

                }
            }
        }
        #endregion
    }
}
