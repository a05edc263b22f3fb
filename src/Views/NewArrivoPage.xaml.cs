/*
 * Edits one Arrivo and its lots: the parameterless constructor starts a new record, and the other
 * constructor edits an existing one. Lot changes come back as "CaricaLotto" and "DeleteLotto"
 * messages, which update Item.Lotti and then call Salva. Salva publishes the lots and the arrivo
 * as messages inside an AppManager transaction. When Causale is Reso, the page works on LottiResi
 * and clients instead of Lotti and suppliers. Each message handler drops every subscription once
 * the page is no longer on the navigation stack, and CleanUp does the same.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.Converters;
using ZXing.Net.Mobile.Forms;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewArrivoPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Only the parameterless constructor sets this to true, and the first Salva sets it to
        /// false, so the first save sends "AddArrivo" and every later save sends "EditArrivo".
        /// </summary>
        private bool nuovo;
        /// <summary>
        /// Set to true before a NewLotto page is pushed, and back to false when that page
        /// disappears.
        /// </summary>
        private bool newlotto;

        public Arrivo Item { get; set; }

        public NewArrivoPage()
        {
            InitializeComponent();
            // A new record gets a fresh Guid id, the current time and the Acquisto causale.
            Item = new Arrivo
            {
                Id = Guid.NewGuid().ToString(),
                DataArrivo = DateTime.Now,
                Causale = CausaleArrivo.Acquisto
            };
            // The page binds to itself, so XAML paths start with "Item.", as the bindings in
            // Picker_Change do.
            BindingContext = this;
            this.AddCommonToolbar();
            nuovo = true;
            Title = "Nuovo arrivo";
            AddHandler();
        }

        public NewArrivoPage(Arrivo arrivo)
        {
            InitializeComponent();
            Item = arrivo;
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Modifica arrivo";
            AddHandler();
        }

        private void AddHandler()
        {
            // Replaces the lot that has the same Id at the same index, or appends the lot if none
            // matches, then saves. Example: Lotti [A,B,C] and an incoming B' with B's Id gives
            // [A,B',C].
            MessagingCenter.Subscribe<Lotto>(this, "CaricaLotto", (lotto) => {
                // A message can arrive after this page has been popped, so the page drops all its
                // subscriptions instead of changing a stale Item.
                if (!Navigation.NavigationStack.Contains(this))
                {
                    RemoveHandler();
                    return;
                }

                var item = Item.Lotti.Where(arg => arg.Id == lotto.Id).FirstOrDefault();
                if (item != null) {
                    var index = Item.Lotti.IndexOf(item);
                    Item.Lotti.RemoveAt(index);
                    Item.Lotti.Insert(index, lotto);
                } else
                    Item.Lotti.Add(lotto);
                Salva();
            });
            // A lot whose Id is not in Lotti is ignored and nothing is saved. Button_Clicked sends
            // this message itself, so this page handles its own delete request.
            MessagingCenter.Subscribe<Lotto>(this, "DeleteLotto", (lotto) =>
            {
                if (!Navigation.NavigationStack.Contains(this))
                {
                    RemoveHandler();
                    return;
                }

                var item = Item.Lotti.Where(arg => arg.Id == lotto.Id).FirstOrDefault();
                if (item != null) {
                    Item.Lotti.Remove(item);
                    Salva();
                }
            });
        }

        /// <summary>
        /// Removes all five message keys that this page subscribes to, including the one-shot
        /// selection keys.
        /// </summary>
        private void RemoveHandler()
        {
            MessagingCenter.Unsubscribe<Lotto>(this, "CaricaLotto");
            MessagingCenter.Unsubscribe<Lotto>(this, "DeleteLotto");
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
        }

        public List<string> CausaleNomi
        {
            get
            {
                // One entry per enum name in declaration order, each passed through
                // SplitCamelCase.
                return Enum.GetNames(typeof(CausaleArrivo)).Select(b => b.SplitCamelCase()).ToList();
            }
        }

        /// <summary>
        /// Toolbar items are told apart by their Text, so these branches depend on the exact
        /// captions "Salva" and "Aggiungi lotto".
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var tool = (sender as ToolbarItem);
            if (tool.Text == "Salva")
            {
                // Checks run in order and only the first failure is shown: supplier missing, then
                // an empty Lotti list (or LottiResi when the causale is Reso).
                string error = "";
                if (string.IsNullOrEmpty(this.Item.IdFornitore))
                    error = "Inserire il fornitore";
                else if (this.Item.Causale != CausaleArrivo.Reso && this.Item.Lotti.Count == 0)
                    error = "Inserire almeno un lotto";
                else if (this.Item.Causale == CausaleArrivo.Reso && this.Item.LottiResi.Count == 0)
                    error = "Inserire almeno un lotto";
                if (error != "")
                    await DisplayAlert(" Inserimento dati", error, "Ok");
                else {
                    // Saves before popping, so the messages go out while the page is still on the
                    // stack.
                    Salva();
                    await Navigation.PopAsync();
                    error = null;
                }
            }
            else if (tool.Text == "Aggiungi lotto")
            {
                // Reuses the create-lot handler, which does not read its arguments, so null is
                // passed for both.
                Button_Clicked_1(null, null);
            }
        }

        private void Salva()
        {
            // The lot and arrivo messages are sent between BeginTransaction and CommitTransaction.
            // LottiResi are never sent here; they go out only as part of Item.
            AppManager.BeginTransaction();
            if (Item.Causale != CausaleArrivo.Reso)
            {
                // Iterates over a copy, so a subscriber that changes Lotti during a Send does not
                // break the enumeration.
                foreach (var lotto in Item.Lotti.ToList())
                {
                    lotto.Attivo = true;
                    lotto.IdFornitore = Item.IdFornitore;
                    // A NumCode above zero means the lot is sent as an edit; zero or below means
                    // it is sent as a new lot.
                    if (lotto.NumCode > 0)
                        MessagingCenter.Send(lotto, "EditLotto");
                    else
                        MessagingCenter.Send(lotto, "AddLotto");
                }
            }
            if (nuovo)
                MessagingCenter.Send(Item, "AddArrivo");
            else
                MessagingCenter.Send(Item, "EditArrivo");
            AppManager.CommitTransaction();
            nuovo = false;
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Lotto;
            if (item != null)
            {
                // For Reso, a client must be chosen first. The returned lot replaces the entry
                // with the same Id by remove-then-add, so an edited entry moves to the end of
                // LottiResi.
                if (Item.Causale == CausaleArrivo.Reso)
                {
                    if (string.IsNullOrEmpty(Item.IdFornitore))
                    {
                        await DisplayAlert("Indicare il cliente", "E' necessario prima selezionare il cliente per il reso", "Ok");
                    }
                    else
                    {
                        LottoResoPage page = new LottoResoPage(item);
                        page.OnReturn += (sendi, eo) =>
                        {
                            var existe = Item.LottiResi.FirstOrDefault(o => o.Id == eo.Id);
                            if (existe != null)
                                Item.LottiResi.Remove(existe);
                            Item.LottiResi.Add(eo);
                        };
                        await Navigation.PushAsync(page);
                    }
                }
                else
                {
                    // The lot goes through AppManager.Lotti.Duplica before it is edited. Clearing
                    // the selection afterwards lets the same row fire again, and the null
                    // selection this raises is skipped by the item check above.
                    await Navigation.PushAsync(new NewLotto(AppManager.Lotti.Duplica(item), Item.IdFornitore));
                    LottiListView.SelectedItem = null;
                }
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var tool = (sender as Button);
            var item = tool.BindingContext as Lotto;
            if (item != null)
            {
                // Deletion only goes ahead after the user confirms.
                var risp = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
                if (risp)
                    MessagingCenter.Send(item, "DeleteLotto");
            }
        }

        private async void Fornitore_Clicked(object sender, EventArgs e)
        {
            if (Item.Causale == CausaleArrivo.Reso)
            {
                // The infos button opens the situation page for the current party. The other
                // button subscribes once and pushes a selection page. For Reso, IdFornitore holds
                // a client id, which is looked up in AppManager.Clienti.
                if (sender == infos)
                {
                    Cliente cli = AppManager.Clienti.GetItem(Item.IdFornitore);
                    if (cli != null)
                        await Navigation.PushAsync(new SituazioneTabbedPage(cli));
                }
                else
                {
                    MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
                    {
                        // Unsubscribes on the first delivery, so one selection sets the id at most
                        // once.
                        MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                        if (!Navigation.NavigationStack.Contains(this))
                        {
                            RemoveHandler();
                            return;
                        }
                        if (select != null)
                        {
                            Item.IdFornitore = select.Id;
                            // The Item reference itself does not change, so this notification
                            // makes the "Item.…" bindings read IdFornitore again.
                            OnPropertyChanged("Item");
                        }
                    });
                    await Navigation.PushAsync(new ClientiPage(true));
                }
            }
            else
            {
                if (sender == infos)
                {
                    Fornitore fornitore = AppManager.Fornitori.GetItem(Item.IdFornitore);
                    if (fornitore != null)
                        await Navigation.PushAsync(new SituazioneTabbedPage(fornitore));
                }
                else
                {
                    MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) =>
                    {
                        // Same one-shot pattern as the client selection, but for suppliers.
                        MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
                        if (!Navigation.NavigationStack.Contains(this))
                        {
                            RemoveHandler();
                            return;
                        }
                        if (select != null)
                        {
                            Item.IdFornitore = select.Id;
                            OnPropertyChanged("Item");
                        }
                    });
                    await Navigation.PushAsync(new FornitoriPage(true));
                }
            }
        }

        private async void Imballo_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", (select) =>
            {
                if (!Navigation.NavigationStack.Contains(this))
                {
                    RemoveHandler();
                    return;
                }
                if (select != null)
                {
                    Item.IdImballo = select.Id;
                    // The packaging tare is copied only when no tare is set. Example: Tara 0 with
                    // select.Tara 1.5 gives 1.5, while Tara 2 stays 2.
                    if (Item.Tara == 0)
                        Item.Tara = select.Tara;
                }
                // Unsubscribes after the first delivery. The guard path above relies on
                // RemoveHandler to do this instead.
                MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
            });
            await Navigation.PushAsync(new ImballiPage(true));
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            if (Item.Causale == CausaleArrivo.Reso)
            {
                if (string.IsNullOrEmpty(Item.IdFornitore))
                    await DisplayAlert("Indicare il cliente", "E' necessario prima selezionare il cliente per il reso", "Ok");
                else
                {
                    // Without a lot argument, LottoResoPage starts empty, and its result is merged
                    // into LottiResi by Id as in OnItemSelected.
                    LottoResoPage page = new LottoResoPage();
                    page.OnReturn += (sendi, eo) =>
                    {
                        var existe = Item.LottiResi.FirstOrDefault(o => o.Id == eo.Id);
                        if (existe != null)
                            Item.LottiResi.Remove(existe);
                        Item.LottiResi.Add(eo);
                    };
                    await Navigation.PushAsync(page);
                }
            }
            else
            {
                newlotto = true;
                // NewLotto receives only the supplier id. Its lot reaches Lotti only through a
                // "CaricaLotto" message.
                var page = new NewLotto(Item.IdFornitore);
                page.Disappearing += (sendo, oo) => {
                    newlotto = false;
                };
                await Navigation.PushAsync(page);
            }
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            var tool = (sender as Button);
            var item = tool.BindingContext as Lotto;
            if (item != null)
            {
                // Prints one copy of the row's lot through the IStampa dependency service, passing
                // the parent as a Page.
                await DependencyService.Get<IStampa>().Stampa(item, Parent as Page, 1);
            }
        }

        private void Picker_Change(object sender, EventArgs e)
        {
            // Switching the causale swaps the name converter, the button caption and which list is
            // shown. Both lists keep their contents.
            if (Item.Causale == CausaleArrivo.Reso)
            {
                forniname.SetBinding(Label.TextProperty, "Item.IdFornitore", BindingMode.Default, new ClienteConverter());
                btn_crea.Text = "Carica lotto";
                LottiListView.ItemsSource = Item.LottiResi;
            }
            else
            {
                forniname.SetBinding(Label.TextProperty, "Item.IdFornitore", BindingMode.Default, new FornitoreConverter());
                btn_crea.Text = "Crea lotto";
                LottiListView.ItemsSource = Item.Lotti;
            }
        }

        /// <summary>
        /// Called on cleanup so no subscription outlives the page.
        /// </summary>
        public void CleanUp()
        {
            RemoveHandler();
        }
    }
}
