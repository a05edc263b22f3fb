/*
 * Lets the user review and edit the payment schedule of an incoming document, binding the page to
 * itself so the XAML reads `Item` and `IsPagabile` directly. Both constructors set up `Item` and
 * then call `CheckPagamento`, which gives a payable document a default payment term and computes
 * its instalments. The toolbar handlers check the document before saving or printing it, or
 * recompute the instalments in place. Choosing another term goes through a one-shot
 * `MessagingCenter` subscription on "SelectTP", which the handler removes when the message arrives
 * and `CleanUp` removes when the page is discarded.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Util;
using MelleZo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocIngressoPagamentiPage : ContentPage, ICleanUp
    {
        public DocumentoIngresso Item { get; set; }

        /// <summary>
        /// True only when the integer value of `Causale` is greater than 1: a value of 2 makes the
        /// document payable, while 0 or 1 do not.
        /// </summary>
        public bool IsPagabile
        {
            get
            {
                return (int)Item.Causale > 1;
            }
        }

        public NewDocIngressoPagamentiPage()
        {
            InitializeComponent();

            Title = "Pagamenti";

            // A blank document gets a fresh GUID id, the `Nuovo` flag and the current time as its
            // creation date.
            Item = new DocumentoIngresso
            {
                Id = Guid.NewGuid().ToString(),
                Nuovo = true,
                DataCreazione = DateTime.Now
            };

            // Runs before `BindingContext` is assigned, so the first binding pass already sees any
            // default payments.
            CheckPagamento();

            BindingContext = this;

            this.AddCommonToolbar();
        }

        public NewDocIngressoPagamentiPage(DocumentoIngresso item)
        {
            InitializeComponent();

            Title = "Pagamenti";

            Item = item;

            CheckPagamento();

            BindingContext = this;

            this.AddCommonToolbar();
        }

        void CheckPagamento()
        {
            // Only fills in payments when the document is payable, has none yet and at least one
            // term is loaded, so existing payments are never replaced. It prefers the term whose
            // `Codice` equals "contanti" ignoring case, and otherwise falls back to the first
            // loaded term.
            if (IsPagabile && Item.Pagamenti == null && AppManager.TerminiPagamento.Items.Count > 0)
            {
                TerminiPagamento tp = AppManager.TerminiPagamento.Items.FirstOrDefault(o => o.Codice.ToLower() == "contanti");
                if (tp != null)
                    Item.Pagamenti = AppManager.TerminiPagamento.Duplica(tp);
                else
                    Item.Pagamenti = AppManager.TerminiPagamento.Duplica(AppManager.TerminiPagamento.Items[0]);

                UtilPagamenti.CalcolaPagamenti(Item);
            }
        }

        async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sender == save)
            {
                string error = "";
                // Checks run in order and the first failure wins. `CheckEsistente` is consulted
                // only when a supplier and at least one lot or packaging are present, and an empty
                // string from it means the save may proceed.
                if (Item.Fornitore == null)
                    error = "Inserire il fornitore";
                else  if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0)
                    error = "Inserire almeno un lotto o un imballaggio";
                else
                    error = AppManager.DDTIngresso.CheckEsistente(Item);

                if (error != "")
                {
                    await DisplayAlert(" Inserimento dati", error, "Ok");
                    return;
                }
                AppManager.DDTIngresso.SalvaDocumento(Item);

                await Navigation.PopAsync();
            }
            else if (sender == print)
            {
                // Printing repeats the basic checks but not `CheckEsistente`, then saves before
                // printing.
                string error = "";
                if (Item.Fornitore == null)
                    error = "Inserire il fornitore";
                else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0)
                    error = "Inserire almeno un lotto o un imballaggio";

                if (error != "")
                {
                    await DisplayAlert(" Inserimento dati", error, "Ok");
                    return;
                }
                AppManager.DDTIngresso.SalvaDocumento(Item);

                // The supplier's first contact is passed to the printer, or null when the supplier
                // has no contacts.
                Contatto c = null;
                if (Item.Fornitore.Contatti.Count > 0)
                    c = Item.Fornitore.Contatti[0];

                await DependencyService.Get<IStampa>().Stampa(Item, c, Parent as Page);
            }
            else if (sender == allinea)
            {
                // Recomputes the instalments and raises a change for "Item" so that every binding
                // rooted at `Item` is read again.
                UtilPagamenti.CalcolaPagamenti(Item);
                OnPropertyChanged("Item");
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Selections that are not a `Lotto` are ignored.
            var item = args.SelectedItem as Lotto;
            if (item == null)
                return;

            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));

            // Manually deselect item.
            PagamentiListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Raises these changes again whenever the page reappears, so values edited on pushed
            // pages are shown.
            OnPropertyChanged("IsPagabile");
            OnPropertyChanged("Item.Pagamenti.AtomPagamenti");
        }

        async void Pagamenti_Clicked(System.Object sender, System.EventArgs e)
        {
            // Subscribes before pushing the picker. The handler unsubscribes at once, so only the
            // first selection is applied, and it ignores the message if `Parent` is no longer on
            // the navigation stack or nothing was selected.
            MessagingCenter.Subscribe<TerminiPagamento>(this, "SelectTP", (select) =>
            {
                MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");

                if (!Navigation.NavigationStack.Contains(Parent))
                    return;

                if (select != null)
                {
                    Item.Pagamenti = AppManager.TerminiPagamento.Duplica(select);
                    UtilPagamenti.CalcolaPagamenti(Item);
                    OnPropertyChanged("Item");
                }
            });

            await Navigation.PushAsync(new TerminiPagamentoPage(true));
        }

        private void Switch_Toggled(System.Object sender, ToggledEventArgs e)
        {
            var sw = sender as Switch;
            var obj = sw.BindingContext as AtomPagamento;
            if (obj == null)
                return;

            // Switching on marks the instalment as paid in full now by copying `ImportoDovuto`.
            // Switching off resets it to zero with no payment date.
            if (e.Value)
            {
                obj.Importo = obj.ImportoDovuto;
                obj.DataPagamento = DateTime.Now;
            }
            else
            {
                obj.Importo = 0;
                obj.DataPagamento = null;
            }
        }

        public void CleanUp()
        {
            // Drops the "SelectTP" subscription if the page is discarded before any selection
            // arrives.
            MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");
        }
    }
}
