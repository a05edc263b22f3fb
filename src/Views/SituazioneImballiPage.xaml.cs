/*
 * Shows a supplier's packaging balances, reloaded each time the page appears and sorted newest
 * first. Tapping a row opens that item's detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MelleZo.Models;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SituazioneImballiPage : ContentPage
    {
        public List<SaldoImballoItem> Items { get; set; }
        public Fornitore Fornitore { get; set; }

        public SituazioneImballiPage(Fornitore fornitore)
        {
            InitializeComponent();

            Fornitore = fornitore;

            Title = "Situazione Imballaggi";

            this.AddCommonToolbar();

            // Binding to the page itself lets the XAML read Items directly.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Reload();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection below raises this event again with null, and this type check
            // ignores that call.
            if (args.SelectedItem is SaldoImballoItem item)
            {
                await Navigation.PushAsync(new DettaglioSituazioneImballiPage(Fornitore, item.Codice));

                // Resetting the selection lets the same row be tapped again after returning.
                ItemListView.SelectedItem = null;
            }
        }

        async void Reload()
        {
            var items = await AppManager.Saldi.GetSaldoTotaleImballi(Fornitore.Id);

            // Items is replaced, not changed in place, so only the notification below refreshes
            // the list.
            Items = items.OrderByDescending(o => o.Data).ToList();

            OnPropertyChanged(nameof(Items));
        }
    }
}
