/*
 * Lists the documents of a payment's counterpart as a selectable list and returns the chosen ones
 * through MessagingCenter under "GruppoDocumenti" before popping the page. Each time the page
 * appears, the list is rebuilt from the outgoing or incoming documents already loaded in
 * AppManager. They are filtered by counterpart, by open balance or existing link to the payment,
 * and by the payment's document cause. A refresh reloads those documents and rebuilds the list
 * only when the load-completed message arrives. Selection flags live on the shared document
 * objects, so they are cleared when the page disappears.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDocumentiPage : ContentPage, ICleanUp
    {
        System.Collections.ObjectModel.ObservableCollection<DocumentoBase> Items { get; set; }
        /// <summary>
        /// Its direction, counterpart, cause and linked documents decide what is listed and what
        /// starts selected.
        /// </summary>
        Pagamento _pagamento = null;

        public SelectDocumentiPage(Pagamento pagamento)
        {
            InitializeComponent();
            Items = new System.Collections.ObjectModel.ObservableCollection<DocumentoBase>();
            ItemsListView.ItemsSource = Items;
            this.Title = pagamento.Fornitore.Nome;
            _pagamento = pagamento;
            // The page is its own binding context so the XAML can bind to TotaleSelezionato.
            this.BindingContext = this;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                Reload();
            }
            else if (seleziona == sender)
            {
                // The selected documents are sent as a new list, so receivers get a snapshot
                // rather than the bound collection.
                MessagingCenter.Send<List<DocumentoBase>>(Items.Where(o => o.Selected).ToList(), "GruppoDocumenti");
                await Navigation.PopAsync();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Items.Clear();
            // CreaGruppi chooses between outgoing and incoming documents itself.
            if (_pagamento.IsDocUscita)
            {
                CreaGruppi();
            }
            else
            {
                CreaGruppi();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var selezionati = Items.Where(o => o.Selected).ToList();
            // The same document objects may be shown again later, so their flags are reset here;
            // CreaGruppi re-marks linked ones on the next appearance.
            foreach (var o in selezionati) o.Selected = false;
        }

        void Reload()
        {
            Items.Clear();
            if (_pagamento.IsDocUscita)
            {
                // The handler unsubscribes itself first, so each refresh reacts to exactly one
                // completion message.
                MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "CompletedDocUscita", (lista) =>
                {
                    MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "CompletedDocUscita");
                    // If the page was popped while loading, the list is not rebuilt.
                    if (Navigation.NavigationStack.Contains(this))
                    {
                        CreaGruppi();
                    }
                });
                // The subscription is made before the load runs, so a completion sent during
                // Execute is not missed.
                AppManager.DDTUscita.LoadItemsCommand.Execute(null);
            }
            else
            {
                MessagingCenter.Subscribe<List<DocumentoIngresso>>(this, "CompletedDocIngresso", (lista) =>
                {
                    MessagingCenter.Unsubscribe<List<DocumentoIngresso>>(this, "CompletedDocIngresso");
                    if (Navigation.NavigationStack.Contains(this))
                    {
                        CreaGruppi();
                    }
                });
                AppManager.DDTIngresso.LoadItemsCommand.Execute(null);
            }
        }

        void CreaGruppi()
        {
            List<DocumentoBase> docs = new List<DocumentoBase>();
            if (_pagamento.IsDocUscita)
            {
                // Documents linked to this payment are kept even when settled, so editing a
                // payment still shows its own documents.
                var tmp = AppManager.DDTUscita.Items.Where(o => o.Cliente.Id == _pagamento.Fornitore.Id && (o.NonSaldata() || _pagamento.Documenti.FirstOrDefault(a => a.IdDocumento == o.Id) != null)).ToList();
                if (_pagamento.CausaleDocumenti == CausaleDocumenti.DDT)
                {
                    tmp.RemoveAll(o => o.Causale != CausaleDocumentoUscita.DDT);
                }
                else if (_pagamento.CausaleDocumenti == CausaleDocumenti.RicevutaFiscale)
                {
                    tmp.RemoveAll(o => o.Causale != CausaleDocumentoUscita.Ricevuta);
                }
                else if (_pagamento.CausaleDocumenti == CausaleDocumenti.NotaCredito)
                {
                    tmp.RemoveAll(o => o.Causale != CausaleDocumentoUscita.NotaCredito);
                }
                else // Fattura Attiva
                {
                    // Any cause not matched above lands here and keeps invoices, deferred invoices
                    // and credit notes together.
                    tmp = tmp.FindAll(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.NotaCredito
                    || o.Causale == CausaleDocumentoUscita.FatturaDifferita);
                }

                docs.AddRange(tmp);
            }
            else
            {
                var tmp = AppManager.DDTIngresso.Items.Where(o => o.Fornitore.Id == _pagamento.Fornitore.Id && (o.NonSaldata() || _pagamento.Documenti.FirstOrDefault(a => a.IdDocumento == o.Id) != null)).ToList();
                if (_pagamento.CausaleDocumenti == CausaleDocumenti.DDT)
                {
                    tmp.RemoveAll(o => o.Causale != CausaleDocumentoIngresso.DDTAcquisto);
                }
                else if (_pagamento.CausaleDocumenti == CausaleDocumenti.NotaCredito)
                {
                    tmp.RemoveAll(o => o.Causale != CausaleDocumentoIngresso.NotaCreditoAcquisto);
                }
                else
                {
                    // Any cause other than DDT or NotaCredito, including RicevutaFiscale, takes
                    // this invoice filter.
                    tmp = tmp.FindAll(o => o.Causale == CausaleDocumentoIngresso.FatturaAcquisto
                    || o.Causale == CausaleDocumentoIngresso.FatturaDifferitaAcquisto || o.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto);
                }
                docs.AddRange(tmp);
            }
            foreach (var d in docs)
            {
                // Documents already linked start switched on; for example, if the payment holds
                // document id 7, document 7 appears selected.
                if (_pagamento.Documenti.FirstOrDefault(a => a.IdDocumento == d.Id) != null)
                    d.Selected = true;
                Items.Add(d);
            }
        }

        public decimal TotaleSelezionato
        {
            get
            {
                // Two selected documents with 100 and 50 still to settle give 150, and no
                // selection gives 0.
                return Items.Where(o => o.Selected == true).Sum(o => o.ASaldareContabile());
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // The total is computed on each read and raises no change event, so each switch toggle
            // raises one here.
            OnPropertyChanged("TotaleSelezionato");
        }

        #region ICleanUp Members

        /// <summary>
        /// This also drops a refresh subscription left pending if a load never completed.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita");
            MessagingCenter.Unsubscribe<List<DocumentoIngresso>>(this, "LastLoadedDocIngresso");
            MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "CompletedDocUscita");
            MessagingCenter.Unsubscribe<List<DocumentoIngresso>>(this, "CompletedDocIngresso");
        }
        #endregion
    }
}
