/*
 * Shows a sales analysis for a date range, optionally narrowed to one customer: taxable amount,
 * cost, markup and profit for the Fattura/DDT, Ricevuta and unregistered-weighing groups, plus
 * total weight and packages. ReloadData runs when the page appears, when either date changes,
 * after a quick-range button and on each edit of the customer entry. It fetches the documents,
 * filters them in place, sums them into plain properties and then raises PropertyChanged so the
 * bindings refresh. A customer can also be picked on ClientiPage through a one-shot
 * MessagingCenter subscription. Dettaglio_Clicked builds per-lot stock entries grouped by article
 * code and opens a detail page.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnalisiVendutoPage : ContentPage, ICleanUp
	{
		/// <summary>
		/// ReloadData only computes while this is false.
		/// </summary>
		bool notcount = false;
		/// <summary>
		/// Customer filter; null means every customer is included. It is set by
		/// privato_entry_TextChanged.
		/// </summary>
		Cliente _cliente;

		public AnalisiVendutoPage()
		{
			InitializeComponent();
			datala.Date = DateTime.Today;
			datadal.Date = DateTime.Today;
			// The page is its own binding source, but its properties are plain auto-properties, so
			// the view only updates through the explicit OnPropertyChanged calls at the end of
			// ReloadData.
			BindingContext = this;
			this.AddCommonToolbar();

			// The handlers are attached after the initial dates are set, so setting both dates to
			// today does not trigger reloads before OnAppearing.
			this.datadal.DateSelected += Data_DateSelected;
			this.datala.DateSelected += Data_DateSelected;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ReloadData();
		}

		private void Data_DateSelected(object sender, DateChangedEventArgs e)
		{
			ReloadData();
		}

		/// <summary>
		/// Each call awaits its own fetch, and calls are not serialized. If a date change and
		/// OnAppearing overlap, the bound values come from whichever call finishes last.
		/// </summary>
		async void ReloadData()
		{
			var da = datadal.Date;
			var a = datala.Date;
			if (!notcount)
			{
				indicatore.IsRunning = true;
				indicatore.IsVisible = indicatore.IsRunning;

				var ddts = await AppManager.DDTUscita.GetMeseDDT(da, a);
				// tutti is the same list that was returned, so the customer RemoveAll filters it
				// in place.
				List<DocumentoUscita> tutti = ddts;

				if (this._cliente != null)
					tutti.RemoveAll(o => o.Cliente.Id != this._cliente.Id);

				IEnumerable<DocumentoUscita> ricevute;

				// A lazy query that both sums below enumerate again over the filtered list.
				ricevute = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Ricevuta);
				ImponibileRicevute = ricevute.Sum(o => o.Imponibile);
				CostoRicevute = ricevute.Sum(o => o.CostoLotti());

				IEnumerable<DocumentoUscita> fatture;
				// With InCLoud set, CLD documents are counted together with Fattura and DDT.
				if (AppManager.InCLoud)
					fatture = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.DDT || o.Causale == CausaleDocumentoUscita.CLD);
				else
					fatture = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.DDT);
				ImponibileFatture = fatture.Sum(o => o.Imponibile);
				CostoFatture = fatture.Sum(o => o.CostoLotti());

				// Markup is a percentage of cost: an Imponibile of 150 on a cost of 100 gives
				// 100*50/100 = 50. Zero cost yields 0, because decimal division by zero would
				// throw.
				if (CostoFatture != 0) RicaricoFatture = 100 * (ImponibileFatture - CostoFatture) / CostoFatture;
				else RicaricoFatture = 0;

				if (CostoRicevute != 0) RicaricoRicevute = 100 * (ImponibileRicevute - CostoRicevute) / CostoRicevute;
				else RicaricoRicevute = 0;

				GuadagnoFatture = ImponibileFatture - CostoFatture;
				GuadagnoRicevute = ImponibileRicevute - CostoRicevute;

				// Weighings are fetched synchronously and filtered by IdCliente rather than by
				// Cliente.Id.
				var pesate = AppManager.Pesate.GetPesateNonRegistrati(da, a, true, true);
				if (this._cliente != null)
					pesate.RemoveAll(o => o.IdCliente != this._cliente.Id);

				ImponibilePesate = pesate.Sum(o => o.Lotti.Sum(a => a.Imponibile));
				// The cost of each weighing line is the lot's unit cost times the net weight of
				// that line.
				CostoPesate = pesate.Sum(o => o.Lotti.Sum(a => (a.Lotto.Costo * a.Netto)));

				if (CostoPesate != 0) RicaricoPesate = 100 * (ImponibilePesate - CostoPesate) / CostoPesate;
				else RicaricoPesate = 0;

				GuadagnoPesate = ImponibilePesate - CostoPesate;

				if (AppManager.InCLoud)
				{
					// Unlike the Imponibile sums, the weight and package totals also include
					// Ricevuta documents.
					PesoTotale = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.Ricevuta || o.Causale == CausaleDocumentoUscita.DDT || o.Causale == CausaleDocumentoUscita.CLD).Sum(o => o.LottiOrdinati.Sum(a => a.Netto));
					ColliTotali = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.Ricevuta || o.Causale == CausaleDocumentoUscita.DDT || o.Causale == CausaleDocumentoUscita.CLD).Sum(o => o.LottiOrdinati.Sum(a => a.NumeroColli));
				}
				else
				{
					PesoTotale = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.Ricevuta || o.Causale == CausaleDocumentoUscita.DDT).Sum(o => o.LottiOrdinati.Sum(a => a.Netto));
					ColliTotali = tutti.Where(o => o.Causale == CausaleDocumentoUscita.Fattura || o.Causale == CausaleDocumentoUscita.Ricevuta || o.Causale == CausaleDocumentoUscita.DDT).Sum(o => o.LottiOrdinati.Sum(a => a.NumeroColli));
				}
				// Weighings are added to the grand totals but are also kept separately in
				// PesoFatturare and ColliFatturare.
				PesoFatturare = pesate.Sum(o => o.PesoNetto);
				PesoTotale += PesoFatturare;
				ColliFatturare= pesate.Sum(o => o.Lotti.Sum(a => a.NumeroColli));
				ColliTotali += ColliFatturare;

				OnPropertyChanged(nameof(ImponibileFatture));
				OnPropertyChanged(nameof(ImponibileRicevute));

				OnPropertyChanged(nameof(CostoFatture));
				OnPropertyChanged(nameof(CostoRicevute));

				OnPropertyChanged(nameof(RicaricoFatture));
				OnPropertyChanged(nameof(RicaricoRicevute));

				OnPropertyChanged(nameof(GuadagnoFatture));
				OnPropertyChanged(nameof(GuadagnoRicevute));

				OnPropertyChanged(nameof(ImponibilePesate));
				OnPropertyChanged(nameof(CostoPesate));
				OnPropertyChanged(nameof(RicaricoPesate));
				OnPropertyChanged(nameof(GuadagnoPesate));

				// Imponibile, Costo and Guadagno are computed getters, so they need their own
				// notifications after their inputs change.
				OnPropertyChanged(nameof(Imponibile));
				OnPropertyChanged(nameof(Costo));
				OnPropertyChanged("Ricarico");
				OnPropertyChanged(nameof(Guadagno));

				OnPropertyChanged(nameof(ColliTotali));
				OnPropertyChanged(nameof(PesoTotale));
				OnPropertyChanged(nameof(ColliFatturare));
				OnPropertyChanged(nameof(PesoFatturare));

				indicatore.IsRunning = false;
				indicatore.IsVisible = indicatore.IsRunning;
			}
		}

		public decimal ImponibileFatture { get; set; }
		public decimal ImponibileRicevute { get; set; }
		public decimal ImponibilePesate { get; set; }

		/// <summary>
		/// Combines Fattura/DDT and Ricevuta only; weighings are not included.
		/// </summary>
		public decimal Imponibile
		{
			get { return ImponibileFatture + ImponibileRicevute; }
		}

		public decimal CostoFatture { get; set; }
		public decimal CostoRicevute { get; set; }
		public decimal CostoPesate { get; set; }

		public decimal Costo
		{
			get { return CostoFatture + CostoRicevute; }
		}

		public decimal GuadagnoFatture { get; set; }
		public decimal GuadagnoRicevute { get; set; }
		public decimal GuadagnoPesate { get; set; }

		public decimal Guadagno
		{
			get { return GuadagnoFatture + GuadagnoRicevute; }
		}

		public decimal RicaricoFatture { get; set; }
		public decimal RicaricoRicevute { get; set; }
		public decimal RicaricoPesate { get; set; }
		public decimal PesoTotale { get; set; }
		public decimal ColliTotali { get; set; }
		public decimal PesoFatturare { get; set; }
		public decimal ColliFatturare { get; set; }

		private void Button_Clicked(object sender, EventArgs e)
		{
			// Detaching first means setting both dates below fires no reloads; a single ReloadData
			// runs at the end.
			this.datadal.DateSelected -= Data_DateSelected;
			this.datala.DateSelected -= Data_DateSelected;
			if (sender == oggi)
			{
				datala.Date = DateTime.Today;
				datadal.Date = DateTime.Today;
			}
			else if (sender == ieri)
			{
				datala.Date = DateTime.Today.Date.AddDays(-1);
				datadal.Date = DateTime.Today.AddDays(-1);
			}
			else if (sender == mese)
			{
				// The month end is day 1 of the next month minus one day. For month 2 this lands
				// on the 28th or 29th as appropriate; December rolls over to January of the next
				// year.
				if (DateTime.Today.Month < 12)
					datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
				else
					datala.Date = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);

				datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			}
			else if (sender == mesepre)
			{
				// The end is the day before the 1st of this month, and the start is that 1st minus
				// one month, so January correctly goes back to December of the previous year.
				datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
				datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
			}

			this.datadal.DateSelected += Data_DateSelected;
			this.datala.DateSelected += Data_DateSelected;
			ReloadData();
		}

		private void privato_entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (privato_entry.Text.Length > 0)
			{
				var codice = privato_entry.Text;
				// Short input is zero-padded to 7 characters, so "123" becomes "0000123". The
				// first customer matching either that code or a case-insensitive name substring
				// wins.
				if (codice.Length < 8)
					codice = codice.PadLeft(7, '0');
				_cliente = AppManager.Clienti.Items.FirstOrDefault(o => o.CodiceCliente == codice || o.Nome.ToLower().Contains(privato_entry.Text.ToLower()));
			}
			else
				_cliente = null;
			if (_cliente != null)
				forniname.Text = _cliente.Nome;
			else
				forniname.Text = "";
			// This reloads on every keystroke, including when the entry is cleared and the filter
			// is dropped.
			ReloadData();
		}

		private async void Fornitore_Clicked(object sender, EventArgs e)
		{
			// The handler unsubscribes on its first message and ignores the selection if this page
			// has left the stack. Setting privato_entry.Text raises TextChanged, which sets
			// _cliente and reloads.
			MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
			{
				MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
				if (!Navigation.NavigationStack.Contains(this))
					return;
				privato_entry.Text = select.CodiceCliente; ;
			}, null);

			await Navigation.PushAsync(new ClientiPage(true));
		}

		/// <summary>
		/// Removes the subscription when ClientiPage closed without a selection.
		/// </summary>
		public void CleanUp()
		{
			MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
		}

		/// <summary>
		/// The documents are fetched again rather than reused. dettaglio_fatture keeps only Fattura
		/// and DDT, so CLD is excluded even when InCLoud is set; any other sender keeps only
		/// Ricevuta.
		/// </summary>
		private async void Dettaglio_Clicked(object sender, EventArgs e)
		{
			var da = datadal.Date;
			var a = datala.Date;
			var ddts = await AppManager.DDTUscita.GetMeseDDT(da, a);
			List<DocumentoUscita> tutti = ddts;
			if (this._cliente != null)
				tutti.RemoveAll(o => o.Cliente.Id != this._cliente.Id);
			if (sender == dettaglio_fatture)
				tutti.RemoveAll(o => o.Causale != CausaleDocumentoUscita.Fattura && o.Causale != CausaleDocumentoUscita.DDT);
			else
				tutti.RemoveAll(o => o.Causale != CausaleDocumentoUscita.Ricevuta);

			// Lista Lotti
			List<Stock> stocks = new List<Stock>();
			foreach (var doc in tutti)
				foreach (var pe in doc.Pesate)
					foreach (var lot in pe.Lotti)
					{
						// There is one Stock per IdLotto across all documents, found by a linear
						// search of the list built so far.
						var stock = stocks.FirstOrDefault(o => o.IdLotto == lot.IdLotto);
						if (stock == null)
						{
							// The lot comes from the current warehouse, then from the history, and
							// otherwise from the document line itself. In each case it passes
							// through AppManager.Lotti.Duplica.
							var iniziale = AppManager.Magazzino.Items.FirstOrDefault(o => o.IdLotto == lot.IdLotto);
							if (iniziale == null)
								iniziale = AppManager.Magazzino.Storico.Items.FirstOrDefault(o => o.IdLotto == lot.IdLotto);
							stock = new Stock
							{
								CodiceArticolo = lot.Lotto.CodiceArticolo,
								Lotto = iniziale != null ? AppManager.Lotti.Duplica(iniziale.Lotto) : AppManager.Lotti.Duplica(lot.Lotto)
							};
							stocks.Add(stock);
						}
						stock.Scarichi.Add(new Scarico
						{
							IdCliente = doc.Cliente.Id,
							Data = doc.Data,
							Causale = pe.Causale,
							Description = doc.Cliente.Nome,
							IdDocumento = doc.Id,
							IdLottoOrdinato = lot.Id,
							IdPesata = pe.Id,
							PesoNetto = lot.Netto,
							Pezzi = lot.NumeroColli,
							Prezzo = lot.Prezzo
						});
						// The running total of net weight for this lot: after lines of 10 and 5 it
						// is 15.
						stock.Lotto.QuantoDisponibile = stock.Scarichi.Sum(o => o.PesoNetto);
					}

			var gruppi = new List<GruppoLotti>();

			// Each article code becomes one GruppoLotti holding all the stocks for that code.
			var raggruppati = stocks.GroupBy(o => o.CodiceArticolo);
			foreach (var gru in raggruppati)
			{
				var gruppo = new GruppoLotti();
				gruppo.AddRange(gru);
				gruppi.Add(gruppo);
			}

			var stat = new StatFornitore();
			stat.Gruppi = gruppi;

			await Navigation.PushAsync(new StatFornitoreDettaglioPage(stat, true));
		}
	}
}
