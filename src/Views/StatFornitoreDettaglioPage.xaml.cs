/*
 * Shows a supplier's stock lots grouped by article code, filtered by a date range, a search text
 * and a customer entry, and sorted by one of three mutually exclusive switches. The date pickers,
 * search bar, switches, customer handler and page appearance all end in Filter. Filter flattens
 * the stat's groups into stocks, applies the text filter, regroups them locally or through
 * AppManager.Magazzino depending on interno, sorts them and sets them as the list's ItemsSource.
 * Costo, Valore and Ricavo are computed from that ItemsSource on each read, so Filter raises their
 * change notifications after every assignment. The nomore flag stops handlers from re-entering
 * when they set controls themselves.
 */
using MelleZo.Converters;
using MelleZo.Models;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StatFornitoreDettaglioPage : ContentPage
	{
		/// <summary>
		/// Customer matched from the customer entry; null when the entry is empty or nothing
		/// matches. Filter uses its Id, and date sorting changes when it is set.
		/// </summary>
		private Cliente _cliente;

		private StatFornitore _stat = null;

		/// <summary>
		/// True after the first two constructors, so Filter groups locally; the third constructor
		/// leaves it false, so Magazzino.GetGruppi is used with the date range.
		/// </summary>
		private bool interno = false;

		/// <summary>
		/// Passed to every StockListPage opened from the list; only the first constructor sets it.
		/// </summary>
		private bool ReadOnly = false;

		public StatFornitoreDettaglioPage(StatFornitore stat, bool ronly)
		{
			_stat = stat;
			ReadOnly = ronly;
			InitializeComponent();

			interno = true;
			datadal.Date = new DateTime(2018, 1, 1);
			datala.Date = DateTime.Today;

			Title = stat.FornitoreName;
			BindingContext = this;
			this.AddCommonToolbar();

			// Subscribing after the dates are assigned keeps those initial assignments from
			// triggering Filter.
			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
		}

		public StatFornitoreDettaglioPage(StatFornitore stat)
		{
			_stat = stat;
			InitializeComponent();

			interno = true;
			datadal.Date = new DateTime(2018, 1, 1);
			datala.Date = DateTime.Today;

			Title = stat.FornitoreName;
			BindingContext = this;
			this.AddCommonToolbar();

			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
		}

		/// <summary>
		/// Dates come from the caller and interno stays false, so filtering goes through
		/// AppManager.Magazzino.
		/// </summary>
		public StatFornitoreDettaglioPage(StatFornitore stat, DateTime dataini, DateTime datafin)
		{
			_stat = stat;
			InitializeComponent();
			datadal.Date = dataini;
			datala.Date = datafin;
			Title = stat.FornitoreName;
			BindingContext = this;
			this.AddCommonToolbar();

			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
		}

		private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var clifornview = args.SelectedItem as GruppoLotti;
			if (clifornview != null)
			{
				var view = new StockListPage(clifornview, false);
				view.ReadOnly = ReadOnly;
				await Navigation.PushAsync(view);
				// Clearing the selection lets the same group be tapped again; the null selection
				// this raises is skipped by the null check above.
				ItemsListView.SelectedItem = null;
			}
		}

		private void Data_DateSelected(object sender, DateChangedEventArgs e)
		{
			// The arguments are ignored, so nulls are enough to rerun Filter.
			SearchBar_TextChanged(null, null);
		}

		public decimal Costo
		{
			get
			{
				// Reads whatever list Filter last assigned, giving 0 before the first Filter.
				var coll = ItemsListView.ItemsSource as List<GruppoLotti>;
				if (coll != null)
					return coll.Sum((a) => a.Costo);
				else
					return 0;
			}
		}

		public decimal Valore
		{
			get
			{
				var coll = ItemsListView.ItemsSource as List<GruppoLotti>;
				if (coll != null)
					return coll.Sum((a) => a.Ricavo);
				else
					return 0;
			}
		}

		public decimal Ricavo
		{
			get
			{
				var costo = Costo;
				var ricavo = Valore;
				// Markup over cost: cost 80 and revenue 100 give (100-80)/80*100 = 25. Zero
				// whenever either is not positive, which also avoids dividing by zero.
				if (costo > 0 && ricavo > 0)
					return ((ricavo - costo) / costo) * 100;
				return 0;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ReloadData();
			if (!string.IsNullOrEmpty(searchbar1.Text))
				Filter();
		}

		private void Filter()
		{
			var dataini = datadal.Date;
			var datafin = datala.Date;
			List<GruppoLotti> items = new List<GruppoLotti>();
			List<Stock> lookaside = new List<Stock>();
			// Flattens the groups so filtering and regrouping work on single stocks.
			foreach (var gruppo in _stat.Gruppi)
			{
				lookaside.AddRange(gruppo);
			}

			if (!string.IsNullOrEmpty(searchbar1.Text))
			{
				var fi = searchbar1.Text.ToLower();
				// Case-insensitive substring match on four fields, with nulls treated as empty.
				lookaside = lookaside.Where((o) => (o.Text ?? "").ToLower().Contains(fi) ||
				(o.CodiceArticolo ?? "").ToLower().Contains(fi) ||
				(o.Lotto?.BarCode ?? "").ToLower().Contains(fi) ||
				(o.Description ?? "").ToLower().Contains(fi)).ToList();
			}
			// A '#' switches to tag mode. "#abc#def" splits into "", "abc", "def"; the empty piece
			// is skipped and the ids of customers whose Tag contains each trimmed piece are
			// collected. idfornitore stays empty, so there is no supplier filter.
			if (!string.IsNullOrEmpty(cliente_entry.Text) && cliente_entry.Text.Contains('#'))
			{
				List<string> idfornitore = new List<string>();
				List<string> idcliente = new List<string>();
				var tags = cliente_entry.Text?.Split('#');
				if (tags != null)
					foreach (var str in tags)
					{
						if (!string.IsNullOrEmpty(str))
						{
							var clienti = AppManager.Clienti.Items.Where((o) => !string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(str.ToLower().Trim()));
							foreach (var cliente in clienti)
								idcliente.Add(cliente.Id);
						}
					}

				if (interno)
					items = GetGruppi(lookaside, idfornitore, idcliente);
				else
					items = AppManager.Magazzino.GetGruppi(lookaside, idfornitore, idcliente, dataini, datafin);

			}
			else
			{
				// A null supplier plus a single customer id selects the string overload, where
				// empty means no filter.
				if (interno)
					items = GetGruppi(lookaside, null, _cliente?.Id);
				else
					items = AppManager.Magazzino.GetGruppi(lookaside, null, _cliente?.Id, dataini, datafin);
			}
			// Stock weight order wins over date order; otherwise the list is ordered by article
			// code.
			if (giaciord.IsToggled)
				items = (items.OrderByDescending((o) => o.PesoResiduo)).ToList();
			else if (dataord.IsToggled)
			{
				if (_cliente != null)
					items = (items.OrderByDescending((o) => o.Max((a) => a.Scarichi.Max((b) => b.Data)))).ToList();
				else
					items = (items.OrderByDescending((o) => o.Max((a) => a.Lotto.DataCreazione))).ToList();
			}
			else
				items = (items.OrderBy((o) => o.CodiceArticolo)).ToList();
			ItemsListView.ItemsSource = items;
			OnPropertyChanged(nameof(Valore));
			OnPropertyChanged(nameof(Costo));
			OnPropertyChanged(nameof(Ricavo));
		}

		/// <summary>
		/// Drops exhausted stocks and requires non-null lists. With customer ids, it keeps stocks
		/// that have an unload to one of those customers. It then narrows each kept stock's
		/// Scarichi to those customers' unloads.
		/// </summary>
		private List<GruppoLotti> GetGruppi(IEnumerable<Stock> lista, List<string> idfornitore, List<string> idcliente)
		{
			var items = new List<GruppoLotti>();

			List<Stock> lookaside = null;
			if (idfornitore.Count > 0)
				lookaside = lista.Where((o) => !o.IsEsaurito && idfornitore.Contains(o.Lotto.IdFornitore)).ToList();
			else
				lookaside = lista.Where((o) => !o.IsEsaurito).ToList();

			if (idcliente.Count > 0)
			{
				lookaside = lookaside.Where((o) => o.Scarichi.Where((a) => idcliente.Contains(a.IdCliente)).ToList().Count>0).ToList();
				lookaside = Serializzatore<List<Stock>>.BinaryClone(lookaside);
				foreach (var stock in lookaside)
				{
					stock.Scarichi = new System.Collections.ObjectModel.ObservableCollection<Scarico>(stock.Scarichi.Where((o) => idcliente.Contains(o.IdCliente)));
				}
			}

			// One GruppoLotti per article code.
			var groups = lookaside.GroupBy((o) => o.CodiceArticolo);
			foreach (var grouped in groups)
			{
				GruppoLotti temp = new GruppoLotti();
				temp.AddRange(grouped);
				items.Add(temp);
			}
			return items;
		}

		/// <summary>
		/// Unlike the list overload, it keeps exhausted stocks.
		/// </summary>
		private List<GruppoLotti> GetGruppi(IEnumerable<Stock> lista, string idfornitore, string idcliente)
		{
			var items = new List<GruppoLotti>();

			List<Stock> lookaside = null;
			if (string.IsNullOrEmpty(idfornitore))
				lookaside = lista.ToList();
			else
				lookaside = lista.Where((o) => o.Lotto.IdFornitore == idfornitore).ToList();

			if (!string.IsNullOrEmpty(idcliente))
			{
				lookaside = lookaside.Where((o) => o.Scarichi.FirstOrDefault((a) => a.IdCliente == idcliente) != null).ToList();
			}

			var groups = lookaside.GroupBy((o) => o.CodiceArticolo);
			foreach (var grouped in groups)
			{
				GruppoLotti temp = new GruppoLotti();
				temp.AddRange(grouped);
				items.Add(temp);
			}
			return items;
		}

		private void ToolbarItem_Clicked(object sender, EventArgs e)
		{
		}

		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			Filter();
		}

		/// <summary>
		/// Set while a handler changes controls whose own events would call back into it.
		/// </summary>
		bool nomore = false;
		private void privato_entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (nomore)
				return;
			nomore = true;
			if (sender == cliente_entry)
			{
				var testo = cliente_entry.Text;
				if (testo.Length > 0)
				{
					var testo2 = cliente_entry.Text;
					var cerca = cliente_entry.Text.ToLower();
					// Short codes are zero-padded to seven characters, so "42" becomes "0000042".
					// The match is the first customer with that code, or whose name contains the
					// typed text.
					if (testo2.Length < 8)
						testo2 = testo2.PadLeft(7, '0');
					_cliente = AppManager.Clienti.Items.FirstOrDefault((o) => o.CodiceCliente == testo2 || o.Nome.ToLower().Contains(cerca));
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

			// Runs for any sender, not only the customer entry.
			ReloadData();
			nomore = false;
		}

		private async void Cliente_Clicked(object sender, EventArgs e)
		{
			// One-shot subscription: it unsubscribes on the first message and ignores it if this
			// page's parent has left the navigation stack. The chosen code goes into the entry, so
			// the customer is resolved through the entry's text.
			MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
			{
				MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
				if (!Navigation.NavigationStack.Contains(Parent))
					return;
				cliente_entry.Text = select.CodiceCliente;
			}, null);
			await Navigation.PushAsync(new ClientiPage(true));
		}

		/// <summary>
		/// Makes the three switches act like radio buttons. If the user turns the active one off,
		/// product order is switched back on.
		/// </summary>
		private void Switch_Toggled(object sender, ToggledEventArgs e)
		{
			if (nomore)
				return;
			nomore = true;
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
			if (!giaciord.IsToggled && !dataord.IsToggled)
				prodord.IsToggled = true;
			Filter();
			nomore = false;
		}

		private void ReloadData()
		{
			Filter();
		}

		/// <summary>
		/// Drops the customer-selection subscription if the picker was left without a choice.
		/// </summary>
		public void CleanUp()
		{
			MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
		}
	}
}
