/*
 * Lets the user link an incoming electronic invoice to an existing incoming purchase document from
 * the same supplier, or start a new service document from it. Refresh wraps the candidate
 * documents for the list, with those already tied to this invoice preselected, and turning one
 * switch on turns the others off. The confirm button gives the chosen document the invoice
 * document's Sostituto and saves it. The add button opens a service editor whose SalvaNuovo event
 * appends the saved document to the list.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using MelleZo.Models.Utility;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.eFatture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssociaDocPage : ContentPage
    {
        public eFattura eFattura { get; set; }
        public List<SelectDocIngresso> Items { get; set; }

        public AssociaDocPage(eFattura efat)
        {
            eFattura = efat;
            InitializeComponent();

            Title = "Associa Fattura Elettronica di Ingresso";
            this.AddCommonToolbar();
            BindingContext = this;
            Refresh();
        }



        private void Refresh()
        {
            // Candidates are dated after 2018 and have a supplier VAT number equal to the
            // invoice's once "IT" is removed, so "IT123" matches "123"; two null VAT numbers also
            // compare equal.
            var query = AppManager.DDTIngresso.Items.Where(o => 
            o.Data.Year > 2018 &&
            o.Fornitore.PartitaIVA?.Replace("IT","") == eFattura.DocumentoIngresso.Fornitore.PartitaIVA?.Replace("IT","")
            ).ToList();

            // Drops documents already replaced by a different invoice; those with no Sostituto, or
            // one pointing at this invoice, stay.
            query.RemoveAll(o => o.Sostituto != null && o.Sostituto.IdeFat != eFattura.Id);

            query.RemoveAll(o => o.Causale != CausaleDocumentoIngresso.CLDAcquisto && o.Causale != CausaleDocumentoIngresso.DDTAcquisto);

            Items = new List<SelectDocIngresso>();
            foreach (var item in query)
            {
                // Selected starts true only for documents already linked to this invoice.
                Items.Add(new SelectDocIngresso() { Documento = AppManager.DDTIngresso.Duplica(item), Selected = item.Sostituto?.IdeFat == eFattura.Id });
            }


            ItemsListView.ItemsSource = Items;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = (args.SelectedItem as SelectDocIngresso)?.Documento;
            if (item == null)
                return;
            if (item.IsServizio)
                await Navigation.PushAsync(new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(item)));
            else
                await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(item)));
            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (seleziona == sender)
            {
                // Find returns only the first selected entry; if none is selected the page stays
                // open.
                var rg = Items.Find(o => o.Selected);
                if(rg!=null)
                {
                    rg.Selected = false;
                    // Linking means copying the invoice document's Sostituto onto the chosen
                    // document and saving it.
                    rg.Documento.Sostituto = eFattura.DocumentoIngresso.Sostituto;
                    AppManager.DDTIngresso.SalvaDocumento(rg.Documento);
                    await Navigation.PopAsync();

                }

                return;
            }

            if (aggiungi == sender)
            {
                var item = eFattura.DocumentoIngresso;

                if(item.IsServizio)
                {
                    Fornitore fornitore = null;
                    // Stored VAT numbers have "IT" stripped but the invoice's value does not, so
                    // an invoice VAT starting with "IT" finds no match; the fiscal code is tried
                    // only when the VAT number is empty.
                    if (!string.IsNullOrEmpty(item.Fornitore.PartitaIVA))
                        fornitore = AppManager.Fornitori.Items.FirstOrDefault(o => !string.IsNullOrEmpty(o.PartitaIVA) && o.PartitaIVA.Replace("IT", "") == item.Fornitore.PartitaIVA);
                    else if (!string.IsNullOrEmpty(item.Fornitore.CodiceFiscale))
                        fornitore = AppManager.Fornitori.Items.FirstOrDefault(o => !string.IsNullOrEmpty(o.CodiceFiscale) && o.CodiceFiscale == item.Fornitore.CodiceFiscale);

                    if (fornitore != null)
                        item.Fornitore = fornitore;
                    else
                        MessagingCenter.Send(item.Fornitore, "AddFornitore");


                    var pg = new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(item));
                    // Subscribing before the push lets the document saved in the editor reach this
                    // list.
                    pg.SalvaNuovo += Pg_SalvaNuovo;
                    await Navigation.PushAsync(pg);
                }
                else
                    return;
            }
        }

        private void Pg_SalvaNuovo(object send, DocumentoIngresso fat)
        {
            Items.Add(new SelectDocIngresso() { Documento = AppManager.DDTIngresso.Duplica(fat), Selected = fat.Sostituto?.IdeFat == eFattura.Id });
            // Items is a plain List with no change notifications, so the source is reset to make
            // the list view show the new entry.
            ItemsListView.ItemsSource = null;
                        ItemsListView.ItemsSource = Items;

        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Switching off needs no work; only switching on clears the other entries.
            if (!e.Value)
                return;
            var switc = sender as Switch;

            var selDoc = switc.BindingContext as SelectDocIngresso;
            if (selDoc == null)
                return;
            foreach (var item in Items)
            {
                if (item!=selDoc)
                    item.Selected = false;
            }

            ItemsListView.SelectedItem = null;
        }
    }
}
