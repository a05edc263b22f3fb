/*
 * Lists purchase DDTs of one causale, grouped by supplier, so the user can pick those of a single
 * supplier. The DDTs the caller already references come first as a preselected group. Every other
 * DDT of that causale that has a supplier and is not in any deferred purchase invoice's Riferiti
 * goes under its supplier's group. Groups are rebuilt on each appearance and after a reload;
 * Seleziona sends the chosen group as NewGruppoDDT and closes.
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
    //Scelta dei DDT di acquisto non ancora registrati in una fattura, raggruppati per fornitore
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDDTPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Bound to the list view; CreaGruppi clears and refills it, never replacing it, so the
        /// binding keeps the same instance.
        /// </summary>
        ObservableCollection<GruppoDDT> Items;
        private List<DocumentoIngresso> _selected = null;
        private CausaleDocumentoIngresso _causale = CausaleDocumentoIngresso.NonSpecificato;

        public SelectDDTPage(List<string> riferiti, CausaleDocumentoIngresso causale)
        {
            InitializeComponent();
            Items = new ObservableCollection<GruppoDDT>();
            Title = "DDT da registrare";
            _causale = causale;
            // Looks up the referenced Ids in the current store; Ids not found there are dropped,
            // and the order follows the store.
            _selected = AppManager.DDTIngresso.Items.Where(o => riferiti.Contains(o.Id)).ToList();
            ItemsListView.ItemsSource = Items;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebuilt on every appearance, so changes made on pages opened from here show up on
            // return.
            CreaGruppi();
        }

        void Reload()
        {
            // Subscribes before starting the load so the completion message is not missed. The
            // handler unsubscribes itself, so it runs once; CleanUp removes it if the page goes
            // first.
            MessagingCenter.Subscribe<List<DocumentoIngresso>>(this, "CompletedDocIngresso", (lista) =>
            {
                MessagingCenter.Unsubscribe<List<DocumentoIngresso>>(this, "CompletedDocIngresso");
                CreaGruppi();
            });
            AppManager.DDTIngresso.LoadItemsCommand.Execute(null);
        }

        void CreaGruppi()
        {
            Items.Clear();
            if (_selected.Count > 0)
            {
                // The whole preselected group takes the supplier of the first referenced DDT, and
                // each of its entries starts switched on.
                var prima = new GruppoDDT { IdFornitore = _selected[0].Fornitore.Id };
                foreach (var item in _selected)
                    prima.Add(new SelectDDT { Documento = AppManager.DDTIngresso.Duplica(item), Selected = true });
                Items.Add(prima);
            }

            //DDT non ancora riferiti da una fattura differita
            var fatture = AppManager.DDTIngresso.ItemsFiltered[(int)CausaleDocumentoIngresso.FatturaDifferitaAcquisto];
            // Leaves out the preselected DDTs so they don't appear twice, and DDTs without a
            // supplier, which could not be grouped.
            var liberi = AppManager.DDTIngresso.Items.Where(o => o.Causale == _causale && o.Fornitore != null &&
                !_selected.Any(s => s.Id == o.Id) && !fatture.Any(f => f.Riferiti.Contains(o.Id)));

            foreach (var fornitore in liberi.GroupBy(o => o.Fornitore.Id))
            {
                // A free DDT of the preselected supplier joins that group, switched off, instead
                // of starting a second group for the same supplier.
                var gruppo = Items.FirstOrDefault(o => o.IdFornitore == fornitore.Key);
                var nuovo = gruppo == null;
                if (nuovo) gruppo = new GruppoDDT { IdFornitore = fornitore.Key };
                foreach (var ddt in fornitore)
                    gruppo.Add(new SelectDDT { Documento = AppManager.DDTIngresso.Duplica(ddt) });
                if (nuovo) Items.Add(gruppo);
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
            {
                Reload();
            }
            else if (seleziona == sender)
            {
                foreach (var item in Items)
                {
                    // A group switched on is sent whole, including DDTs not switched on
                    // individually.
                    if (item.Selected)
                    {
                        MessagingCenter.Send(item, "NewGruppoDDT");
                        await Navigation.PopAsync();
                        return;
                    }
                    // Otherwise a group with some DDTs switched on is trimmed to them. Groups are
                    // scanned in list order, preselected group first, and only the first match is
                    // sent.
                    if (item.Any(o => o.Selected))
                    {
                        item.RemoveAll(o => !o.Selected);
                        MessagingCenter.Send(item, "NewGruppoDDT");
                        await Navigation.PopAsync();
                        return;
                    }
                }
                //NESSUNA SELEZIONE: GRUPPO VUOTO
                MessagingCenter.Send(new GruppoDDT(), "NewGruppoDDT");
                await Navigation.PopAsync();
            }
        }

        //i DDT di una fattura sono di un solo fornitore
        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Switching off needs no change elsewhere.
            if (!e.Value) return;
            var s = (sender as Switch).BindingContext as SelectDDT;
            if (s == null) return;
            // Turning one DDT on clears every group and DDT of other suppliers; the other DDTs of
            // its own group keep their state.
            foreach (var g in Items.Where(o => o.IdFornitore != s.Documento.Fornitore.Id))
            {
                g.Selected = false;
                foreach (var d in g) d.Selected = false;
            }
        }

        void Switch_Fornitore_Toggled(object sender, ToggledEventArgs e)
        {
            if (!e.Value) return;
            var s = (sender as Switch).BindingContext as GruppoDDT;
            if (s == null) return;
            // Turning a group on clears every other group and their DDTs; since each supplier has
            // one group here, this equals clearing the other suppliers.
            foreach (var g in Items.Where(o => o != s))
            {
                g.Selected = false;
                foreach (var d in g) d.Selected = false;
            }
        }

        /// <summary>
        /// Removes the subscription Reload left pending if the page is cleaned up before the load
        /// completes.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<List<DocumentoIngresso>>(this, "CompletedDocIngresso");
        }
    }
}
