/*
 * Shows a page of payments and receipts due between two dates, which default to the current
 * calendar year, together with their totals. Appearing, changing either date picker, flipping a
 * switch, the refresh toolbar item and the two row buttons all call ReloadItems. ReloadItems
 * queries AppManager.GetScadenziario and raises property-change notifications itself, because the
 * page is its own binding context. The row buttons find the row's source document by its id, edit
 * the matching instalment, save the document and reload.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScadenziarioPage : ContentPage
    {
        /// <summary>
        /// Passed to GetScadenziario as a filter flag; it also picks the page title and decides
        /// whether the paid totals are computed.
        /// </summary>
        private bool _tutti;

        public List<PagamentoItem> Items { get; set; }

        public ScadenziarioPage(bool tutti = false)
        {
            InitializeComponent();
            DataIni = new DateTime(DateTime.Today.Year, 1, 1);
            DataFin = new DateTime(DateTime.Today.Year, 12, 31);
            _tutti = tutti;

            IncassiVisible = true;
            PagamentiVisible = true;

            Items = new List<PagamentoItem>();

            // Binding to the page itself means the plain auto-properties below notify nothing on
            // their own, so ReloadItems announces each value it replaces.
            BindingContext = this;

            if (_tutti)
                Title = "Tutti";
            else
                Title = "In Scadenza";

            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            this.AddCommonToolbar();
        }

        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            ReloadItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ReloadItems();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            PagamentoItem obj = args.SelectedItem as PagamentoItem;
            if (obj == null)
                return;

            await Navigation.PushAsync(new EditPagamentoPage(obj));

            // Clearing the selection after returning from the edit page lets the same row be
            // tapped again.
            NoteListView.SelectedItem = null;
        }

        public bool Tutti { get { return _tutti; } }
        public bool IncassiVisible { get; set; }
        public bool PagamentiVisible { get; set; }
        public DateTime DataIni { get; set; }
        public DateTime DataFin { get; set; }
        public decimal Pagare { get; set; }
        public decimal Incassare { get; set; }
        public decimal Pagato { get; set; }
        public decimal Incassato { get; set; }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == print)
            {
                Models.Contatto contatto = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
                // Prints the current rows under the page title and a short-date period, headed
                // with the main contact of the "AZIENDA" setting.
                await DependencyService.Get<Services.IStampa>().Stampa(Items.ToList<Item>(), string.Format("Pagamenti/Incassi ({0})", Title), string.Format("Periodo dal {0:d} al {1:d}", DataIni, DataFin),
                    contatto, this.Parent as Page);

                contatto = null;
            }
            else if (sender == aggiorna)
            {
                ReloadItems();
                return;
            }
        }

        public void ReloadItems()
        {
            var p = AppManager.GetScadenziario(DataIni, DataFin, _tutti, PagamentiVisible, IncassiVisible);

            // Newest dates come first; the list is replaced rather than changed in place, so the
            // "Items" notification below is required.
            Items = p.OrderByDescending(o => o.Data).ToList();

            OnPropertyChanged("Items");

            Pagare = p.Sum(o => o.DaPagare);
            Incassare = p.Sum(o => o.DaIncassare);
            // Outside "Tutti" mode Pagato and Incassato are neither recalculated nor announced, so
            // they keep their previous values.
            if (_tutti)
            {
                Pagato = p.Sum(o => o.Pagato);
                Incassato = p.Sum(o => o.Incassato);

                OnPropertyChanged("Pagato");
                OnPropertyChanged("Incassato");
            }

            OnPropertyChanged("Pagare");
            OnPropertyChanged("Incassare");
        }

        private void Switch_Toggled(object sender, EventArgs e)
        {
            ReloadItems();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var b = sender as Button;
            var v = b.BindingContext as PagamentoItem;
            if (v == null)
                return;

            DocumentoBase doc = null;
            if (v.IsCliente)
                doc = AppManager.DDTUscita.GetItem(v.Riferimento.IdDocumento);
            else
                doc = AppManager.DDTIngresso.GetItem(v.Riferimento.IdDocumento);

            if (doc == null || doc.Pagamenti == null)
                return;

            // The instalment is matched on the row's Day value, and the first match wins if
            // several share it.
            AtomPagamento ap = doc.Pagamenti.AtomPagamenti.FirstOrDefault(o => o.Day == v.Day);
            if (ap == null)
                return;

            // Marks the instalment settled today for its full owed amount.
            ap.DataPagamento = DateTime.Today;
            ap.Importo = ap.ImportoDovuto;

            // The cast follows the same branch as the lookup: client rows come from DDTUscita, all
            // others from DDTIngresso.
            if (v.IsCliente)
                AppManager.DDTUscita.SalvaDocumento((DocumentoUscita)doc);
            else
                AppManager.DDTIngresso.SalvaDocumento((DocumentoIngresso)doc);

            ReloadItems();
        }

        private void Annulla_Clicked(object sender, EventArgs e)
        {
            var b = sender as Button;
            var v = b.BindingContext as PagamentoItem;
            if (v == null)
                return;

            DocumentoBase doc = null;
            if (v.IsCliente)
                doc = AppManager.DDTUscita.GetItem(v.Riferimento.IdDocumento);
            else
                doc = AppManager.DDTIngresso.GetItem(v.Riferimento.IdDocumento);

            if (doc == null || doc.Pagamenti == null)
                return;

            AtomPagamento ap = doc.Pagamenti.AtomPagamenti.FirstOrDefault(o => o.Day == v.Day);
            if (ap == null)
                return;

            // Reverses a settlement by clearing the payment date and zeroing the amount paid.
            ap.DataPagamento = null;
            ap.Importo = 0;

            if (v.IsCliente)
                AppManager.DDTUscita.SalvaDocumento((DocumentoUscita)doc);
            else
                AppManager.DDTIngresso.SalvaDocumento((DocumentoIngresso)doc);

            ReloadItems();
        }
    }
}
