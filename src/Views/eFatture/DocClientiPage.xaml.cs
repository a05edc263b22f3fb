using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NovaEFatture;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using MelleZo.Services;
using MelleZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.eFatture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocClientiPage : ContentPage
    {
        eFattureClientiModel viewModel;
        private bool _selection;
        private CausaleDocumentoUscita _causale;
        private bool _isservizio;
        private static bool ordina;
        static bool incorso = false;

        public DocClientiPage()
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.FattureCModel;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = false;
        }
        public DocClientiPage(bool selection = false)
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.FattureCModel;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            MelleZo.Models.eFatture.eFattura item = args.SelectedItem as MelleZo.Models.eFatture.eFattura;
            if (_selection)
            {
                if (item == null)
                    return;

                if (item.DocumentoUscitaInviato != null) AppManager.FattureCModel.LastUsedItem = item.DocumentoUscitaInviato;
                else AppManager.FattureCModel.LastUsedItem = item.DocumentoUscita;

                AppManager.FilterRegistroView = item.IdCliente;
                await Shell.Current.GoToAsync("//RegistroEFatture");
                // Manually deselect item.
                ItemsListView.SelectedItem = null;
            }
            else
            {
                if (item == null)
                    return;

                var otherPage = new NewDocServiziUscitaPage(AppManager.DDTUscita.Duplica(item.DocumentoUscitaInviato ?? item.DocumentoUscita), true);
#if false // righe di un'altra versione: Model, Notifica, DataAccess, ModalitaPagamentoPredefinita non esistono qui
                if (item.Cliente.ModalitaPagamentoPredefinita != null)
                {
                    var tp = await DataAccess.GetTipoPagamentoCliente(item.Cliente.Id);
                    otherPage.Model.Pagamento = tp;
                    otherPage.Model.Pagamento.AggiornaSospeso(item.Totale, item.Totale - item.Imposta);
                }
                else
                {
                    otherPage.Model.Pagamento.Importo = item.Totale;
                    otherPage.Model.Pagamento.AggiornaSospeso(item.Totale, item.Totale - item.Imposta);
                }
                otherPage.Notifica = true;
#endif
                MelleZo.Models.Documenti.DocumentoUscita lafatt = new MelleZo.Models.Documenti.DocumentoUscita();
                if (item.DocumentoUscitaInviato != null)
                    lafatt = item.DocumentoUscitaInviato;
                else
                {
                    if (item.DocumentoUscita != null)
                        lafatt = item.DocumentoUscita;
                }
                var stampaItem = new ToolbarItem { IconImageSource = "icons8_memo.png" };
                stampaItem.Clicked += async (sen, oo) =>
                {
                    Contatto stampantePredef = null;
                    if (lafatt.Cliente?.Contatti.Count > 0)
                        stampantePredef = lafatt.Cliente.Contatti[0];
                    await DependencyService.Get<IStampa>().Stampa(lafatt, stampantePredef, otherPage);
                };
                otherPage.ToolbarItems.Add(stampaItem);
#if false // la pagina è una ContentPage: nessuna scheda di riepilogo (Children) in questa versione
                ((NewDocRiepilogoUSPage)otherPage.Children[3]).Documento = lafatt;
#endif

                await Navigation.PushAsync(otherPage);
                // Manually deselect item.
                ItemsListView.SelectedItem = null;

            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.IsBusy) return;
            await viewModel.AggiornaListaLocale(true);
            if (!ordina)
            {
                ordina = true;
                viewModel.Sort();
            }
            SearchBar_TextChanged(null, null);
        }
        void Filter()
        {
            string fi = searchbar1.Text.ToLower();
            var status = viewModel.Items.Where(o => (o.DocText ?? "").ToLower().Contains(fi) || (o.DocDescription ?? "").ToLower().Contains(fi));
            ItemsListView.ItemsSource = status;
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            if (incorso) return;
            incorso = true;
            var button = sender as Button;
            var pp = button.BindingContext as MelleZo.Models.eFatture.eFattura;
            if (pp != null)
            {
                await InviaFatturaElettronica(pp);
                pp.Scartato = false;
                incorso = false;
            }
        }

        async Task InviaFatturaElettronica(MelleZo.Models.eFatture.eFattura efat)
        {
            try
            {
                if (efat.Documento == null || efat.DaInviare)
                {
                    DocumentoUscita lafatt;
                    lafatt = efat.DocumentoUscita;
                    if (lafatt != null)
                    {
                        try
                        {
                            var nextNumeroFE = await AppManager.FattureCModel.CreaNextId(DateTime.Today.Year);

                            DocumentoUscita nf = AppManager.FattureProForma.Duplica(lafatt);

                            if (efat.DocumentoUscitaInviato == null)
                            {
                                nf.Nuovo = true;
                                nf.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(nf.Causale, DateTime.Today.Year);

                                nf.Data = DateTime.Now;
                            }
                            else
                            {
                                nf.Data = efat.DocumentoUscitaInviato.Data;
                                nf.Numero = efat.DocumentoUscitaInviato.Numero;
                            }

                            efat.Numero = nf.Numero;
                            efat.Data = nf.Data;

                            var docew = AppManager.CreaFatturaElettronica(nf, nextNumeroFE.NumCode.ToString().PadLeft(5, '0'));

                            //controllo quicklook
                            var faww = new FatturaElettronica.Validators.FatturaOrdinariaValidator();
                            var controllo = faww.Validate(docew);
                            if (!controllo.IsValid)
                            {
                                var errrs = new StringBuilder();
                                foreach (var ee in controllo.Errors)
                                {
                                    errrs.Append($"\r\nErrore in: {ee.PropertyName}\r\nValore: {ee.AttemptedValue}\r\n{ee.ErrorMessage}\r\n");
                                }

                                await DisplayAlert("Fattura Non Conforme!", errrs.ToString(), "OK");
                                return;
                            }

                            efat.Documento = docew;

                            AppManager.DDTUscita.SalvaDocumentoBW(nf);

                            Pagamento mioPagamento = null;
                            if (nf.NonSaldata() && nf.Causale != CausaleDocumentoUscita.NotaCredito)
                            {
                                var defaultconto = AppManager.Conti.Items.Count > 0 ? AppManager.Conti.Items[0].Id : null;
                                mioPagamento = new Pagamento()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    InSospeso = true,
                                    Fornitore = nf.Cliente,
                                    Causale = $"Incasso {nf.Causale.ToString().SplitCamelCase()}",
                                    CausaleDocumenti = CausaleDocumenti.Fattura,
                                    Data = nf.Data,
                                    IdConto = defaultconto,
                                    IsIncasso = true,
                                    Metodo = MetodiPagamento.Contanti,
                                };
                                mioPagamento.Documenti.Add(new PagamentoDocumento() { IdDocumento = nf.Id, IdFornitore = mioPagamento.Fornitore.Id, StringDocumento = nf.RiferimentoString, ImportoDovuto = nf.Totale });
                                mioPagamento.Importo = mioPagamento.Documenti[0].ImportoDovuto;
                            }
                            var thelist = new List<SDI_Documento>();
                            thelist.Add(new SDI_Documento() { Documento = efat.Documento, UidCode = Guid.Parse(efat.Id), NomeFile = $"{efat.Documento.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.GetIdIVA()}_{efat.Documento.FatturaElettronicaHeader.DatiTrasmissione.ProgressivoInvio}.xml" });

                            var minviato = await Manager.InviaFattureClientiNuove(thelist);

                            if (minviato)
                            {
                                efat.Stato = "Inviata";
                                efat.DaInviare = false;

                                MessagingCenter.Send(efat, "EditeFatturaC");
                                if (mioPagamento != null) await Navigation.PushAsync(new NewPagamentoPage(mioPagamento));
                            }
                        }
                        catch (Exception ex)
                        {
                            MessagingCenter.Send(ex, "Error");
                        }
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }


        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            var pp = (button.BindingContext as MelleZo.Models.eFatture.eFattura)?.DocumentoUscitaInviato;
            if (pp != null)
            {
                bool answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (answer)
                {
                    AppManager.DDTUscita.EliminaDocumento(pp);
                }
            }
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                ItemsListView.ItemsSource = viewModel.Items;
            }
            else
            {
                Filter();
            }
        }

        async void Button_Clicked_2(object sender, EventArgs e)
        {
            var button = sender as Button;
            var pp = button.BindingContext as MelleZo.Models.eFatture.eFattura;
            if (pp != null)
            {
                var lafatt = pp.DocumentoUscitaInviato;
                if (lafatt == null) lafatt = pp.DocumentoUscita;
                if (lafatt != null)
                {
                    var stampantePredef = new Contatto();
                    if (lafatt.Cliente.Contatti.Count > 0) stampantePredef = lafatt.Cliente.Contatti[0];
                    stampantePredef.Note = "elettronica";
                    await DependencyService.Get<IStampa>().Stampa(lafatt, stampantePredef, this);
                }
            }
        }

        async void Button_Clicked_3(object sender, EventArgs e)
        {
            var button = sender as Button;
            var pp = button.BindingContext as MelleZo.Models.eFatture.eFattura;
            if (pp != null)
            {
                MelleZo.Models.Documenti.DocumentoUscita nf;
                nf = pp.DocumentoUscitaInviato;
                if (nf == null) nf = pp.DocumentoUscita;

                if (pp.Documento == null || pp.DaInviare)
                {
                    var nextStato = await AppManager.FattureCModel.CreaNextId(DateTime.Today.Year);

                    pp.Documento = AppManager.CreaFatturaElettronica(nf, nextStato.NumCode.ToString().PadLeft(5, '0'));
                    //controllo quicklook
                    var faww = new FatturaElettronica.Validators.FatturaOrdinariaValidator();
                    var controllo = faww.Validate(pp.Documento);
                    if (!controllo.IsValid)
                    {
                        var errrs = new StringBuilder();
                        foreach (var ee in controllo.Errors)
                        {
                            errrs.Append($"\r\nErrore in: {ee.PropertyName}\r\nValore: {ee.AttemptedValue}\r\n{ee.ErrorMessage}\r\n");
                        }

                        bool vedi = await DisplayAlert("Fattura Non Conforme!", errrs.ToString(), "Esporta comunque", "Annullla");
                        if (!vedi) return;
                    }
                }

                pp.NomeFile = $"{pp.Documento.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.GetIdIVA()}_{pp.Documento.FatturaElettronicaHeader.DatiTrasmissione.ProgressivoInvio}.xml";

                await DependencyService.Get<IEFatturaFileStore>().ExportAsync(pp.Documento, pp.NomeFile);
            }
        }
    }
}
