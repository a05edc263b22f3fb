/*
 * Edits the expected payments of a contract on a Xamarin.Forms page that binds to itself, so the
 * XAML reads everything through Item. One toolbar handler checks which toolbar item was tapped to
 * save, print, add a payment entry or open an invoice built from the contract. Adding and editing
 * both push VociPagamentoPage, and its Salva event either puts the returned entry in place of the
 * one with the same Id or appends it. OnAppearing raises a change for Item so the bindings re-read
 * the contract after a pushed page returns.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Collections.Generic;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation ( XamlCompilationOptions.Compile )]
    public partial class PagamentiContrattoPage : ContentPage {
        public Contratto Item { get; set; }
        public PagamentiContrattoPage () {
            InitializeComponent ();
            Title = "Pagamenti";
            // A new contract gets a fresh Guid as Id, is flagged as new and as a service, and
            // expires 365 days after today.
            Item = new Contratto () { Id = Guid.NewGuid ().ToString (), Nuovo = true, DataCreazione = DateTime.Now, IsServizio = true, Data = DateTime.Today, DataScadenza = DateTime.Today.AddDays (365) };

            BindingContext = this;
            this.AddCommonToolbar ();

            marca_stack.IsVisible = false;
        }
        /// <summary>
        /// Shows an existing contract; the payment handlers below change the PagamentiPrevisti list
        /// of the contract that was passed in.
        /// </summary>
        public PagamentiContrattoPage ( Contratto item ) {
            InitializeComponent ();
            Title = "Pagamenti";
            Item = item;

            BindingContext = this;
            this.AddCommonToolbar ();

            marca_stack.IsVisible = false;
        }

        async void ToolbarItem_Clicked ( object sender, EventArgs e ) {
            // The sender is compared with each named toolbar item, and the branches are separate
            // ifs with one matching per tap.
            if ( sender == save ) {
                string err = "";
                // A missing client is the only check; the alert returns before anything is saved.
                if ( Item.Cliente == null )
                    err = "Inserire il cliente";

                if ( err != "" ) {
                    await DisplayAlert ( " Inserimento dati",err,"Ok" );
                    return;
                }
                else {
                    AppManager.Contratti.SalvaDocumento ( Item );
                    await this.Navigation.PopAsync ();
                }
            }
            if ( sender == print ) {
                string err = "";
                if ( Item.Cliente == null )
                    err = "Inserire il cliente";

                if ( err != "" ) {
                    await DisplayAlert ( " Inserimento dati",err,"Ok" );
                    return;
                }
                else {
                    // Printing always saves the contract first, so the printed document matches
                    // what is stored.
                    AppManager.Contratti.SalvaDocumento ( Item );

                    // The first contact of the client goes to the print service, or null when the
                    // client has no contacts.
                    Contatto cc = null;
                    if ( Item.Cliente.Contatti.Count > 0 )
                        cc = Item.Cliente.Contatti[ 0 ];

                    await DependencyService.Get<MelleZo.Services.IStampa> ().Stampa ( Item,cc,( Parent as Page ) );
                }
            }
            if ( sender == aggiungi ) {

                // The remaining amount becomes the default for the new entry: with Totale 1000 and
                // entries of 300 and 200 it is 500, and if nothing remains the amount stays unset.
                var manca = Item.Totale - Item.PagamentiPrevisti.Sum ( o => o.Importo );
                var voce = new VocePagamento () { Id = Guid.NewGuid ().ToString () };
                if ( manca > 0 ) voce.Importo = manca;

                var tt = new VociPagamentoPage ( voce,true );
                tt.Salva += ( snd,ee ) => {
                    // Inserting at the old index before removing the old entry keeps the list
                    // order when an entry with the same Id is replaced.
                    var vecchia = Item.PagamentiPrevisti.FirstOrDefault ( o => o.Id == ee.Id );
                    if ( vecchia != null ) {
                        var i = Item.PagamentiPrevisti.IndexOf ( vecchia );
                        Item.PagamentiPrevisti.Insert ( i,ee );
                        Item.PagamentiPrevisti.Remove ( vecchia );
                    }
                    else
                        Item.PagamentiPrevisti.Add ( ee );
                };

                await this.Navigation.PushAsync ( tt );
            }
            if ( sender == fattura ) {
                // An invoice is opened only when at least one entry is selected, and CreaFattura
                // receives the whole contract.
                var ll = Item.PagamentiPrevisti.Where ( o => o.Selezionato == true );
                if ( ll.Count () > 0 ) {
                    await this.Navigation.PushAsync ( new Views.BW.NewDocUscitaBWTabbedPage ( AppManager.FattureProForma.CreaFattura ( Item ) ) );
                }
            }
        }

        async void OnItemSelected ( object sender,SelectedItemChangedEventArgs args ) {
            var pg = args.SelectedItem as VocePagamento;
            if ( pg != null ) {
                // A binary clone is edited, so the listed entry changes only when Salva replaces
                // it by Id.
                var tt = new VociPagamentoPage ( Serializzatore<VocePagamento>.BinaryClone ( pg ),true );
                tt.Salva += ( snd,ee ) => {
                    var e = Item.PagamentiPrevisti.FirstOrDefault ( o => o.Id == ee.Id );
                    if ( e != null ) {
                        var i = Item.PagamentiPrevisti.IndexOf ( e );
                        Item.PagamentiPrevisti.Insert ( i,ee );
                        Item.PagamentiPrevisti.Remove ( e );
                    }
                    else
                        Item.PagamentiPrevisti.Add ( ee );
                };

                await this.Navigation.PushAsync ( tt );
                // Clearing the selection lets the same row be tapped again; the event this raises
                // has a null item and is ignored by the check above.
                PagamentiListView.SelectedItem = null;
            }
        }

        protected override void OnAppearing () {
            base.OnAppearing ();
            OnPropertyChanged ( "Item" );
        }

        async void Button_Clicked ( object sender, EventArgs e ) {
            var bt = (sender as Button);
            // The row's delete button carries its payment entry as BindingContext, and the entry
            // is removed only after confirmation.
            var ll = bt.BindingContext as VocePagamento;
            if ( ll != null ) {
                var rr = await DisplayAlert ( "Eliminazione","Eliminare l'oggetto selezonato?","Elimina","Annulla" );
                if ( rr ) {
                    Item.PagamentiPrevisti.Remove ( ll );
                }
            }
        }
    }
}
