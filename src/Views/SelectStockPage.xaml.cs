/*
 * A Xamarin.Forms page that builds or edits a weighing record (Pesata) by matching stock barcodes
 * and adding each match to the record's list of lots, with a weight, a package count and a price.
 * Barcode text reaches CercaLotto either at once or through a 300 ms timer that restarts on every
 * keystroke. CercaLotto loads the stock item and picks its price. Aggiungi_Clicked then checks the
 * entries, computes the net weight and inserts or updates a LottoOrdinato. Picker pages for stock,
 * customer and package answer through one-shot MessagingCenter subscriptions, which CleanUp
 * removes. The nuovo flag picks between the "AddPesata" and "EditPesata" messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using MelleZo.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Timers;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectStockPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Stock row being entered, set by CercaLotto from AppManager.Magazzino.Duplica of the
        /// barcode match, or built in barcode_entry_OnReturnPressed; cleared after each add.
        /// </summary>
        public Stock Item { get; set; }
        public Pesata Pesata { get; set; }
        /// <summary>
        /// Unit price for the current item; chosen in CercaLotto or taken from a saved line in
        /// Button_Clicked, and stored on the lot by Aggiungi_Clicked.
        /// </summary>
        public decimal Prezzo { get; set; }

        /// <summary>
        /// Delay timer for barcode searches; System.Timers.Timer raises Elapsed off the UI thread,
        /// which is why the handlers marshal CercaLotto to the main thread.
        /// </summary>
        private Timer _th = new Timer();
        /// <summary>
        /// Id of the LottoOrdinato being modified, set by Button_Clicked and reset to null after an
        /// add; null means the next add creates a new line.
        /// </summary>
        private string editing = null;

        public event EventHandler<Pesata> OnEditPesata;
        /// <summary>
        /// When true, CercaLotto returns without searching.
        /// </summary>
        private bool flagstop = false;
        /// <summary>
        /// Set only by the Cliente constructor; it makes CercaLotto ignore every barcode.
        /// </summary>
        private bool _per_reso;
        /// <summary>
        /// Opens an existing record: nuovo stays false, so adds and saves send "EditPesata".
        /// </summary>
        public SelectStockPage(Pesata pesata)
        {
            InitializeComponent();
            _th.Interval = 300;
            _th.Elapsed += (sender, ee) =>
            {
                // Stopping first makes the timer fire once per pause; the search reads the entry's
                // text at firing time, not the text from the keystroke that started the timer.
                _th.Stop();
                Device.BeginInvokeOnMainThread(() =>CercaLotto(barcode_entry.Text));

            };
            Pesata = pesata;
            Title = string.Format("Modifica pesata del {0:d} {1}", pesata.Data, pesata.Ora.ToString(@"hh\:mm"));
            BindingContext = this;
            this.AddCommonToolbar();
        }
        /// <summary>
        /// New sale record with a fresh Guid id, the current date and time and causale Vendita;
        /// nuovo makes its first store an "AddPesata".
        /// </summary>
        public SelectStockPage()
        {

            InitializeComponent();

            _th.Interval = 300;
            _th.Elapsed += (sender, ee) =>
            {
                _th.Stop();
                Device.BeginInvokeOnMainThread(() => CercaLotto(barcode_entry.Text));

            };

            Pesata = new Pesata
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausalePesata.Vendita,
                Ora = DateTime.Now.TimeOfDay
            };

            BindingContext = this;
            this.AddCommonToolbar();
            nuovo = true;
            Title = string.Format("Modifica pesata del {0:d} {1}", Pesata.Data, Pesata.Ora.ToString(@"hh\:mm"));
            
        }

        /// <summary>
        /// Same as the parameterless constructor, but with the given causale and a fixed title.
        /// </summary>
        public SelectStockPage(CausalePesata causale)
        {

            InitializeComponent();

            _th.Interval = 300;
            _th.Elapsed += (sender, ee) =>
            {
                _th.Stop();
                Device.BeginInvokeOnMainThread(() => CercaLotto(barcode_entry.Text));

            };


            Pesata = new Pesata
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = causale,
                Ora = DateTime.Now.TimeOfDay
            };

            BindingContext = this;
            this.AddCommonToolbar();
            nuovo = true;
            Title = "Deperimento Merce";

        }

        /// <summary>
        /// Record tied to a customer (IdCliente is null when cliente is null); barcode lookups are
        /// disabled through _per_reso and nuovo stays false.
        /// </summary>
        public SelectStockPage(Cliente cliente)
        {
            InitializeComponent();

            Pesata = new Pesata
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                IdCliente = cliente?.Id,
                Ora = DateTime.Now.TimeOfDay
            };

            _per_reso = true;
            BindingContext = this;
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Re-evaluated by the binding only when return is pressed in entry_fornitore, which raises
        /// the change notification.
        /// </summary>
        public bool IsPrivato => entry_fornitore.Text.Contains("254");

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // vaiapeso is set by the stock-list callback, so focus moves to the weight entry once,
            // on returning from that list.
            if (vaiapeso)
            {
                pesata_entry.Focus();
                vaiapeso = false;
            }
        }

        /// <summary>
        /// Enum names in declaration order, each passed through SplitCamelCase, for the causale
        /// picker.
        /// </summary>
        public List<string> CausaleNomi => Enum.GetNames(typeof(CausalePesata)).Select(b => b.SplitCamelCase()).ToList();

        private void Barcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            // With delayed search on, each keystroke restarts the 300 ms timer, so only a 300 ms
            // pause in typing triggers a lookup.
            if (AppManager.RitardaRicerca)
            {
                _th.Stop();
                _th.Start();
                

            } else CercaLotto(e.NewTextValue);
        }

        /// <summary>
        /// The price rule is: a customer whose code is not "0000254" gets the last outgoing-DDT
        /// price for that customer and lot barcode, or the lot price if there is none. Other
        /// customers and no customer get the lot price, and no barcode match gives 0. Empty text
        /// clears Item and price. Exceptions are reported through the "Error" message instead of
        /// being thrown.
        /// </summary>
        private void CercaLotto(string testo)
        {
            try
            {
                if (flagstop) return;
                if (_per_reso) return;
                if (!string.IsNullOrEmpty(testo))
                {
                    var item = AppManager.Magazzino.GetFirstBarcode(testo);
                    Item = item;
                    if (Item != null)
                    {
                        Item = AppManager.Magazzino.Duplica(Item);
                        Item.Lotto = AppManager.Lotti.Duplica(Item.Lotto);
                        var cli = AppManager.Clienti.GetItem(Pesata.IdCliente);
                        if (cli != null && cli.CodiceCliente != "0000254")
                        {
                            var ret = AppManager.DDTUscita.GetLastByLotto(Pesata.IdCliente, Item.Lotto.BarCode);
                            if (ret != null) Prezzo = ret.Prezzo;
                            else Prezzo = Item.Lotto.Prezzo;
                        }
                        else Prezzo = Item.Lotto.Prezzo;
                    }
                    else Prezzo = 0;
                }
                else
                {
                    Item = null;
                    Prezzo = 0;
                }
                OnPropertyChanged("Item");
                OnPropertyChanged("Prezzo");
                OnPropertyChanged("Item.CodiceImballo");

                // Every lookup that gets this far resets weight and count, so Button_Clicked must
                // write its values after calling this method.
                pesata_entry.Text = "0";
                colli_entry.Text = "0";
            }
            catch (Exception ee)
            {
                MessagingCenter.Send(ee, "Error");

            }

        }

        private string stringa;
        /// <summary>
        /// Saving needs a customer for Vendita and CLD, and at least one lot. On failure it shows
        /// an alert and stays. Otherwise it marks the record active, sends Add or Edit, raises
        /// OnEditPesata and closes the page.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            if (sender == save)
            {
                stringa = "";
                if ((Pesata.Causale == CausalePesata.Vendita || Pesata.Causale == CausalePesata.CLD) && string.IsNullOrEmpty(Pesata.IdCliente))
                    stringa = "Inserire il cliente";
                else if (Pesata.Lotti.Count == 0) stringa = "Inserire almeno un lotto";
                if (stringa != "")
                {

                    await DisplayAlert(" Inserimento dati", stringa, "Ok");
                    return;

                }


                Pesata.Attivo = true;

                if (nuovo)
                    MessagingCenter.Send(Pesata, "AddPesata");
                else
                    MessagingCenter.Send(Pesata, "EditPesata");

                OnEditPesata?.Invoke(this, Pesata);
                await Navigation.PopAsync();
                stringa = null;
            }

        }

        /// <summary>
        /// Opens NewLotto with AppManager.Lotti.Duplica of the tapped lot and its supplier id.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Lotto;
            if (item != null)
            {
                await Navigation.PushAsync(new NewLotto(AppManager.Lotti.Duplica(item),item.IdFornitore));
            }

        }

        private bool nuovo;
        private bool vaiapeso;
        /// <summary>
        /// Checks run in order and the first failure sets the message. The net weight check comes
        /// last and, when negative, replaces any earlier message. Example: reading 12.5, tare 0.5,
        /// 3 packages gives 12.5 - 1.5 = 11.0; with azzerata off and a record gross of 2.0 it
        /// becomes 9.0.
        /// </summary>
        private async void Aggiungi_Clicked(object sender, EventArgs e)
        {
            if (Item != null)
            {
                stringa = null;
                decimal pesata = 0;
                decimal colli = 0;

                // A "." is swapped for the culture's decimal separator, so "12.5" parses in a
                // comma culture.
                if (string.IsNullOrEmpty(Item.Lotto.IdImballo)) stringa = "Indicare un imballaggio valido!";
                else if (!decimal.TryParse(pesata_entry.Text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out pesata)) stringa = "Indicare una pesata valida!";
                else if (pesata == 0) stringa = "Indicare un peso > 0!";
                else if (!decimal.TryParse(colli_entry.Text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out colli)) stringa = "Indicare il numero di pezzi!";
                else if (colli == 0) stringa = "Indicare il numero di colli!";
                decimal netto = pesata - Item.Lotto.Tara * colli;
                if (!azzerata.IsToggled) netto -= Pesata.PesoLordo;
                if (netto < 0) stringa = "Il peso netto non risulta corretto. Verificare i dati inseriti.";

                if (!string.IsNullOrEmpty(stringa))
                {
                    await DisplayAlert("Errore.", stringa, "Ok");
                    return;

                }

                bool isnew = true;

                // A null editing, or an id no longer in the list, leads to a new line with a fresh
                // Guid.
                var lotto = Pesata.Lotti.FirstOrDefault(o => o.Id == editing);
                if (lotto == null) lotto = new LottoOrdinato
                {
                    Id = Guid.NewGuid().ToString()
                };
                else
                    isnew = false;

                lotto.Lotto = Item.Lotto;

                lotto.NumeroColli = colli;
                lotto.Netto = netto;
                lotto.Prezzo = Prezzo;
                // Barcodes containing "i-" are internal lots made by
                // barcode_entry_OnReturnPressed. Their stock row takes this count and net weight
                // and is sent as EditStock while the button reads "Modifica", otherwise as
                // AddStock.
                if (Item.Lotto.BarCode.Contains("i-"))
                {
                    Item.Lotto.Colli = (int) lotto.NumeroColli;
                    Item.Lotto.QuantoDisponibile = lotto.Netto;
                    if (tastone.Text == "Modifica")
                        MessagingCenter.Send(Item, "EditStock");
                    else MessagingCenter.Send(Item,"AddStock");
                }
                // Last DDT line for this customer and article, kept on the lot as the article's
                // previous price.
                var prec = AppManager.DDTUscita.GetLastLotto(Pesata.IdCliente,Item.Lotto.CodiceArticolo);
                if (prec != null) lotto.UltimoPrezzoArticolo = prec.Prezzo;
                // New lines go to the top of the list; edited lines are changed in place and their
                // Titolo1 is cleared.
                if (isnew) Pesata.Lotti.Insert(0, lotto);
                else lotto.Titolo1 = "";

                barcode_entry.Focus();
                barcode_entry.Text = "";

                Item = null;
                entry_imballo.Text = "";
                OnPropertyChanged("Item");
                OnPropertyChanged("Pesata");
                OnPropertyChanged("Pesata.Lotti");

                tastone.Text = "Aggiungi";
                editing = null;
                // The record is stored on every add: the first add of a new record sends
                // "AddPesata" and clears nuovo, so later adds and the save send "EditPesata".
                if (nuovo)
                {
                    MessagingCenter.Send(Pesata, "AddPesata");
                    nuovo = false;
                }else MessagingCenter.Send(Pesata, "EditPesata");
                OnEditPesata?.Invoke(this, Pesata);
                stringa = null;
            }
        }
        /// <summary>
        /// On Android and iOS the camera scanner writes into barcode_entry, which starts the normal
        /// search through TextChanged. Elsewhere it opens the stock list filtered by the lowercased
        /// entry text and waits for a one-shot "SelectStock" reply.
        /// </summary>
        private async void Magazzino_Clicked(object sender, EventArgs e)
        {

            bool enterscan = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS;

            if (enterscan)
            {
                var scanPage = new ZXingScannerPage();

                scanPage.OnScanResult += (result) =>
                {
                    // Scanning is switched off before the page is popped, so no further results
                    // arrive while navigation runs on the main thread.
                    scanPage.IsScanning = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                        barcode_entry.Text = result.Text;
                      
                    });
                };
                await Navigation.PushAsync(scanPage);
            }
            else
            {
                MessagingCenter.Subscribe<Stock>(this, "SelectStock", (stock) =>
                {
                    // Unsubscribing on the first reply keeps later "SelectStock" messages away
                    // from this page. A reply that comes after this page has left the navigation
                    // stack is ignored.
                    MessagingCenter.Unsubscribe<Stock>(this, "SelectStock");
                    if (!Navigation.NavigationStack.Contains(this))
                        return;
                    if (stock == null) return;
                    barcode_entry.Text = stock.Lotto.BarCode;
                    vaiapeso = true;

                });


                var testo = barcode_entry.Text.ToLower();


                var items = AppManager.Magazzino.Filtered(testo);

                await Navigation.PushAsync(new StockListPage(items,true));
            }
        }

        /// <summary>
        /// The infos button opens the current customer's situation (nothing if none is set). Other
        /// senders pick a customer through a one-shot "SelectCliente" subscription.
        /// </summary>
        private async void Fornitore_Clicked(object sender, EventArgs e)
        {
            if (sender == infos)
            {
                var cli = AppManager.Clienti.GetItem(Pesata.IdCliente);
                if (cli != null)
                {
                    await Navigation.PushAsync(new SituazioneTabbedPage(cli));
                }

                return;
            }

            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                if (!Navigation.NavigationStack.Contains(this))
                    return;
                if (select != null) Pesata.IdCliente = select.Id;
            });

            await Navigation.PushAsync(new ClientiPage(true));
        }

        /// <summary>
        /// Removes the line bound to the tapped button after confirmation; no Add or Edit message
        /// is sent here.
        /// </summary>
        private async void Cancella_Clicked(object sender, EventArgs e)
        {
            var item = (sender as Button).BindingContext as LottoOrdinato;
            if (item != null)
            {
                var res = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (res)
                    Pesata.Lotti.Remove(item);
            }
        }

        /// <summary>
        /// Loads a saved line for editing: it sets editing, relabels the main button and puts the
        /// barcode in the entry. With delayed search on, the timer is stopped and the search runs
        /// now, so Item is ready for the steps below. If no match is found, GetAllBarcode is the
        /// fallback.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {

            var button = sender as Button;
            var item = button.BindingContext as LottoOrdinato;
            if (item == null) return;
            editing = item.Id;
            tastone.Text = "Modifica";
            barcode_entry.Text = item.Lotto.BarCode;
            if (AppManager.RitardaRicerca)
            {
                _th.Stop();
                CercaLotto(barcode_entry.Text);
            }
            if (Item == null)
            {
                var lotto = AppManager.Magazzino.GetAllBarcode(item.Lotto.BarCode);
                if (lotto == null) return;
                Item = lotto;
            }

            // With azzerata on, the line's own gross weight is shown; otherwise the record's
            // PesoLordo.
            if (azzerata.IsToggled)
                pesata_entry.Text = item.Lordo.ToString("n2");
            else
                pesata_entry.Text = Pesata.PesoLordo.ToString("n2");

            colli_entry.Text = item.NumeroColli.ToString("n1");
            // Package and tare come from the saved line, overriding what the lookup loaded, so the
            // net weight is computed with the tare the line used.
            Item.Lotto.IdImballo = item.Lotto.IdImballo;
            Item.Lotto.CodiceImballo = item.Lotto.CodiceImballo;
            Item.Lotto.DescrizioneImballo = item.Lotto.DescrizioneImballo;
            Item.Lotto.Tara = item.Lotto.Tara;

            Prezzo = item.Prezzo;


        }

        /// <summary>
        /// ResoAlFornitore shows the id through the supplier converter, other causali through the
        /// customer converter; each call replaces the previous binding.
        /// </summary>
        private void Picker_Change(object sender, EventArgs e)
        {
            if (Pesata.Causale == CausalePesata.ResoAlFornitore)
                forniname.SetBinding(Label.TextProperty, "Pesata.IdCliente", BindingMode.Default, new Converters.FornitoreConverter(), null);
            else
                forniname.SetBinding(Label.TextProperty, "Pesata.IdCliente", BindingMode.Default, new Converters.ClienteConverter(), null);

        }

        private async void Imballo_Clicked(object sender, EventArgs e)
        {
            // One-shot package reply, handled like the stock and customer pickers and ignored once
            // the page is off the stack.
            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", (select) =>
            {
                MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
                if (!Navigation.NavigationStack.Contains(this))
                    return;
                if (select != null)
                {
                    SetImballo(select);
                }
            });

            await Navigation.PushAsync(new ImballiPage(true));

        }

        /// <summary>
        /// Typed codes are matched exactly against package codes after uppercasing; no match clears
        /// the item's package through SetImballo.
        /// </summary>
        private void entry_imballo_TextChanged(object sender, TextChangedEventArgs e)
        {
            var code = e.NewTextValue ?? "";

            var b = AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == code.ToUpper());

            SetImballo(b);
        }

        /// <summary>
        /// Does nothing without a current lot. A null package clears id, description and tare
        /// (CodiceImballo is kept) and turns the code red; a match copies all four and turns it
        /// green.
        /// </summary>
        private void SetImballo(Imballo select)
        {
            if (Item == null || Item.Lotto == null) return;

            if (select == null)
            {
                Item.Lotto.IdImballo = null;
                Item.Lotto.DescrizioneImballo = null;
                Item.Lotto.Tara = 0;
                entry_imballo.TextColor = Color.Red;
            }
            else
            {
                Item.Lotto.IdImballo = select.Id;
                Item.Lotto.CodiceImballo = select.Codice;
                Item.Lotto.DescrizioneImballo = select.Descrizione;
                Item.Lotto.Tara = select.Tara;
                entry_imballo.TextColor = Color.Green;
            }
            OnPropertyChanged("Item");
        }

        private async void barcode_entry_OnReturnPressed(object sender, EventArgs e)
        {
            // Text with "/" is an article code before the first slash and creates an internal lot.
            // Example: "ABC/12" looks up article "abc" ignoring case; next internal number 42
            // gives "i-00042" and barcode "<year>.i-00042".
            if (barcode_entry.Text.Contains("/"))
            {
                var vira = "";
                // The new lot's supplier is the one with code "0000310", or empty when none
                // exists.
                var afornire = AppManager.Fornitori.Items.FirstOrDefault(o => o.CodiceCliente == "0000310");
                if (afornire != null)
                    vira = afornire.Id;
                var testo = barcode_entry.Text;
                var pos = testo.IndexOf('/');
                testo = testo.Substring(0, pos);
                var prodotto = AppManager.Prodotti.Items.FirstOrDefault(o => o.Codice.ToLower() == testo.ToLower());
                if (prodotto == null)
                {
                    await DisplayAlert("Errore", "Codice Articolo non trovato", "OK");
                    return;
                }

                var nextp = await AppManager.Magazzino.GetNextInterno();
                var code = $"i-{nextp.ToString().PadLeft(5, '0')}";

                var li = new Lotto
                {
                    Id = Guid.NewGuid().ToString(),
                    IsImported = true,
                    ImportCode = code,
                    DataCreazione = DateTime.Now.Date,
                    CodiceArticolo = prodotto.Codice,
                    BarCode = DateTime.Now.Year + "." + code,
                    DescArticolo = prodotto.Descrizione,
                    Descrizione = barcode_entry.Text,
                    IdArticolo = prodotto.Id,
                    IdFornitore = vira,
                    CodiceIVA = prodotto.CodiceIVA
                };

                var st = new Stock
                {
                    Lotto = li
                };

                Item = st;
                OnPropertyChanged("Item");
                // The new lot has no package yet, so focus goes to the package code before the
                // weight.
                entry_imballo.Focus();
            }
            else
            {
                pesata_entry.Focus();
            }
        }

        /// <summary>
        /// Drops any picker subscription still waiting, for when the page is discarded before a
        /// picker answered.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Stock>(this, "SelectStock");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
        }

        private void entry_fornitore_OnReturnPressed(object sender, EventArgs e)
        {
            OnPropertyChanged("IsPrivato");
        }

        private void entry_imballo_OnReturnPressed(object sender, EventArgs e)
        {
            // Return in the package code moves focus on to the price.
            prezzo_entry.Focus();
        }
    }
}
