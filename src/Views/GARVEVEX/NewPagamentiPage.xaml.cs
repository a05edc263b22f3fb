/*
 * Edits the planned payments of a PreventivoServizi document. The page binds to itself, so the
 * XAML reads the document through Item. Toolbar items save it, print it, add a payment entry, or
 * open an invoice built from it. Tapping a list row edits that entry, and a row button deletes it.
 * Child VociPagamentoPage instances report back through their Salva event, whose handlers change
 * PagamentiPrevisti. OnAppearing then re-raises the Item notification so the bindings show changes
 * made while the child page was open.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Models;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPagamentiPage : ContentPage
    {
        public PreventivoServizi Item
        {
            get;
            set;
        }

        public NewPagamentiPage()
        {
            InitializeComponent();

            Title = "Pagamenti";

            // A new document gets a fresh Guid id, the Nuovo flag and the current time as its
            // creation date.
            Item = new PreventivoServizi()
            {
                Id = Guid.NewGuid().ToString(),
                Nuovo = true,
                DataCreazione = DateTime.Now
            };

            BindingContext = this;

            this.AddCommonToolbar();
            marca_stack.IsVisible = false;
        }

        /// <summary>
        /// The given document is used directly, so edits on this page change the caller's instance.
        /// </summary>
        public NewPagamentiPage(PreventivoServizi item)
        {
            InitializeComponent();

            Title = "Pagamenti";

            Item = item;

            BindingContext = this;

            this.AddCommonToolbar();
            marca_stack.IsVisible = false;
        }

        /// <summary>
        /// Picks the action by comparing sender with the named toolbar items; each branch ends with
        /// a return, so at most one action runs per click.
        /// </summary>
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                string msgErrori = "";

                // The only check is that a client is set; without one an alert is shown and
                // nothing is saved or printed.
                if (this.Item.Cliente == null) msgErrori = "Inserire il cliente";

                if (msgErrori != "")
                {
                    await DisplayAlert(" Inserimento dati", msgErrori, "Ok");
                    return;
                }
                else
                {
                    AppManager.Preventivi.SalvaDocumento(this.Item);
                    await Navigation.PopAsync();
                    msgErrori = null;
                    return;
                }
            }
            if (sender == print)
            {
                string msgErrori = "";

                if (this.Item.Cliente == null) msgErrori = "Inserire il cliente";

                if (msgErrori != "")
                {
                    await DisplayAlert(" Inserimento dati", msgErrori, "Ok");
                    return;
                }
                else
                {
                    AppManager.Preventivi.SalvaDocumento(this.Item);

                    // Printing receives the client's first contact, or null when the client has
                    // none.
                    Models.Contatto c = null;
                    if (this.Item.Cliente.Contatti.Count > 0)
                        c = this.Item.Cliente.Contatti[0];

                    
                    // The parent cast to Page is passed, which is null when the parent is not a
                    // Page.
                    await DependencyService.Get<IStampa>().Stampa(this.Item, c, this.Parent as Page);
                    
                    msgErrori = null;
                    c = null;
                    return;
                }
            }
            if (sender == aggiungi)
            {
                VociPagamentoPage child = new VociPagamentoPage(false);
                // Each entry the child saves is appended to the end of the list.
                child.Salva += (snd, ee) => 
                {
                    this.Item.PagamentiPrevisti.Add(ee);
                };

                await Navigation.PushAsync(child);

                child = null;
                return;
            }
            if (sender == fattura)
            {
                IEnumerable<Models.VocePagamento> selezionati = this.Item.PagamentiPrevisti.Where(o => o.Selezionato);

                if (selezionati.Count() > 0)
                {
                   // The invoice is built from the whole document, not from the selected entries;
                   // the selection only decides whether it is created at all.
                   await Navigation.PushAsync(new MelleZo.Views.BW.NewDocUscitaBWTabbedPage(AppManager.FattureProForma.CreaFattura(this.Item)));
                }

                selezionati = null;
                return;
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Models.VocePagamento;
            if (item == null)
                return;

            // The child edits a binary clone, so leaving it without saving leaves the listed entry
            // unchanged.
            VociPagamentoPage child = new VociPagamentoPage(Serializzatore<Models.VocePagamento>.BinaryClone(item), false);
            child.Salva += (snd, ee) => 
            {
                // Entries are matched by Id. With the old entry at index 2, Insert puts the edit
                // at 2 and shifts the old one to 3; Remove then leaves the edit at 2, keeping its
                // position. When no entry matches, the edit is appended.
                VocePagamento v = this.Item.PagamentiPrevisti.FirstOrDefault(o => o.Id == ee.Id);
                if (v != null)
                {
                    int index = this.Item.PagamentiPrevisti.IndexOf(v);
                    this.Item.PagamentiPrevisti.Insert(index, ee);
                    this.Item.PagamentiPrevisti.Remove(v);
                }
                else
                    this.Item.PagamentiPrevisti.Add(ee);
            };
            await Navigation.PushAsync(child);

            // Clearing the selection lets the same row be tapped again; the resulting null
            // selection returns early above.
            PagamentiListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            OnPropertyChanged("Item");
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Each row's button carries that row's payment entry as its binding context.
            Button context = sender as Button;

            Models.VocePagamento tempItem = context.BindingContext as Models.VocePagamento;
            if (tempItem == null)
                return;

            bool response = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
            bool answer = response;
            if (answer == true)
            {
                // The entry is removed only if the user confirms the dialog.
                this.Item.PagamentiPrevisti.Remove(tempItem);
            }
        }
    }
}
