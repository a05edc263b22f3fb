          /*
           * Lists payments or collections for a chosen date range, optionally limited to one
           * account, and totals their amounts. Date pickers, quick-range buttons, the refresh
           * toolbar item and each appearance of the page all call ReloadItems. ReloadItems fetches
           * the rows from the shared PagamentiViewModel, discards results that a newer call has
           * overtaken, then reapplies the search filter to the list. Row buttons settle or delete
           * a payment, and tapping a row opens an editor on a duplicate of it.
           */
          using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using MelleZo.Models;
using MelleZo.ViewModels;

namespace MelleZo.Views
{
	public partial class PagamentiPage : ContentPage
    {
		/// <summary>
		/// Left null by the first constructor; passed to GetContoEconomico as it stands, together
		/// with the direction and causale.
		/// </summary>
		Conto _conto;
		private PagamentiViewModel viewModel { get; set; }
		/// <summary>
		/// Sent to GetContoEconomico to choose the direction, and picks the "Incassi" or
		/// "Pagamenti" print title.
		/// </summary>
		bool _isincasso;
		CausaleDocumenti _causale;

		public ObservableCollection<Pagamento> Items { get; set; }

		public PagamentiPage(bool isincasso,CausaleDocumenti causale)
        {
			InitializeComponent();
			_isincasso = isincasso;
			_causale = causale;
			datadal.Date = DateTime.Today;
			datala.Date = DateTime.Today;
			viewModel = AppManager.Pagamenti;
			Items = new ObservableCollection<Pagamento>();
			// The page is its own binding context, so the XAML binds to Items, Totale and
			// MetodoNomi here.
			BindingContext = this;
			Title = causale.ToString().SplitCamelCase();
			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
			
			this.AddCommonToolbar();
		}

		public PagamentiPage(Conto conto,bool isincasso,CausaleDocumenti causale)
		{
			InitializeComponent();
			_isincasso = isincasso;
			_conto = conto;
			_causale = causale;
			datadal.Date = DateTime.Today;
			datala.Date = DateTime.Today;
			viewModel = AppManager.Pagamenti;
			Items = new ObservableCollection<Pagamento>();
			Title = conto.Codice.ToUpper();
			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
			BindingContext = this;
			Title = causale.ToString().SplitCamelCase();
			
			this.AddCommonToolbar();

		}

		

		/// <summary>
		/// Display names of MetodiPagamento in declaration order, each split at its camel-case
		/// boundaries.
		/// </summary>
		public List<String> MetodoNomi => Enum.GetNames(typeof(MetodiPagamento)).Select(b => b.SplitCamelCase()).ToList();

		private void Data_DateSelected(object sender, DateChangedEventArgs e)
		{
			// Re-picking the same date does not reload.
			if (e.NewDate != e.OldDate)
				ReloadItems();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ReloadItems();
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var item = args.SelectedItem as Pagamento;
			if (item == null) return;
			// The editor gets a duplicate rather than the listed item, and InSospeso is copied
			// onto it explicitly.
			var nuovo = viewModel.Duplica(item);
			nuovo.InSospeso = item.InSospeso;
			await Navigation.PushAsync(new NewPagamentoPage(nuovo));
			// Clearing the selection lets the same row be tapped again.
			NoteListView.SelectedItem = null;
		}

		public decimal Totale { get; set; }

		async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (sender == nuovo)
			{
				await Navigation.PushAsync(new NewPagamentoPage(_isincasso, _causale));
			}
			else if (sender == print)
			{
				Contatto contatto = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
				string titolo = _isincasso ? "Incassi" : "Pagamenti";
				// Prints every loaded item, even when the search bar is hiding some of them.
				await DependencyService.Get<MelleZo.Services.IStampa>().Stampa(Items.ToList<Item>(), $"{titolo} ({Title})", $"Periodo dal {datadal.Date:d} al {datala.Date:d}", contatto, this.Parent as Page);
			}
			else if (sender == this.aggiorna)
			{
				ReloadItems();
			}
		}

		private void Button_Clicked(object sender, EventArgs e)
		{
			// Both pickers are about to change, so their handlers are detached; otherwise each
			// assignment could start its own reload. One reload runs below, and then the handlers
			// are reattached.
			datadal.DateSelected -= Data_DateSelected;
			datala.DateSelected -= Data_DateSelected;
			if (sender == oggi)
			{
				datala.Date = DateTime.Today;
				datadal.Date = DateTime.Today;
			}
			else if (sender == ieri)
			{
				datala.Date = DateTime.Today.Date.AddDays(-1);
				datadal.Date = DateTime.Today.Date.AddDays(-1);
			}
			else if (sender == mese)
			{
				// The last day of the month is the first of the next month minus one day. In
				// December the next month is January of the next year, so 1 January minus one day
				// gives 31 December.
				if (DateTime.Today.Month < 12)
					datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
				else
					datala.Date = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);
				datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			}
			else if (sender == anno)
			{
				datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
				datadal.Date = new DateTime(DateTime.Today.Year, 1, 1);
			}

			ReloadItems();
			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
		}
		async void Button_Clicked(object sender, TextChangedEventArgs e)
		{
			if(sender is Button b && b.BindingContext is PrimaNotaItem item)
			{
				var conf = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
				if (conf)
				{
					// After the delete message, the binding is refreshed and the current filter is
					// reapplied.
					MessagingCenter.Send(item, "DeletePrimaNota");
					OnPropertyChanged(nameof(Items));
					SearchBar_TextChanged(null, null);
				}
			}
		}


		/// <summary>
		/// Incremented by each reload; a reload whose number no longer matches after its await is
		/// stale.
		/// </summary>
		private int _reloadVersion;

		public async void ReloadItems()
		{
			var versione = ++_reloadVersion;
			var dadata = datadal.Date;
			var adata = datala.Date;
			indicatore.IsRunning = true;
			indicatore.IsVisible = indicatore.IsRunning;
			Items.Clear();
			var movimenti = await viewModel.GetContoEconomico(dadata, adata, _isincasso, _causale, _conto);
			// A newer reload started while this one awaited, so these results are dropped; the
			// newer call fills Items and stops the indicator.
			if (versione != _reloadVersion) return;
			foreach (var item in movimenti.OrderBy(o => o.Data))
				Items.Add(item);

			// The total covers every loaded movement, whatever the search text.
			Totale = movimenti.Sum(o => o.Importo);
			OnPropertyChanged(nameof(Items));
			OnPropertyChanged(nameof(Totale));
			SearchBar_TextChanged(null, null);
			indicatore.IsRunning = false;
			indicatore.IsVisible = indicatore.IsRunning;
		}

		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			// With an empty search, the list shows the Items collection itself.
			if (string.IsNullOrEmpty(searchbar1.Text))
				NoteListView.ItemsSource = Items;
			else
				Filter();
		}
		private void Filter()
		{
			var lowerString = searchbar1.Text.ToLower();
			// Case-insensitive substring match on the supplier's name or code. A missing supplier
			// counts as empty text and only matches an empty search. The query is lazy, so it runs
			// when the list enumerates it.
			var res = Items.Where(o => (o.Fornitore?.Nome ?? "").ToLower().Contains(lowerString) || (o.Fornitore?.Codice ?? "").ToLower().Contains(lowerString));
			NoteListView.ItemsSource = res;

		}

		private void Button_Clicked_1(object sender, EventArgs e)
		{
			var b = sender as Button;
			if (!(b.BindingContext is Pagamento item)) return;

			// Settles the payment: it is no longer pending, it is dated today, and it is saved.
			item.InSospeso = false;
			item.Data = DateTime.Today;
			AppManager.Pagamenti.SalvaPagamento(item, true);
		}

		private void Button_Clicked_2(object sender, EventArgs e)
		{
			var b = sender as Button;
			if (!(b.BindingContext is Pagamento item)) return;

			item.InSospeso = true;
			MessagingCenter.Send(item, "DeletePagamento");
			// Only payments with more than one document trigger a reload here.
			if(item.Documenti.Count > 1)
            {
				ReloadItems();
            }
		}
	}
}
