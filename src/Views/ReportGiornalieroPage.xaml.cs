/*
 * Shows a cash and payment summary for the date range picked in two date pickers, plus the unpaid
 * documents in that range. ReloadItems does all data work: it awaits payments, first-account
 * ledger entries and unpaid documents from AppManager, then writes currency-formatted totals into
 * labels. Shortcut buttons set both dates with the DateSelected handlers detached, then reload
 * once. Printing packs the label texts into a Contatto and passes them to the IStampa service. The
 * page is its own binding context, so XAML can bind the banknote counts and their computed total.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportGiornalieroPage : ContentPage
    {
        public ReportGiornalieroPage()
        {
            InitializeComponent();
            // Both dates are set before the handlers are attached, so these assignments trigger no
            // reload; OnAppearing loads the data instead.
            datadal.Date = DateTime.Today;
            datala.Date = DateTime.Today;
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;
            BindingContext = this;
            ((ContentPage)this).AddCommonToolbar();

        }

        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            ReloadItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ReloadItems();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {

            // Detaching stops each of the two date assignments below from starting its own reload;
            // the handlers are attached again after the single ReloadItems call.
            datadal.DateSelected -= Data_DateSelected;
            datala.DateSelected -= Data_DateSelected;
            if (sender == oggi)
            {
                datadal.Date = DateTime.Today;
                datala.Date = DateTime.Today;
            }
            else if (sender == ieri)
            {
                datala.Date = DateTime.Today.Date.AddDays(-1);
                datadal.Date = DateTime.Today.Date.AddDays(-1);
            }
            else if (sender == mese)
            {
                // The month end is found as the first day of the next month minus one day, e.g.
                // February 2024 gives 1 March 2024 minus one, so 29 February; December rolls into
                // January of the next year.
                if (DateTime.Today.Month < 12)
                {
                    datala.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month + 1, 1).AddDays(-1);
                }
                else
                {
                    datala.Date = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(-1);
                }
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

        /// <summary>
        /// This is async void, so callers don't wait for it and a thrown exception is not returned
        /// to them; the activity indicator stays visible until the final step.
        /// </summary>
        async void ReloadItems()
        {
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            var data_fine = datala.Date;
            var data_inizio = datadal.Date;

            var pagamenti = await AppManager.Pagamenti.GetDirectList(data_inizio, data_fine);
            // Receipts are split by document type; only rows flagged as incoming count here.
            var sum_cash_ddt = pagamenti.Where(o => o.IsIncasso && o.CausaleDocumenti == CausaleDocumenti.DDT).Sum(o => o.Importo);
            var sum_cash_fatt = pagamenti.Where(o => o.IsIncasso && o.CausaleDocumenti == CausaleDocumenti.Fattura).Sum(o => o.Importo);
            var sum_cash_ricev = pagamenti.Where(o => o.IsIncasso && o.CausaleDocumenti == CausaleDocumenti.RicevutaFiscale).Sum(o => o.Importo);
            var sum_cash_cld = 0m;
            if (AppManager.InCLoud) sum_cash_cld = pagamenti.Where(o => o.IsIncasso && o.CausaleDocumenti == CausaleDocumenti.CLD).Sum(o => o.Importo);

            var sum_assegni = pagamenti.Where(o => o.IsIncasso && o.Metodo == MetodiPagamento.Assegno).Sum(o => o.Importo);
            var sum_carta = pagamenti.Where(o => o.IsIncasso && o.Metodo == MetodiPagamento.CartaBancomat).Sum(o => o.Importo);
            var sum_bonifici = pagamenti.Where(o => o.IsIncasso && o.Metodo == MetodiPagamento.Bonifico).Sum(o => o.Importo);
            // In cloud mode the CLD figure is net: incoming CLD payments minus outgoing ones, plus
            // the CLD ledger net added below.
            if (AppManager.InCLoud) sum_cash_cld -= pagamenti.Where(o => !o.IsIncasso && o.CausaleDocumenti == CausaleDocumenti.CLD).Sum(o => o.Importo);
            // Outgoing cash payments, which are later subtracted from the cash figure and from the
            // total.
            var sum_pos = pagamenti.Where(o => !o.IsIncasso && o.Metodo == MetodiPagamento.Contanti).Sum(o => o.Importo);
            decimal cash_reale = 0;
            decimal sum_appweb_in = 0;
            // Ledger figures use only the first account in AppManager.Conti; with no accounts they
            // stay zero.
            if (AppManager.Conti.Items.Count > 0) 
            {
                var primanota = await AppManager.PrimaNota.GetDirectList(data_inizio, data_fine);
                sum_appweb_in = primanota.Where(a => a.IdConto == AppManager.Conti.Items[0].Id && !a.IsCld).Sum(o => o.Avere);
                cash_reale = primanota.Where(a => a.IdConto == AppManager.Conti.Items[0].Id && !a.IsCld).Sum(o => o.Dare);
                if (AppManager.InCLoud) sum_cash_cld += primanota.Where(a => a.IdConto == AppManager.Conti.Items[0].Id && a.IsCld).Sum(o => o.Avere - o.Dare);

            }
            // E.g. ledger Avere 500 and Dare 200 give an opening cash of 300.
            var sum_cassa_iniziale = (sum_appweb_in - cash_reale);

            // E.g. DDT 100, invoices 50, receipts 0, opening 300, CLD 0, outgoing cash 20 gives
            // 430.
            var sum_cash_totale = sum_cash_ddt + sum_cash_fatt + sum_cash_ricev + sum_cassa_iniziale  + sum_cash_cld - sum_pos;

            ddtlabel.Text = sum_cash_ddt.ToString("c");
            fatturelabel.Text = sum_cash_fatt.ToString("c");
            ricevutelabel.Text = sum_cash_ricev.ToString("c");
            cassalabel.Text = (cash_reale - sum_pos).ToString("c");
            bonificilabel.Text = sum_bonifici.ToString("c");
            assegnilabel.Text = sum_assegni.ToString("c");
            poslabel.Text = sum_carta.ToString("c");
            totalelabel.Text = sum_cash_totale.ToString("c");
            notalabel.Text=sum_appweb_in.ToString("c");
            // Cash on hand is the total minus card, cheque and bank transfer receipts, e.g. 430 −
            // 30 − 0 − 0 = 400.
            contantelabel.Text = (sum_cash_totale - sum_carta - sum_assegni -sum_bonifici) .ToString("c");

            // The CLD label and its caption are only made visible here; nothing on this page hides
            // them again.
            if (AppManager.InCLoud)
            {
                cldlabel.Text = sum_cash_cld.ToString("c");
                cldlabel.IsVisible = true;
                labelcld.IsVisible = true;

            }


            var non_pagati = await AppManager.DDTUscita.GetNonPagati(data_inizio, data_fine);
            NoteListView.ItemsSource = non_pagati;
            // The unpaid total sums the Dare field of each returned document.
            toto.Text = non_pagati.Sum(o=>o.Dare).ToString("c");

            indicatore.IsRunning = false;
            indicatore.IsVisible = indicatore.IsRunning;

        }

        private async void NoteListView_ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is DocumentoUscita ddt)
            {
                // Clearing the selection lets the same row fire the event again.
                NoteListView.SelectedItem = null;

            }
        }

        private async void print_Clicked(object sender, EventArgs e)
        {
            var c = new Contatto();
            // Contatto fields carry the label texts joined by semicolons, in a fixed order that
            // the print service receives as given.
            c.Cellulare = $"{ddtlabel.Text};{fatturelabel.Text};{ricevutelabel.Text};{totalelabel.Text};{cassalabel.Text};{assegnilabel.Text}";
            c.EmailPersonale = $"{poslabel.Text};{toto.Text};{cldlabel.Text};{notalabel.Text};{contantelabel.Text};{bonificilabel.Text}";
            var somethingToPrint = NoteListView.ItemsSource as List<PrimaNotaItem>;

            await DependencyService.Get<IStampa>().Stampa(somethingToPrint.ToList<Item>(), $"Report Giornaliero {""}", $"Periodo dal {datadal.Date:d} al {datala.Date:d}", c, this.Parent as Page);
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        void box_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
           
            // TaglioTotale is computed and the Taglio setters raise no notification, so the
            // total's change is raised here whenever an input box changes.
            OnPropertyChanged(nameof(TaglioTotale));
        }
        public int Taglio5 { get; set; }
        public int Taglio10 { get; set; }
        public int Taglio20 { get; set; }
        public int Taglio50 { get; set; }
        public int Taglio100 { get; set; }
        public int Taglio200 { get; set; }

        /// <summary>
        /// Each count is multiplied by its note value and formatted as currency for the current
        /// culture, e.g. two 5s and one 20 give 30.
        /// </summary>
        public string TaglioTotale => ((Taglio5 * 5d)+(Taglio10 * 10d)+ (Taglio20 * 20d) + (Taglio50*50d) + (Taglio100*100d) + (Taglio200 * 200d)).ToString("c");
    }

}
