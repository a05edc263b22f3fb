/*
 * Shows a supplier's movements for one packaging code, newest first, each with the running balance
 * after it. The list reloads every time the page appears, and tapping a row opens the same page
 * for that row's code.
 */
using MelleZo.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioSituazioneImballiPage : ContentPage
    {
        private string _codiceimb;

        public ObservableCollection<SaldoImballoItem> Items { get; set; }

        public Fornitore Fornitore { get; set; }

        public DettaglioSituazioneImballiPage(Fornitore fornitore, string codiceimb)
        {
            InitializeComponent();
            this.Title = $"{fornitore.Nome} - Situazione imballo {codiceimb}";
            _codiceimb = codiceimb;
            this.Fornitore = fornitore;
            Items = new ObservableCollection<SaldoImballoItem>();
            this.AddCommonToolbar();
            this.BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance, so returning from a pushed detail page refreshes the
            // list.
            Reload();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as SaldoImballoItem;
            if (item == null)
                return;

            await Navigation.PushAsync(new DettaglioSituazioneImballiPage(Fornitore, item.Codice));

            // Manually deselect item.
            ItemListView.SelectedItem = null;
        }

        private void Reload()
        {
            Items.Clear();
            var items = AppManager.Saldi.GetSaldoDettaglioImballi(Fornitore.Id, _codiceimb, DateTime.Now);
            items = items.OrderByDescending(o => o.Data).ToList();
            // Starts from the final balance (total Avere minus Dare) and walks back in time. Each
            // row gets the current value, then its own net is removed. Example: an older Avere 5
            // and a newer Dare 2 give 3. The newer row shows 3, then 3 - (0 - 2) = 5 for the older
            // row.
            var prog = items.Sum(o => o.Avere) - items.Sum(o => o.Dare);
            foreach (var i in items)
            {
                i.Saldo = prog;
                prog -= i.Avere - i.Dare;
                Items.Add(i);
            }

            OnPropertyChanged("Items");
        }
    }
}
