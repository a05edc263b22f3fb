/*
 * Shows a filtered, sorted list of grouped stock lots and the cost, value and margin of their
 * remaining weight. OnAppearing takes the shared view model, binds the page to itself and loads
 * data, waiting for a "CompletedLotto" message if lots are still loading. Every search, date,
 * supplier, client and switch change ends in Filter, which rebuilds the list and raises change
 * notices for the three totals. The nomore flag stops handlers from re-entering when they change
 * controls that raise events themselves.
 */
using FluentValidation;
using MelleZo.Models;
using MelleZo.Util;
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MagazzinoPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Assigned in OnAppearing; Filter does nothing while it is still null.
        /// </summary>
        public MagazzinoViewModel viewModel { get; set; }
        /// <summary>
        /// Set by privato_entry_TextChanged and used by Filter whenever neither entry contains '#'.
        /// </summary>
        private Fornitore _fornitore = null;
        /// <summary>
        /// Besides filtering, a selected client narrows the unloads shown on the detail page and
        /// changes date ordering.
        /// </summary>
        private Cliente _cliente = null;
        /// <summary>
        /// Set while a handler changes entries or switches, so the events those changes raise
        /// return at once instead of filtering again.
        /// </summary>
        private bool nomore = false;

        public MagazzinoPage()
        {
            InitializeComponent();
            // The default range runs from a fixed start date up to today.
            DataIni = new DateTime(2018, 1, 1);
            DataFin = DateTime.Today;
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            Title = "Situazione";
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is GruppoLotti item)
            {
                if (_cliente != null)
                {
                    // The group is cloned before its Scarichi are replaced, so the list's own
                    // groups keep every unload. Only that client's unloads stay in each clone
                    // item.
                    var clone = Serializzatore<GruppoLotti>.BinaryClone(item);
                    foreach (var i in clone)
                    {
                        var le = i.Scarichi.Where(o => o.IdCliente == _cliente.Id);
                        i.Scarichi = new System.Collections.ObjectModel.ObservableCollection<Scarico>(le);
                    }
                    await Navigation.PushAsync(new StockListPage(clone, false));
                }
                else
                    await Navigation.PushAsync(new StockListPage(item, false));
                // Clearing the selection lets the same row raise the event again when tapped.
                ItemsListView.SelectedItem = null;
            }
        }

        public DateTime DataIni { get; set; }
        public DateTime DataFin { get; set; }

        void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            // SearchBar_TextChanged ignores its arguments, so nulls are enough.
            SearchBar_TextChanged(null, null);
        }

        /// <summary>
        /// Each stock adds residual weight times lot cost only when the weight is positive:
        /// residual 10 at cost 2.5 adds 25, residual -3 adds 0. Gives 0 if the list has no List of
        /// GruppoLotti as source.
        /// </summary>
        public decimal Costo => (ItemsListView.ItemsSource as List<GruppoLotti>)?.Sum(a => a.Sum(o => o.PesoResiduo > 0 ? o.PesoResiduo * o.Lotto.Costo : 0)) ?? 0;

        public decimal Valore => (ItemsListView.ItemsSource as List<GruppoLotti>)?.Sum(a => a.Sum(o => o.PesoResiduo > 0 ? o.PesoResiduo * o.Lotto.PrezzoConsigliato : 0)) ?? 0;

        /// <summary>
        /// For example a value of 40 minus a cost of 25 gives 15.
        /// </summary>
        public decimal Ricavo => Valore - Costo;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel = AppManager.Magazzino;
            // If lots are not loaded yet, binding and loading wait for the "CompletedLotto"
            // message, and the title shows a waiting notice until then.
            if (!AppManager.Lotti.LoadComplete)
            {
                Title = "Caricamento in corso ... Attendere";
                MessagingCenter.Subscribe<List<Lotto>>(this, "CompletedLotto", lotti =>
                {
                    BindingContext = this;
                    // Items load only when none are present, loading has not finished and nothing
                    // is running; otherwise only the totals are refreshed.
                    if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                        viewModel.LoadItemsCommand.Execute(null);
                    else
                    {
                        OnPropertyChanged(nameof(Valore));
                        OnPropertyChanged(nameof(Costo));
                        OnPropertyChanged(nameof(Ricavo));
                    }
                    ReloadData();
                    Title = "Situazione";
                });
            }
            else
            {
                BindingContext = this;
                if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                    viewModel.LoadItemsCommand.Execute(null);
                else
                {
                    OnPropertyChanged(nameof(Valore));
                    OnPropertyChanged(nameof(Costo));
                    OnPropertyChanged(nameof(Ricavo));
                }
                // In this path the list is refiltered only when search text is present.
                if (!string.IsNullOrEmpty(searchbar1.Text))
                    Filter();
            }
        }

        private void Filter()
        {
            if (viewModel == null)
                return;
            List<GruppoLotti> items = new List<GruppoLotti>();
            List<Stock> filter = new List<Stock>();
            // Active items come from Items and exhausted ones are appended from Storico; with both
            // switches off the list starts empty.
            if (onlyattivi.IsToggled)
                filter = viewModel.Items.ToList();
            if (onlyesa.IsToggled)
                filter.AddRange(viewModel.Storico.Items);
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                string fi = searchbar1.Text.ToLower();
                // Case-insensitive substring match on four fields, with null fields treated as
                // empty.
                filter = filter.Where(o => (o.Text ?? "").ToLower().Contains(fi) || (o.CodiceArticolo ?? "").ToLower().Contains(fi) || (o.Lotto?.BarCode ?? "").ToLower().Contains(fi) || (o.Description ?? "").ToLower().Contains(fi)).ToList();
            }

            // A '#' in either entry switches to tag mode. Each piece between '#' signs is matched
            // against the Tag of suppliers or clients, and every match adds its Id. For example
            // "#abc#de" gives "", "abc" and "de", and the empty piece is skipped.
            if ((!string.IsNullOrEmpty(privato_entry.Text) && privato_entry.Text.Contains("#")) || (!string.IsNullOrEmpty(cliente_entry.Text) && cliente_entry.Text.Contains("#")))
            {
                List<string> idforni = new List<string>();
                List<string> idcli = new List<string>();
                var v = privato_entry.Text?.Split('#');
                if (v != null)
                {
                    foreach (string str in v)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            var le = AppManager.Fornitori.Items.Where(o => !string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(str.ToLower().Trim()));
                            foreach (var l in le)
                                idforni.Add(l.Id);
                        }
                    }
                }
                var cv = cliente_entry.Text?.Split('#');
                if (cv != null)
                {
                    foreach (string str in cv)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            var lz = AppManager.Clienti.Items.Where(o => !string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(str.ToLower().Trim()));
                            foreach (var l in lz)
                                idcli.Add(l.Id);
                        }
                    }
                }
                // Tag mode passes id lists; otherwise the single selected supplier and client ids
                // are passed, which may be null.
                items = viewModel.GetGruppi(filter, idforni, idcli, DataIni, DataFin);
            }
            else
                items = viewModel.GetGruppi(filter, _fornitore?.Id, _cliente?.Id, DataIni, DataFin);

            // Residual weight descending wins, then latest date descending, and otherwise article
            // code ascending.
            if (giaciord.IsToggled)
                items = items.OrderByDescending(o => o.PesoResiduo).ToList();
            else if (dataord.IsToggled)
            {
                if (_cliente != null)
                    items = items.OrderByDescending(o => o.Max(a => a.Scarichi.Max(b => b.Data))).ToList();
                else
                    items = items.OrderByDescending(o => o.Max(a => a.Lotto.DataCreazione)).ToList();
            }       
            else
                items = items.OrderBy(o => o.CodiceArticolo).ToList();

            // A new list is assigned on each call, so the totals must be notified after it.
            ItemsListView.ItemsSource = items;

            OnPropertyChanged(nameof(Valore));
            OnPropertyChanged(nameof(Costo));
            OnPropertyChanged(nameof(Ricavo));
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Only the aggiorna toolbar item reloads the data.
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }

        void privato_entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (nomore)
                return;
            nomore = true;
            if (sender == cliente_entry)
            {
                var value = cliente_entry.Text;
                if (value.Length > 0)
                {
                    string codice = cliente_entry.Text;
                    string cerca = cliente_entry.Text.ToLower();
                    // Inputs shorter than 8 characters are padded with zeros to 7, so "42" becomes
                    // "0000042"; a 7-character input stays as it is. The first client whose code
                    // matches exactly or whose name contains the text is taken.
                    if (codice.Length < 8)
                        codice = codice.PadLeft(7, '0');
                    _cliente = AppManager.Clienti.Items.FirstOrDefault(o => o.CodiceCliente == codice || o.Nome.ToLower().Contains(cerca));
                }
                else
                {
                    _cliente = null;
                }
                if (_cliente != null)
                    cliname.Text = _cliente.Nome;
                else
                    cliname.Text = "";
            }
            else
            {
                var value = privato_entry.Text;
                if (value.Length > 0)
                {
                    string codice = privato_entry.Text;
                    string cerca = privato_entry.Text.ToLower();
                    if (codice.Length < 8)
                        codice = codice.PadLeft(7, '0');
                    // Suppliers are matched on CodiceCliente and Nome in the same way as clients.
                    _fornitore = AppManager.Fornitori.Items.FirstOrDefault(o => o.CodiceCliente == codice || o.Nome.ToLower().Contains(cerca));
                }
                else
                {
                    _fornitore = null;
                }
                if (_fornitore != null)
                    forniname.Text = _fornitore.Nome;
                else
                    forniname.Text = "";
            }
            // The list is refiltered before the guard is released, so Filter sees the new
            // selection.
            ReloadData();
            nomore = false;
        }

        async void Fornitore_Clicked(object sender, EventArgs e)
        {
            // The handler unsubscribes itself on the first message, so each tap gets one pick. It
            // ignores the pick if this page's parent is no longer on the stack. Setting the entry
            // text raises TextChanged, which resolves the supplier.
            MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) =>
            {
                MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
                if (!Navigation.NavigationStack.Contains(this.Parent))
                    return;
                privato_entry.Text = select.CodiceCliente;
            });
            await Navigation.PushAsync(new FornitoriPage(true));
        }

        async void Cliente_Clicked(object sender, EventArgs e)
        {
            // Works like Fornitore_Clicked, but for clients and cliente_entry.
            MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
            {
                MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                if (!Navigation.NavigationStack.Contains(this.Parent))
                    return;
                cliente_entry.Text = select.CodiceCliente;
            });
            await Navigation.PushAsync(new ClientiPage(true));
        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (nomore)
                return;
            nomore = true;
            // The three ordering switches act as a radio group: turning one on turns the other two
            // off. Under the guard, the Toggled events raised by these changes return at once.
            if (sender == giaciord)
            {
                dataord.IsToggled = false;
                prodord.IsToggled = false;
            }
            else if (sender == dataord)
            {
                giaciord.IsToggled = false;
                prodord.IsToggled = false;
            }
            else if (sender == prodord)
            {
                giaciord.IsToggled = false;
                dataord.IsToggled = false;
            }
            // When neither giaciord nor dataord is on, prodord is forced on, so one ordering is
            // always active.
            if (!giaciord.IsToggled && !dataord.IsToggled)
                prodord.IsToggled = true;
            Filter();
            nomore = false;
        }

        private void ReloadData()
        {
            Filter();
        }

        #region ICleanUp

        /// <summary>
        /// Removes any pick subscriptions still waiting for a selection page's message.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
        }

        #endregion
    }
}
