/*
 * Shows the incoming purchase documents in a chosen date range, with toolbar actions to print
 * them, export them as CSV, reload them, or export their electronic invoices. The date pickers,
 * shortcut buttons and filter toggles all end in ReloadItems, which queries by document date or by
 * creation date, filters, sorts and totals the documents and refills Items. Items and the totals
 * are bound through the page itself as BindingContext. A version counter makes sure only the
 * latest of overlapping reloads fills the list. Tapping a row opens a duplicate of the document in
 * the editor matching its kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.ObjectModel;
using MelleZo.Services;
using FatturaElettronica.Extensions;
using MelleZo.Models.eFatture;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportDocIngressoPage : ContentPage
    {
        /// <summary>
        /// The same collection instance is cleared and refilled on every reload, so the bound list
        /// keeps its source.
        /// </summary>
        public ObservableCollection<DocumentoIngresso> Items { get; set; }

        public ExportDocIngressoPage()
        {
            InitializeComponent();

            DateTime oggi = DateTime.Today;
            // The default range is the whole current month: the 1st, then one month later minus
            // one day, which is the month's last day.
            datadal.Date = new DateTime(oggi.Year, oggi.Month, 1);
            datala.Date = datadal.Date.AddMonths(1).AddDays(-1);
            Items = new ObservableCollection<DocumentoIngresso>();
            this.Title = "Ripilogo documenti di ingresso";

            // The page is its own binding context, so the XAML binds directly to Items and the
            // total properties.
            this.BindingContext = this;

            datadal.DateSelected += this.Data_DateSelected;
            datala.DateSelected += this.Data_DateSelected;

            this.AddCommonToolbar();
        }


        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == print)
            {
                // The company's main contact from the "AZIENDA" setting is passed to the printer
                // service along with the current list.
                Contatto mioContatto = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").ContattoPrincipale; //Prendo la lista dei contatti della sede selezionata

                bool risposta = await DependencyService.Get<IStampa>().Stampa(
                    Items.ToList<Item>(),
                    $"Elenco fatture d'acquisto ({Title})",
                    $"Periodo dal {datadal.Date:d} al {datala.Date:d}",
                    mioContatto,
                    this.Parent as Page);
                mioContatto = null;
            }
            else if (sender == exporta)
            {
                StringBuilder sb = new StringBuilder();
                // Semicolon-separated CSV with 13 header columns; each row also ends with a
                // semicolon.
                sb.Append("Documento;Fornitore;Codice Fiscale;Partita IVA;Data;Numero;Imponibile;IVA;Totale;Pagato;Il;Assegno;Importo;\r\n");
                foreach (DocumentoIngresso doc in Items)
                {
                    // The type column reads "Nota credito" for credit notes, the enum name split
                    // into words for DDT and CLD, and "Fattura" for every other causale.
                    if (doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
                        sb.Append("Nota credito;");
                    else if (doc.Causale == CausaleDocumentoIngresso.DDTAcquisto || doc.Causale == CausaleDocumentoIngresso.CLDAcquisto)
                        sb.Append(doc.Causale.ToString().SplitCamelCase() + ";");
                    else
                        sb.Append("Fattura;");
                    sb.Append(doc.Fornitore.Nome + ";");
                    if (!string.IsNullOrEmpty(doc.Fornitore.CodiceFiscale))
                        sb.Append("'" + doc.Fornitore.CodiceFiscale + "';");
                    else
                        sb.Append(";");
                    if (!string.IsNullOrEmpty(doc.Fornitore.PartitaIVA))
                        sb.Append("'" + doc.Fornitore.PartitaIVA + "';");
                    else
                        sb.Append(";");
                    sb.Append($"{doc.Data.ToShortDateString()};'{doc.NumeroDocumento}';{doc.Imponibile};{doc.IVA};{doc.Totale};");
                    // Finds every payment that lists this document, but only the first one is
                    // written; with no payment the four payment columns are omitted and the row is
                    // shorter.
                    List<Pagamento> ps = AppManager.Pagamenti.Items.Where(o => o.Documenti.FirstOrDefault(a => a.IdDocumento == doc.Id)!=null).ToList();
                    if(ps.Count > 0)
                    {
                        sb.Append($"{ps[0].Metodo};{ps[0].Data.ToShortDateString()};{ps[0].NumeroAssegno};{ps[0].Importo};");
                    }
                    sb.Append("\r\n");
                    ps = null;
                }

                // Accented letters are swapped for plain ones before the text is handed to the
                // exporter.
                sb = sb.Replace('à', 'a');
                sb = sb.Replace('è', 'e');
                sb = sb.Replace('é', 'e');
                sb = sb.Replace('ò', 'o');
                sb = sb.Replace('ù', 'u');
                sb = sb.Replace('û', 'u');
                await DependencyService.Get<IFileExporter>().ExportCSVAsync(sb);
                sb = null;

            }
            else if (sender == aggiorna)
            {
                this.ReloadItems();
            }
            else if (sender == elettroniche)
            {
                List<eFattura> fatture = new List<eFattura>();
                foreach(DocumentoIngresso doc in Items)
                {
                    // Each listed document must have a matching electronic invoice; the first one
                    // missing sends an error through MessagingCenter and stops the whole export,
                    // so nothing is written.
                    eFattura fz = AppManager.FattureFModel.Items.FirstOrDefault(o => o.DocumentoIngresso.Id == doc.Id);
                    if (fz != null)
                        fatture.Add(fz);
                    else
                    {
                        MessagingCenter.Send(new Exception($"Fattura elettronica n. {doc.NumeroDocumento} di {doc.Fornitore.Nome} non trovata"), "Error");
                        return;
                    }
                    fz = null;
                }
                await DependencyService.Get<IEFatturaFileStore>().ExportAllAsync(fatture);
                fatture = null;
            }
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is DocumentoIngresso item)
            {
                // The full document is reloaded by id, and the editor receives a duplicate from
                // Duplica rather than the stored document.
                var doc = AppManager.DDTIngresso.GetItem(item.Id);
                if (doc != null)
                {
                    if (doc.IsServizio) //Servizio
                        await Navigation.PushAsync(new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(doc))).ConfigureAwait(true);
                    else //Prodotto
                        await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(doc))).ConfigureAwait(true);
                }
            }
            // Clearing the selection lets the same row be tapped again.
            ItemListView.SelectedItem = null;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            //Tolgo temporaneamente i gestori degli eventi per evitare riletture
            datadal.DateSelected -= this.Data_DateSelected;
            // With the handlers detached, setting both pickers below raises no reload of its own;
            // a single reload runs once both dates are set.
            datala.DateSelected -= this.Data_DateSelected;

            if (sender == oggi)
            {
                //Oggi
                datala.Date = DateTime.Today;
                datadal.Date = DateTime.Today;
            }
            else if (sender == mese)
            {
                //Mese att
                if (DateTime.Today.Month == 12)
                    datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
                else
                    datala.Date = (new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1)).AddDays(-1);
                datadal.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
            else if (sender == mesepre)
            {
                //Mese prec
                datala.Date = (new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)).AddDays(-1);
                // Previous month: the day before this month's 1st is last month's last day, and
                // the 1st minus one month is last month's 1st; in January both roll back into
                // December of the prior year.
                datadal.Date = (new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)).AddMonths(-1);
            }
            else if (sender == anno)
            {
                //Anno
                datala.Date = new DateTime(DateTime.Today.Year, 12, 31);
                datadal.Date = new DateTime(DateTime.Today.Year, 1, 1);
            }

            ReloadItems();
            //Reimposto i gestori degli eventi per in DateSelected
            datadal.DateSelected += this.Data_DateSelected;
            datala.DateSelected += this.Data_DateSelected;
        }

        private void Data_DateSelected(Object sender, DateChangedEventArgs e)
        {
            ReloadItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReloadItems();
        }
        
        public decimal Imponibile { get; set; }
        /// <summary>
        /// The totals are plain properties, so the UI only sees new values through the explicit
        /// OnPropertyChanged calls in ReloadItems.
        /// </summary>
        public decimal Cauzione { get; set; }
        public decimal IVA { get; set; }
        public decimal Totale { get; set; }
        private int _reloadVersion;

        public async void ReloadItems()
        {
            // Each call takes a new version; after every await a call whose version is no longer
            // current returns, so an older, slower query cannot add its results after a newer one.
            var versione = ++_reloadVersion;
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            List<string> condizioni = new List<string>();
            Items.Clear();
            // The CLD filter takes precedence over the DDT filter; with neither on, no causale
            // condition is sent.
            if (cld_solo.IsToggled)
            {
                condizioni.Add($"Causale = '{CausaleDocumentoIngresso.CLDAcquisto}'");
            }
            else if (ddt_solo.IsToggled)
            {
                condizioni.Add($"Causale = '{CausaleDocumentoIngresso.DDTAcquisto}'");
            }

            List<DocumentoIngresso> documenti = null;
            if (creazione.IsToggled)
            {
                // In creation-date mode the query window is widened by a month on each side, then
                // only documents created from datadal up to the end of datala's day are kept;
                // documents dated outside the widened window are never fetched.
                documenti = await AppManager.DDTIngresso.GetDirectList(datadal.Date.AddMonths(-1), datala.Date.AddMonths(1), condizioni.ToArray());
                if (versione != _reloadVersion) return;
                documenti.RemoveAll(o=> o.DataCreazione < datadal.Date || o.DataCreazione >= datala.Date.AddDays(1));
            }
            else
            {
                documenti = await AppManager.DDTIngresso.GetDirectList(datadal.Date, datala.Date, condizioni.ToArray());
                if (versione != _reloadVersion) return;
            }

            if (ddt_solo.IsToggled)
            {
                // The deferred purchase invoices are indexed by the enum's integer value; any DDT
                // referenced by one of them is dropped, leaving only DDTs not yet invoiced.
                var fattureDifferite = AppManager.DDTIngresso.ItemsFiltered[(int)CausaleDocumentoIngresso.FatturaDifferitaAcquisto];
                documenti.RemoveAll(o => fattureDifferite.FirstOrDefault(a => a.Riferiti.Contains(o.Id))!=null );
            }

            // Newest document date first.
            documenti = documenti.OrderByDescending(o => o.Data).ToList();
            
            
            Imponibile = 0;
            Cauzione = 0;
            IVA = 0;
            Totale = 0;

            foreach (DocumentoIngresso doc in documenti)
            {
                // Totals are summed from the accounting values, not from the Imponibile, IVA and
                // Totale written in the CSV.
                Imponibile += doc.ImponibileContabile;
                Cauzione += doc.CauzioneContabile;
                IVA += doc.IVAContabile;
                Totale += doc.TotaleContabile;
                Items.Add(doc);
            }
            OnPropertyChanged("Items");
            OnPropertyChanged("Imponibile");
            OnPropertyChanged("Cauzione");
            OnPropertyChanged("IVA");
            OnPropertyChanged("Totale");
            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;
        }

        private void creazione_Toggled(object sender, ToggledEventArgs e)
        {
            // If both CLD-only and DDT-only are on, DDT-only is switched off, then the list
            // reloads.
            if(ddt_solo.IsToggled && cld_solo.IsToggled)
            {
                ddt_solo.IsToggled = false;
            }
            ReloadItems();
        }

        private void ddt_Toggled(object sender, ToggledEventArgs e)
        {
            // In the same conflict this handler turns CLD-only off and starts no reload itself;
            // only the other branch reloads.
            if (ddt_solo.IsToggled && cld_solo.IsToggled)
            {
                cld_solo.IsToggled = false;
            }
            else
                ReloadItems();
        }
    }
}
