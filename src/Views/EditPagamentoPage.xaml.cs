/*
 * Lets the user edit or cancel one scheduled payment that belongs to either an outgoing or an
 * incoming delivery document. Each constructor picks the document manager from IsCliente, loads
 * the document by id and keeps the copy returned by Duplica. It then finds the schedule entry with
 * the same Day and binds the page to itself. Save and delete change that entry and write the whole
 * document back through the same manager, so both depend on the flag and the copy set up at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using MelleZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPagamentoPage : ContentPage
    {
        /// <summary>
        /// Set only in the constructors: true sends loading, the party shown and saving through
        /// DDTUscita with the client, and false through DDTIngresso with the supplier.
        /// </summary>
        bool docuscita;

        public EditPagamentoPage(PagamentoItem pagamento)
        {
            InitializeComponent();

            docuscita = pagamento.IsCliente;

            if (docuscita)
            {
                var DOcumentoUscita = AppManager.DDTUscita.GetItem(pagamento.Riferimento.IdDocumento);
                // Edits are made on the object returned by Duplica, and the toolbar saves that
                // object, not the one returned by GetItem.
                Documento = AppManager.DDTUscita.Duplica(DOcumentoUscita);
                Fornitore = DOcumentoUscita.Cliente;
                Causale = System.Enum.GetName(typeof(CausaleDocumentoUscita), DOcumentoUscita.Causale).SplitCamelCase();
            }
            else
            {
                var DocumentoIngresso = AppManager.DDTIngresso.GetItem(pagamento.Riferimento.IdDocumento);
                Documento = AppManager.DDTIngresso.Duplica(DocumentoIngresso);
                Fornitore = DocumentoIngresso.Fornitore;
                Causale = System.Enum.GetName(typeof(CausaleDocumentoIngresso), DocumentoIngresso.Causale).SplitCamelCase();
            }

            // A zero paid amount is prefilled with the amount due: due 150 and paid 0 becomes paid
            // 150. Only this constructor does this, and it changes the passed item, not the
            // schedule entry.
            if (pagamento.ImportoPagato == 0) pagamento.ImportoPagato = pagamento.ImportoDovuto;
            
            // tutti i pagamenti programmati
            if (Documento is not { Pagamenti: { } }) return;

            // The entry is matched by Day alone. With duplicate Days the first one wins, and with
            // no match Item stays null and the constructor returns.
            Item = Documento.Pagamenti.AtomPagamenti.FirstOrDefault(o => o.Day == pagamento.Day);

            if (Item == null) return;

            // An entry with no payment date starts from today's date.
            if(!Item.DataPagamento.HasValue) Item.DataPagamento = DateTime.Today;

            BindingContext = this;

            // Aggiunge la toolbar comune
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Follows the same steps as the constructor above, but without prefilling the paid amount.
        /// </summary>
        public EditPagamentoPage(PrimaNotaItem pagamento)
        {
            InitializeComponent();

            docuscita = pagamento.IsCliente;

            if (docuscita)
            {
                var DOcumentoUscita = AppManager.DDTUscita.GetItem(pagamento.Riferimento.IdDocumento);
                Documento = AppManager.DDTUscita.Duplica(DOcumentoUscita);
                Fornitore = DOcumentoUscita.Cliente;
                Causale = System.Enum.GetName(typeof(CausaleDocumentoUscita), DOcumentoUscita.Causale).SplitCamelCase();
            }
            else
            {
                var DocumentoIngresso = AppManager.DDTIngresso.GetItem(pagamento.Riferimento.IdDocumento);
                Documento = AppManager.DDTIngresso.Duplica(DocumentoIngresso);
                Fornitore = DocumentoIngresso.Fornitore;
                Causale = System.Enum.GetName(typeof(CausaleDocumentoIngresso), DocumentoIngresso.Causale).SplitCamelCase();
            }

            // tutti i pagamenti programmati
            if (Documento is not { Pagamenti: { } }) return;

            Item = Documento.Pagamenti.AtomPagamenti.FirstOrDefault(o => o.Day == pagamento.Day);

            if (Item == null) return;

            if (!Item.DataPagamento.HasValue) Item.DataPagamento = DateTime.Today;

            BindingContext = this;
            
            // Aggiunge la toolbar comune
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Gestisce l'evento del documento
        /// </summary>
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save) // Salva
            {
                string msg = "";
                // The account is the only field checked. If it is empty, an alert is shown and the
                // page stays open without saving.
                if (String.IsNullOrEmpty(Item.IdConto)) msg = "Inserire il conto dell'operazione.";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok"); return;
                }
                else
                {
                    // The cast must agree with docuscita, which was set from the same flag that
                    // chose the manager when the document was loaded.
                    if (docuscita) AppManager.DDTUscita.SalvaDocumento((DocumentoUscita)Documento);else AppManager.DDTIngresso.SalvaDocumento((DocumentoIngresso)Documento);
                    
                    await Navigation.PopAsync();
                }
            }
            if (sender == elimina)
            {
                bool result = await DisplayAlert("Cancellazione pagamento", "Cancellare il pagamento selezionato?", "Si", "Annulla");
                if (result)
                {
                    // Deleting keeps the entry in the schedule but sets its amount to zero and
                    // clears its date, then saves the whole document.
                    Item.Importo = 0;
                    Item.DataPagamento = null;
                    if (docuscita) AppManager.DDTUscita.SalvaDocumento((DocumentoUscita)Documento); else AppManager.DDTIngresso.SalvaDocumento((DocumentoIngresso)Documento);
                    await Navigation.PopAsync();
                }
            }
        }

        // Elenco dei conti disponibili
        public List<Conto> ContiId => AppManager.Conti.Items.ToList();

        public Fornitore Fornitore
        {
            get;
            set;
        }

        public AtomPagamento Item
        {
            get;
            set;
        }

        public DocumentoBase Documento
        {
            get;
            set;
        }

        public string Causale
        {
            get;
            set;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Only selections that are a Lotto open a detail page. Anything else returns early and
            // stays selected.
            var item = args.SelectedItem as Lotto;
            if (item == null) return;
            
            // When the pushed page returns, the selection is cleared so the same row can be tapped
            // again.
            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));

            // Manually deselect item.
            PagamentiListView.SelectedItem = null;
        }
    }
}
