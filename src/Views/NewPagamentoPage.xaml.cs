/*
 * Lets the user create or edit a payment or receipt (Pagamento) and link it to a counterpart and
 * to the documents it settles. The page binds to itself, so XAML reads Item, MetodoNomi, ContiId
 * and IsAssegno from it. Picking a counterpart or documents pushes a selection page, and the reply
 * comes back through a MessagingCenter subscription that removes itself on its first message.
 * Item.IsDocUscita decides whether clients and outgoing documents are used, or suppliers and
 * incoming documents. Saving validates the payment and calls AppManager.Pagamenti.SalvaPagamento.
 * Deleting only broadcasts the payment under "DeletePagamento".
 */
#nullable enable
using FluentValidation.Results;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Views
{
    public partial class NewPagamentoPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Passed to SalvaPagamento. It is true for the new-payment constructor and copies
        /// InSospeso for an existing payment.
        /// </summary>
        private Boolean _nuova;
        private CausaleDocumenti _causale;
        public NewPagamentoPage(bool incasso, CausaleDocumenti causale)
        {
            InitializeComponent();
            _nuova = true;
            _causale = causale;
            // A new payment gets a fresh GUID id, today's date and cash as its method.
            Item = new Pagamento()
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Today,
                IsIncasso = incasso,
                Metodo = MetodiPagamento.Contanti,
                CausaleDocumenti = causale
            };
            // The first account is the default. With no accounts, IdConto stays empty and saving
            // is refused.
            if (AppManager.Conti.Items.Count > 0)
            {
                Item.IdConto = AppManager.Conti.Items[0].Id;
            }
            // The prefix is "Acconto " for DDT whatever incasso is. Otherwise it depends on
            // incasso. The split enum name is appended after it.
            string spiega = "";
            if (causale == CausaleDocumenti.DDT)
            {
                spiega = "Acconto ";
            }
            else
            {
                if (incasso)
                {
                    spiega = "Incasso ";
                }
                else
                {
                    spiega = "Pagamento ";
                }
            }
            Item.Causale = spiega + causale.ToString().SplitCamelCase();
            if (incasso)
            {
                labelfornitore.Text = "Cliente";
            }
            else
            {
                labelfornitore.Text = "Fornitore";
            }
            BindingContext = this;
            this.AddCommonToolbar();
        }
        public NewPagamentoPage(Pagamento pagamento)
        {
            InitializeComponent();
            // An existing payment is still saved as new while it is in sospeso.
            _nuova = pagamento.InSospeso;
            _causale = pagamento.CausaleDocumenti;
            Item = pagamento;
            BindingContext = this;
            // The no-argument overload only rebuilds the displayed list from the stored document
            // ids. It leaves Importo untouched.
            ReloadDocumenti();
            this.AddCommonToolbar();
        }


        /// <summary>
        /// Rebuilt on every get from the enum names, split for display.
        /// </summary>
        public List<string> MetodoNomi
        {
            get
            {
                return Enum.GetNames(typeof(MetodiPagamento)).Select(b => b.SplitCamelCase()).ToList();
            }
        }

        public Pagamento Item { get; set; }

        /// <summary>
        /// Item.Metodo changes do not notify this property, so Picker_SelectedIndexChanged raises
        /// it by hand.
        /// </summary>
        public bool IsAssegno
        {
            get { return Item.Metodo == MetodiPagamento.Assegno; }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                // The checks run in order and only the first failure is reported.
                string errori = "";
                if (String.IsNullOrEmpty(Item.IdConto))
                    errori = "Inserire il conto dell'operazione.";
                else if (String.IsNullOrEmpty(Item.Causale))
                    errori = "Inserire la causale.";
                else if (Item.Importo == 0)
                    errori = "Indicare l'importo.";
                if (errori != "")
                {
                    await DisplayAlert(" Inserimento dati", errori, "Ok");
                    return;
                }
                else if (Item.Importo < Item.Documenti.Sum(o => o.ImportoDovuto) - 0.1m)
                {
                    // "No" is the accept button here, so res is true when the user declines and
                    // the save is aborted.
                    bool res = await DisplayAlert("Copertura documenti", "L'importo inserito non copre il totale dei documenti selezionati. Continare comunque?",
                        "No", "Si");
                    if (res) return;
                }
                AppManager.Pagamenti.SalvaPagamento(Item, _nuova);
                await Navigation.PopAsync();
            }
            else if (sender == elimina)
            {
                // Nothing is deleted here. The payment is sent to any "DeletePagamento"
                // subscriber, then the page closes.
                Boolean determinazione2 = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (determinazione2)
                {
                    MessagingCenter.Send(this.Item, "DeletePagamento");
                    await Navigation.PopAsync();
                }
            }
        }

        public List<Conto> ContiId
        {
            get
            {
                return AppManager.Conti.Items.ToList<Conto>();
            }
        }

        private async void Fornitore_Clicked(object sender, EventArgs e)
        {
            // For outgoing documents the counterpart is picked among clients, yet it is still
            // stored in Item.Fornitore.
            if (Item.IsDocUscita)
            {
                MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
                {
                    // Unsubscribing first makes the handler run once. The stack check ignores a
                    // reply that arrives after this page has left navigation.
                    MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                    if (!Navigation.NavigationStack.Contains(this)) return;
                    if (select != null)
                    {
                        Item.Fornitore = select;
                        OnPropertyChanged("Item");
                    }

                });
                await Navigation.PushAsync(new Views.BW.ClientiBWPage(true));
            }
            else
            {
                MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) =>
                {
                    MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
                    if (!Navigation.NavigationStack.Contains(this)) return;
                    if (select != null)
                    {
                        Item.Fornitore = select;
                        OnPropertyChanged("Item");
                    }

                });
                await Navigation.PushAsync(new Views.BW.FornitoriBWPage(true));
            }
        }

        /// <summary>
        /// A counterpart is required first, because SelectDocumentiPage receives Item to choose
        /// documents.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (Item == null || Item.Fornitore == null)
            {
                await DisplayAlert("Documenti", "Occorre indicare il cliente/fornitore", "OK");
                return;
            }
            MessagingCenter.Subscribe<List<DocumentoBase>>(this, "GruppoDocumenti", (gruppo) =>
            {
                MessagingCenter.Unsubscribe<List<DocumentoBase>>(this, "GruppoDocumenti");
                if (!Navigation.NavigationStack.Contains(this)) return;
                ReloadDocumenti(gruppo);
            });
            await Navigation.PushAsync(new SelectDocumentiPage(Item));
        }

        /// <summary>
        /// Replaces the linked documents with the selection. Each entry starts from the document's
        /// ASaldare() amount. A credit note is negated when its direction matches the payment's,
        /// and Importo is reset to the total. Example: an invoice with 100 due plus a credit note
        /// with 30, on an incasso of outgoing documents, gives 100 + (-30) = 70.
        /// </summary>
        private void ReloadDocumenti(List<DocumentoBase> lista)
        {
            Item.Documenti.Clear();
            foreach (DocumentoBase gg in lista)
            {
                PagamentoDocumento doc = new PagamentoDocumento()
                {
                    IdDocumento = gg.Id,
                    ImportoDovuto = gg.ASaldare(),
                };
                if (Item.IsDocUscita)
                {
                    // The casts require every selected document to match IsDocUscita. A document
                    // of the other kind throws InvalidCastException.
                    DocumentoUscita du = (DocumentoUscita)gg;
                    doc.IdFornitore = du.Cliente.Id;
                    if (Item.IsIncasso && du.Causale == CausaleDocumentoUscita.NotaCredito)
                    {
                        doc.ImportoDovuto = -doc.ImportoDovuto;
                    }
                }
                else
                {
                    // Incoming documents take the counterpart id from the base Fornitore, while
                    // outgoing ones use DocumentoUscita.Cliente.
                    doc.IdFornitore = gg.Fornitore.Id;
                    DocumentoIngresso di = (DocumentoIngresso)gg;
                    if (!Item.IsIncasso && di.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
                    {
                        doc.ImportoDovuto = -doc.ImportoDovuto;
                    }
                }

                doc.StringDocumento = gg.RiferimentoString;
                Item.Documenti.Add(doc);
            }
            Item.Importo = Item.Documenti.Sum(o => o.ImportoDovuto);
            ItemsListView.ItemsSource = lista;
            OnPropertyChanged("Item");
        }

        /// <summary>
        /// Looks each stored id up in the outgoing or incoming DDT store. Ids not found are left
        /// out of the list but stay in Item.Documenti.
        /// </summary>
        private void ReloadDocumenti()
        {
            List<DocumentoBase> lista = new List<DocumentoBase>();
            foreach (PagamentoDocumento pd in Item.Documenti)
            {
                if (Item.IsDocUscita)
                {
                    DocumentoUscita? uscita = AppManager.DDTUscita.GetItem(pd.IdDocumento);
                    if (uscita != null)
                        lista.Add(uscita);
                }
                else
                {
                    DocumentoIngresso? ingresso = AppManager.DDTIngresso.GetItem(pd.IdDocumento);
                    if (ingresso != null)
                        lista.Add(ingresso);
                }
            }

            ItemsListView.ItemsSource = lista;
            OnPropertyChanged("Item");
        }

        private void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cheque number is kept only while the method is Assegno.
            if (Item.Metodo != MetodiPagamento.Assegno)
                Item.NumeroAssegno = "";
            // Bank-based methods take the second account when at least two exist. Everything else,
            // including a bank method with a single account, falls back to the first account.
            if ((Item.Metodo == MetodiPagamento.Bonifico || Item.Metodo == MetodiPagamento.Assegno || Item.Metodo == MetodiPagamento.CartaBancomat)
                && AppManager.Conti.Items.Count > 1)
            {
                Item.IdConto = AppManager.Conti.Items[1].Id;
            }
            else if (AppManager.Conti.Items.Count > 0)
            {
                Item.IdConto = AppManager.Conti.Items[0].Id;
            }
            OnPropertyChanged("IsAssegno");
            OnPropertyChanged("Item");
        }

        /// <summary>
        /// Drops any selection subscription still pending if the page is closed before the
        /// selection page replies.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
            MessagingCenter.Unsubscribe<List<DocumentoBase>>(this, "GruppoDocumenti");
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button? b = sender as Button;
            // The row's document comes from the button's BindingContext. A sender without one is
            // ignored.
            DocumentoBase? documento = b?.BindingContext as DocumentoBase;
            if (documento == null) return;
            Boolean determinazione = await DisplayAlert("Rimozione", "Rimuovere il documento selezionato?", "Rimuovi", "Annulla");
            if (determinazione)
            {
                // Removes every entry with that id, then refreshes the view. Importo is not
                // recalculated.
                Item.Documenti.RemoveAll(o => o.IdDocumento == documento.Id);
                ReloadDocumenti();
            }
        }
    }
}
