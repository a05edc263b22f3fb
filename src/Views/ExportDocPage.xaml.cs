/*
 * Shows outgoing sales documents for a date range, filtered by document-type toggles, with running
 * totals, and lets the user print them, export them as CSV, export their electronic invoices or
 * open one for editing. ReloadItems is the hub. The date pickers, preset buttons, toggles, refresh
 * button and OnAppearing all call it. It queries the document store and keeps only the newest
 * reload's result through a version counter. It sorts the documents newest first and sums the
 * totals that bindings read from the page itself.
 */
using MelleZo.Converters;
using MelleZo.Models;
using System;
using System.Collections.ObjectModel;
using System.Text;
using MelleZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models.eFatture;
using System.Linq;
using System.Collections.Generic;
using MelleZo.Models.Documenti;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExportDocPage : ContentPage
	{
		public ObservableCollection<DocumentoUscita> Items { get; set; }

		public ExportDocPage()
		{
			InitializeComponent();

			DateTime dataodierna = DateTime.Today;

			// Start on the first day of the current month and end on its last day, e.g. on 15
			// March: 1 March, then AddMonths(1) gives 1 April, minus one day gives 31 March.
			datadal.Date = new DateTime(dataodierna.Year, dataodierna.Month, 1);
			datala.Date = datadal.Date.AddMonths(1).AddDays(-1);

			Items = new ObservableCollection<DocumentoUscita>();

			Title = "Riepilogo documenti di vendita";
			BindingContext = this;

			// Handlers are attached after the initial dates are set, so those assignments trigger
			// no reload; the first load comes from OnAppearing.
			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;

			this.AddCommonToolbar();
		}

		public bool ISCLD
        {
			get
			{
				return AppManager.InCLoud;
			}
        }

		/// <summary>
		/// One handler serves every toolbar item and dispatches by comparing the sender with each
		/// named item.
		/// </summary>
		async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if(sender == print)
			{
				Contatto azienda = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale;
				await DependencyService.Get<IStampa>().Stampa(this.Items.ToList<Item>(), string.Format("Elenco documenti di vendita ({0})",Title),
					string.Format("Periodo dal {0:d} al {1:d}", datadal.Date, datala.Date), azienda, Parent as Page);
			} else if(sender == exporta)
            {
				StringBuilder csv= new StringBuilder();

				// The header names thirteen columns; the last four (payment method, date, cheque,
				// amount) are filled only when a payment references the document.
				csv.Append("Documento;Cliente;Codice Fiscale;Partita IVA;Data;Numero;Imponibile;IVA;Totale;Pagato;Il;Assegno;Importo;\r\n");

				foreach(DocumentoUscita doc in this.Items){
					if (doc.Causale == CausaleDocumentoUscita.NotaCredito)
                    {
						csv.Append("Nota credito;");
                    }
					else if (doc.Causale == CausaleDocumentoUscita.Ricevuta || doc.Causale == CausaleDocumentoUscita.CLD)
                    {
						csv.Append($"{doc.Causale};");
                    }
					else
                    {
						csv.Append("Fattura;");
                    }
					csv.Append($"{doc.Cliente.Nome};");
					// Empty tax codes still emit a separator so later columns stay aligned;
					// non-empty ones are written between single quotes.
					if (!String.IsNullOrEmpty(doc.Cliente.CodiceFiscale)) csv.Append($"'{doc.Cliente.CodiceFiscale}';"); else csv.Append(";");
					if (!string.IsNullOrEmpty(doc.Cliente.PartitaIVA)) csv.Append($"'{doc.Cliente.PartitaIVA}';"); else csv.Append(";");
					csv.Append($"{doc.Data.ToShortDateString()};'{doc.NumeroDocumento}';{doc.Imponibile};{doc.IVA};{doc.Totale};");
					// Selects payments whose Documenti list contains this document's Id; only the
					// first match is written to the row.
					List<Pagamento> pagamenti = AppManager.Pagamenti.Items.Where(o => o.Documenti.FirstOrDefault(a => a.IdDocumento == doc.Id) != null).ToList();
					if (pagamenti.Count > 0)
					{
						csv.Append($"{pagamenti[0].Metodo};{pagamenti[0].Data.ToShortDateString()};{pagamenti[0].NumeroAssegno};{pagamenti[0].Importo};");
					}
					csv.Append("\r\n");
				}

				// Replaces these six lowercase accented letters with their unaccented forms before
				// the text is exported.
				csv = csv.Replace('à','a');
				csv = csv.Replace('è','e');
				csv = csv.Replace('é','e');
				csv = csv.Replace('ò','o');
				csv = csv.Replace('ù','u');
				csv = csv.Replace('û','u');

				await DependencyService.Get<IFileExporter>().ExportCSVAsync(csv);
            }
			else if (sender == aggiorna)
            {
				ReloadItems();
			}
			else if(sender == elettroniche)
            {
				// All-or-nothing: if any listed document has no matching electronic invoice, an
				// error is sent through MessagingCenter and nothing is exported.
				List<eFattura> fatture = new List<eFattura>();

				foreach(DocumentoUscita doc in this.Items)
                {
					eFattura fattura = AppManager.FattureCModel.Items.FirstOrDefault(o => o.DocumentoUscita.Id == doc.Id);
					if (fattura != null)
						fatture.Add(fattura);
					else
                    {
						MessagingCenter.Send(new Exception($"Fattura elettronica n. {doc.NumeroDocumento} non trovata"), "Error");
						return;
                    }
				}

				await DependencyService.Get<IEFatturaFileStore>().ExportAllAsync(fatture);
			}
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var item = args.SelectedItem as DocumentoUscita;
			if (item == null)
				return;

			// Service documents open a dedicated page; like other documents, they are passed as
			// the result of Duplica rather than the list item itself.
			if (item.IsServizio)
			{
				await Navigation.PushAsync(new NewDocServiziUscitaPage(AppManager.DDTUscita.Duplica(item), false));
				ItemListView.SelectedItem = null;
				return;
			}
			else if (item.Causale == CausaleDocumentoUscita.DDT)
			{
				// A DDT already referenced by a deferred invoice can be opened only from an
				// Amministrativa workstation; otherwise an alert is shown.
				DocumentoUscita fattura = AppManager.DDTUscita.ItemsFiltered[(int)CausaleDocumentoUscita.FatturaDifferita].FirstOrDefault(o => o.Riferiti.Contains(item.Id));
				if (fattura != null && AppManager.Postazione != TipoPostazione.Amministrativa)
				{
					ItemListView.SelectedItem = null;
					await DisplayAlert("Modifica non supportata", "Non è possibile modificare un DDT già fatturato!", "OK");
					return;
				}
			}

			await Navigation.PushAsync(new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(item)));

			// Clearing the selection lets the same row be tapped again and fire ItemSelected.
			ItemListView.SelectedItem = null;
		}

		void Button_Clicked(object sender, EventArgs e)
		{

			// Handlers are detached so setting both dates causes no reloads; the single reload
			// below runs once both are set.
			datadal.DateSelected -= Data_DateSelected;
			datala.DateSelected -= Data_DateSelected;

			if(sender == oggi)
            {
				datala.Date = DateTime.Today;
				datadal.Date = DateTime.Today;
            }
            else
            {
				if(sender == mese)
                {
					// December is handled separately because Month + 1 would be 13; e.g. in June,
					// 1 July minus one day gives 30 June.
					if (DateTime.Today.Month == 12) datala.Date = new DateTime(DateTime.Today.Year, 12, 31); else datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
					datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
				} else if(sender == mesepre)
                {
					// E.g. on 10 March: the end is 1 March minus one day (28 or 29 February) and
					// the start is 1 February.
					datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
					datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                } else if(sender == anno)
                {
					datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
					datadal.Date = new DateTime(DateTime.Today.Year, 1, 1);
                }
			}

			ReloadItems();

			datadal.DateSelected += Data_DateSelected;
			datala.DateSelected += Data_DateSelected;
		}

		void Data_DateSelected(object sender, DateChangedEventArgs e)
		{
			ReloadItems();
		}

        protected override void OnAppearing()
		{
			base.OnAppearing();

			ReloadItems();
		}

		public decimal Imponibile { get; set; }
		public decimal Cauzione { get; set; }
		public decimal IVA { get; set; }
		public decimal Totale { get; set; }

		private int _reloadVersion;

		public async void ReloadItems()
		{
			// Each call takes a new version number so that a slower earlier query cannot overwrite
			// a later one's results.
			var versione = ++_reloadVersion;
			indicatore.IsRunning = true;
			indicatore.IsVisible = indicatore.IsRunning;

			List<String> querydata = new List<string>();

			// The list is cleared before the await, so it empties as soon as a reload starts.
			Items.Clear();

			// The CLD-only toggle overrides the other two; with no toggle on, the fallback
			// condition on the causale 'NULLO' is used.
			if (cld_solo.IsToggled)
			{
				querydata.Add($"Causale = '{CausaleDocumentoUscita.CLD}'");
			}
			else if (fatture.IsToggled && ricevute.IsToggled)
			{
				querydata.Add($"Causale = '{CausaleDocumentoUscita.Fattura}' OR Causale = '{CausaleDocumentoUscita.FatturaDifferita}' OR Causale = '{CausaleDocumentoUscita.Ricevuta}' OR Causale = '{CausaleDocumentoUscita.NotaCredito}'");
			}
			else if (fatture.IsToggled)
			{
				querydata.Add($"Causale = '{CausaleDocumentoUscita.Fattura}' OR Causale = '{CausaleDocumentoUscita.FatturaDifferita}' OR Causale = '{CausaleDocumentoUscita.NotaCredito}'");
			}
			else if (ricevute.IsToggled)
			{
				querydata.Add($"Causale = '{CausaleDocumentoUscita.Ricevuta}'");
			}
			else querydata.Add("Causale = 'NULLO'");

			List < DocumentoUscita > list = await AppManager.DDTUscita.GetDirectList(datadal.Date, datala.Date, querydata.ToArray());
			// A newer reload has started; this result is dropped, and the newer call turns the
			// indicator off when it finishes.
			if (versione != _reloadVersion) return;
			list = list.OrderByDescending(o => o.Data).ToList();

			Imponibile = 0;
			Cauzione = 0;
			Totale = 0;
			IVA = 0;

			foreach(DocumentoUscita item in list)
            {
				// Totals sum the Contabile variants of each amount, not the Imponibile, IVA and
				// Totale fields written in the CSV.
				Imponibile += item.ImponibileContabile;
				Cauzione += item.CauzioneContabile;
				IVA += item.IVAContabile;
				Totale += item.TotaleContabile;
				Items.Add(item);
			}

			// The totals are plain auto-properties, so bindings see new values only through these
			// notifications.
			OnPropertyChanged("Items");
			OnPropertyChanged("Imponibile");
			OnPropertyChanged("Cauzione");
			OnPropertyChanged("IVA");
			OnPropertyChanged("Totale");

			indicatore.IsRunning = false;
			indicatore.IsVisible = indicatore.IsRunning;
		}

		/// <summary>
		/// Shared by all the toggles; any change reruns the query with the new filter.
		/// </summary>
		void fatture_Toggled(object sender, ToggledEventArgs e)
		{
			ReloadItems();
		}
	}
}
