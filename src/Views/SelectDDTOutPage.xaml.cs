/*
 * Lists outgoing documents not yet registered, grouped by customer id, so the user can pick one
 * group or some of its documents and send the choice back to the previous page. The documents
 * whose ids are passed in form a first, pre-selected group. After the page appears it runs the
 * shared load command and builds the groups only when the "LastLoadedDocUscita" message arrives.
 * Each subscription removes itself on first delivery, so one load rebuilds the list once. Turning
 * a switch on clears selections in the groups of other customers, keeping the choice to a single
 * customer.
 */
using MelleZo.Models.Documenti;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDDTOutPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Groups bound to the list view; each holds SelectDDT wrappers for the documents of one
        /// customer id.
        /// </summary>
        ObservableCollection<GruppoDDT> Items;
        private List<DocumentoUscita> _selected = null;
        private CausaleDocumentoUscita _causale = CausaleDocumentoUscita.NonSpecificato;
        public SelectDDTOutPage(List<string> arrivi, CausaleDocumentoUscita causale)
        {
            InitializeComponent();
            Items = new ObservableCollection<GruppoDDT>();
            Title = "Registrazioni in sospeso";
            _causale = causale;
            // Keeps the order of the shared list, not of arrivi, and silently drops ids with no
            // matching document.
            _selected = AppManager.DDTUscita.Items.Where(o => arrivi.Contains(o.Id)).ToList();
            ItemsListView.ItemsSource = Items;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing before running the command means a completion message sent while the
            // command runs is still received.
            MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita", (lista) =>
            {
                MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita");
                CreaGruppi();
            });
            AppManager.DDTUscita.LoadLastItemsCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            // Removes pending subscriptions so a load that finishes after the page has gone does
            // not rebuild its groups.
            MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "CompletedDocUscita");
            MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita");
            base.OnDisappearing();
        }

        /// <summary>
        /// Refresh path: same pattern as OnAppearing, but with the full load command and the
        /// "CompletedDocUscita" message.
        /// </summary>
        void Reload()
        {
            MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "CompletedDocUscita", (lista) =>
            {
                MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "CompletedDocUscita");
                CreaGruppi();
            });
            AppManager.DDTUscita.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Example: preselected A1 (customer 5); unregistered A1, A2 (customer 5) and B1 (customer
        /// 7), all with the page's causale. Group 5 holds A1 switched on plus a copy of A2; group 7
        /// holds a copy of B1.
        /// </summary>
        void CreaGruppi()
        {
            Items.Clear();
            if (_selected != null && _selected.Count > 0)
            {
                // The first group takes the first preselected document's customer id, yet receives
                // every preselected document, whatever its customer.
                var prima = new GruppoDDT { IdFornitore = _selected[0].Cliente.Id };
                foreach (var item in _selected)
                {
                    var selectDDT = new SelectDDT { Documento = item, Selected = true };
                    prima.Add(selectDDT);
                }
                Items.Add(prima);
            }

            List<DocumentoUscita> arrivi = AppManager.DDTUscita.GetDDTNonRegistrati();

            var fornitori = arrivi.GroupBy(o => o.Cliente.Id);

            foreach (var item in fornitori)
            {
                var g1 = Items.FirstOrDefault(o => { return o.IdFornitore == item.Key; });
                if (g1 != null)
                {
                    foreach (var arr in item)
                    {
                        // Matches by id so a preselected document is not listed twice.
                        var ex = g1.Find(o => { return o.Documento.Id == arr.Id; });
                        if (ex == null && arr.Causale == _causale)
                        {
                            var selectDDT = new SelectDDT { Documento = AppManager.DDTUscita.Duplica(arr) };
                            g1.Add(selectDDT);
                        }
                    }
                }
                else
                {
                    var gruppo = new GruppoDDT { IdFornitore = item.Key };
                    foreach (var arr in item)
                    {
                        // Preselected documents of this customer already sit in the first group,
                        // so they are skipped here.
                        if (_selected != null && _selected.Find(o => { return o.Id == arr.Id; }) != null)
                            continue;
                        if (arr.Causale == _causale) 
                        {
                            var selectDDT = new SelectDDT { Documento = AppManager.DDTUscita.Duplica(arr) };
                            gruppo.Add(selectDDT);
                        }
                    }
                    // A customer with no document of the page's causale gets no group.
                    if(gruppo.Count > 0)
                        Items.Add(gruppo);
                }
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search restores the full collection as the list source.
            if (String.IsNullOrEmpty(searchbar1.Text)) ItemsListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }

        void Filter()
        {
            var oo = searchbar1.Text.ToLower();
            // Case-insensitive match on the group's customer name or code; a null value counts as
            // empty.
            var lista = Items.Where(o => (o.ClienteName ?? "").ToLower().Contains(oo) || (o.ClienteCodice ?? "").ToLower().Contains(oo));
            ItemsListView.ItemsSource = lista;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                Reload();
            }
            else if (aggiungi == sender)
            {
                await Navigation.PushAsync(new SelectStockPage());
            }
            else if (seleziona == sender)
            {
                // Sends the first group switched on as a whole, or else the first group with any
                // selected document after trimming it; with no selection an empty group is sent.
                foreach (var item in Items)
                {
                    if (item.Selected)
                    {
                        MessagingCenter.Send(item, "NewGruppoDDT");
                        await Navigation.PopAsync();
                        return;
                    }
                    foreach (var item1 in item)
                    {
                        if (item1.Selected)
                        {
                            // Trims the unselected documents from the group in Items itself before
                            // it is sent.
                            item.RemoveAll(d => { return d.Selected == false; });
                            MessagingCenter.Send(item, "NewGruppoDDT");
                            await Navigation.PopAsync();
                            return;
                        }
                    }
                }
                //SELEZIONATO GRUPPO VUOTO PER AGGIUNGERE DA ZERO
                MessagingCenter.Send(new GruppoDDT(), "NewGruppoDDT");
                await Navigation.PopAsync();
            }
        }

        void Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            // Only switching on has an effect; switching off leaves other groups unchanged.
            if (!e.Value) return;
            var sw = sender as Switch;
            var s = sw.BindingContext as SelectDDT;
            if (s == null) return;
            foreach (var g in Items)
            {
                // Groups with the same customer id as the toggled document keep their selections.
                if (g.IdFornitore != ((DocumentoUscita)s.Documento).Cliente.Id)
                {
                    g.Selected = false;
                    foreach (var gruppo in g)
                    {
                        gruppo.Selected = false;
                    }
                }
            }
        }

        void Switch_Fornitore_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (!e.Value) return;
            var sw = sender as Switch;
            var s = sw.BindingContext as GruppoDDT;
            if (s == null) return;
            foreach (var g in Items)
            {
                if (g != s)
                {
                    g.Selected = false;
                    foreach (var gruppo in g)
                    {
                        gruppo.Selected = false;
                    }
                }
            }

            // Clears the list view's selected item after a group switch is turned on.
            this.ItemsListView.SelectedItem = null;
        }

        /// <summary>
        /// Removes both load subscriptions, as OnDisappearing does.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita");
            MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "CompletedDocUscita");
        }
    }
}
