/*
 * Creates or edits a Pesata (weighing) record in a Xamarin.Forms page that binds to itself and
 * gathers the record's lotti, customer and packaging from other pages through MessagingCenter.
 * Lotti arrive on "CaricaLottoOrdinato", which replaces an existing entry by Id or appends a new
 * one, and leave on "DeleteLottoOrdinato". The customer and packaging subscriptions are made just
 * before the picker page is pushed, and each one drops itself once a value arrives. Handlers that
 * find the page off the navigation stack unsubscribe, and CleanUp does the same. Saving validates
 * the record, then sends it as "AddPesata" or "EditPesata" depending on the constructor used, and
 * pops the page.
 */
using FatturaElettronica;
using MelleZo.Converters;
using MelleZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPesataPage : ContentPage, ICleanUp
    {
        public Pesata Item { get; set; }
        /// <summary>
        /// Builds the picker's items from the CausalePesata enum names in declaration order, each
        /// passed through SplitCamelCase, and rebuilds the list on every get.
        /// </summary>
        public List<string> CausaleNomi => Enum.GetNames(typeof(CausalePesata)).Select(b => b.SplitCamelCase()).ToList();
        /// <summary>
        /// Set to true only by the parameterless constructor, and decides whether saving sends
        /// "AddPesata" or "EditPesata".
        /// </summary>
        bool nuovo = false;
        public NewPesataPage()
        {
            InitializeComponent();

            // A new record gets a fresh Guid id, the current date and time of day, and Vendita as
            // its default causale.
            Item = new Pesata { Id = Guid.NewGuid().ToString(), Data = DateTime.Now, Ora = DateTime.Now.TimeOfDay, Causale = CausalePesata.Vendita };

            // Bindings resolve against the page itself, so their paths start with Item, as in the
            // "Item.IdFornitore" binding below.
            BindingContext = this;

            this.AddCommonToolbar();

            nuovo = true;

            Title = "Nuova pesata";

            AddHandler();
        }

        /// <summary>
        /// Edit constructor: the given pesata is bound directly, so edits change that instance even
        /// before saving, and nuovo stays false.
        /// </summary>
        public NewPesataPage(Pesata pesata)
        {
            InitializeComponent();

            Item = pesata;

            BindingContext = this;

            this.AddCommonToolbar();

            AddHandler();
        }

        void AddHandler()
        {
            MessagingCenter.Subscribe<LottoOrdinato>(this, "CaricaLottoOrdinato", (lotto) =>
            {
                // A page that was popped without CleanUp can still receive messages. On the first
                // such message it removes its subscriptions instead of changing its item.
                if (!Navigation.NavigationStack.Contains(this))
                {
                    RemoveHandler();
                    return;
                }

                // An entry with the same Id is replaced at its own index, so list order is kept.
                // For example, an edited lotto at position 2 stays at position 2.
                LottoOrdinato lottoPrecedente = Item.Lotti.Where(arg => arg.Id == lotto.Id).FirstOrDefault();
                if (lottoPrecedente != null)
                {
                    var index = Item.Lotti.IndexOf(lottoPrecedente);
                    Item.Lotti.RemoveAt(index);
                    Item.Lotti.Insert(index, lotto);
                }
                else
                    Item.Lotti.Add(lotto);
            });

            MessagingCenter.Subscribe<LottoOrdinato>(this, "DeleteLottoOrdinato", (lotto) =>
            {
                if (!Navigation.NavigationStack.Contains(this))
                {
                    RemoveHandler();
                    return;
                }

                // A message whose Id is not in the list leaves it unchanged.
                LottoOrdinato lottoPrecedente = Item.Lotti.Where(arg => arg.Id == lotto.Id).FirstOrDefault();
                if (lottoPrecedente != null)
                    Item.Lotti.Remove(lottoPrecedente);
            });
        }

        void RemoveHandler()
        {
            MessagingCenter.Unsubscribe<LottoOrdinato>(this, "CaricaLottoOrdinato");
            MessagingCenter.Unsubscribe<LottoOrdinato>(this, "DeleteLottoOrdinato");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                string message = "";

                // Vendita and CLD require a customer, and other causali skip that check. Only the
                // first failing rule is shown.
                if ((Item.Causale == CausalePesata.Vendita || Item.Causale == CausalePesata.CLD) && string.IsNullOrEmpty(Item.IdCliente))
                    message = "Inserire il cliente";
                else if (Item.Lotti.Count == 0)
                    message = "Inserire almeno un lotto";

                if (message != "")
                {
                    await DisplayAlert(" Inserimento dati", message, "Ok");
                    return;
                }

                if (nuovo)
                    MessagingCenter.Send(Item, "AddPesata");
                else
                    MessagingCenter.Send(Item, "EditPesata");

                await Navigation.PopAsync();
            }
            else if (sender == aggiungi)
            {
                // The stock page receives the item itself, and chosen lotti come back through
                // "CaricaLottoOrdinato".
                await Navigation.PushAsync(new SelectStockPage(Item));
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Lotto lotto)
            {
                // The tapped lotto is duplicated before it is opened, so the editor works on a
                // copy. The selection is then cleared so the same row can be tapped again.
                await Navigation.PushAsync(new NewLotto(AppManager.Lotti.Duplica(lotto), lotto.IdFornitore));

                LottiListView.SelectedItem = null;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if ((sender as Button).BindingContext is LottoOrdinato lotto)
            {
                // Removes the lotto from the item directly, without sending a message.
                bool delete = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (delete)
                    Item.Lotti.Remove(lotto);
            }
        }

        async void Fornitore_Clicked(object sender, EventArgs e)
        {
            if (sender == infos)
            {
                // Info button: the situation page opens only if IdCliente resolves to a stored
                // customer.
                Cliente anagrafica = AppManager.Clienti.GetItem(Item.IdCliente);
                if (anagrafica != null)
                    await Navigation.PushAsync(new SituazioneTabbedPage(anagrafica));

                return;
            }
            else
            {
                // One-shot subscription registered before the picker is pushed. It unsubscribes on
                // its first message, and a null selection leaves IdCliente unchanged.
                MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
                {
                    if (!Navigation.NavigationStack.Contains(this))
                    {
                        RemoveHandler();
                        return;
                    }

                    MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                    if (select != null)
                        Item.IdCliente = select.Id;
                });

                await Navigation.PushAsync(new ClientiPage(true));
            }
        }

        void Picker_Change(object sender, EventArgs e)
        {
            // The same IdFornitore binding is shown through a supplier converter for
            // ResoAlFornitore and through a customer converter for every other causale.
            if (Item.Causale == CausalePesata.ResoAlFornitore)
                forniname.SetBinding(Label.TextProperty, "Item.IdFornitore", converter: new FornitoreConverter());
            else
                forniname.SetBinding(Label.TextProperty, "Item.IdFornitore", converter: new ClienteConverter());
        }

        async void Imballo_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", (select) =>
            {
                // Unsubscribes before the stack check, so the first message always ends this
                // subscription.
                MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
                if (!Navigation.NavigationStack.Contains(this))
                    return;

                if (select != null)
                {
                    Item.IdImballo = select.Id;
                    // The packaging's tare fills Tara only while Tara is still 0, so a tare
                    // already entered is kept.
                    if (Item.Tara == 0)
                        Item.Tara = select.Tara;
                }
            });

            await Navigation.PushAsync(new ImballiPage(true));
        }


        /// <summary>
        /// Drops all four message subscriptions this page can hold.
        /// </summary>
        public void CleanUp()
        {
            RemoveHandler();
        }
    }
}
