using FatturaElettronica.Extensions;
using FatturaElettronica.Ordinaria;
using FatturaElettronica.Ordinaria.BodyElements;
using MelleZo.ConsoleHost;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using MelleZo.Models.Utility;
using MelleZo.Services;
using MelleZo.Util;
using MelleZo.Views;
using MelleZo.Views.eFatture;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MelleZo.Tests
{
    [Collection("App")]
    public class RiepilogoIvaTests
    {
        static readonly FileStandIn File_ = new FileStandIn(Path.Combine(Path.GetTempPath(), "mellezo-files-" + Guid.NewGuid().ToString("N")));

        static T Aggiungi<T>(ViewModels.ItemsViewModel<T> store, T item) where T : Item
        {
            item.Id ??= Guid.NewGuid().ToString();
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        // l'hub del menu "Riepilogo IVA", aperto come lo apre il menu
        static (TabbedPage, NavigationPage) Hub()
        {
            AppManager.Postazione = TipoPostazione.Amministrativa;
            var app = new App();
            Ui.Until(() => app.MainPage is NavigationPage);
            Ui.Until(() => AppManager.DDTUscita.LoadComplete && AppManager.DDTIngresso.LoadComplete && AppManager.Pagamenti.LoadComplete && AppManager.FattureProForma.LoadComplete
                && AppManager.FattureCModel.LoadComplete && AppManager.FattureFModel.LoadComplete && AppManager.Impostazioni.LoadComplete && AppManager.Fornitori.LoadComplete);
            DependencyService.RegisterSingleton<IFileExporter>(File_);
            DependencyService.RegisterSingleton<IEFatturaFileStore>(File_);
            var hub = new RiepilogoIvaTabbedPage();
            var nav = new NavigationPage(hub);
            nav.SendAppearing();
            return (hub, nav);
        }

        // la scheda i, mostrata, sul periodo dal-al (una lettura alla volta: ogni data cambiata rilegge)
        static T Scheda<T>(TabbedPage hub, int i, DateTime dal, DateTime al) where T : Page
        {
            var page = Assert.IsType<T>(hub.Children[i]);
            hub.CurrentPage = page;
            var indicatore = page.FindByName<ActivityIndicator>("indicatore");
            Ui.Until(() => !indicatore.IsRunning);
            page.FindByName<DatePicker>("datadal").SendDate(dal);
            Ui.Until(() => !indicatore.IsRunning);
            page.FindByName<DatePicker>("datala").SendDate(al);
            Ui.Until(() => !indicatore.IsRunning);
            return page;
        }

        // fattura di servizi al cliente: un servizio per aliquota (imponibile, percentuale)
        static DocumentoUscita Fattura(DateTime data, int numero, Cliente cliente, params (decimal imponibile, decimal iva)[] righe)
        {
            var doc = new DocumentoUscita { Id = Guid.NewGuid().ToString(), Causale = CausaleDocumentoUscita.Fattura, Numero = numero, Data = data, Cliente = cliente, IsServizio = true };
            foreach (var r in righe)
                doc.Servizi.Add(new Servizio { Descrizione = $"Consulenza {r.iva}%", Quanto = 1, Prezzo = r.imponibile, CodiceIVA = new CodiceIVA { Codice = r.iva.ToString(), PercentualeIVA = r.iva } });
            return doc;
        }

        static string[] RigaCsv(string numero) => File.ReadAllLines(File_.UltimoFile).Single(l => l.Contains($";'{numero}';")).Split(';');

        [Fact]
        public void Il_riepilogo_IVA_del_periodo_da_le_righe_per_aliquota_e_i_riepiloghi_si_esportano_in_CSV()
        {
            Ui.Start();
            var (hub, nav) = Hub();
            DateTime dal = new DateTime(2015, 3, 1), al = new DateTime(2015, 3, 31);
            var cliente = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Bar Centrale", PartitaIVA = "01234567890" };
            var f22 = Aggiungi(AppManager.DDTUscita, Fattura(new DateTime(2015, 3, 10), 1, cliente, (100m, 22m)));
            Aggiungi(AppManager.DDTUscita, Fattura(new DateTime(2015, 3, 11), 2, cliente, (50m, 10m)));
            Aggiungi(AppManager.DDTUscita, new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Numero = 3, Data = new DateTime(2015, 3, 11), Cliente = cliente });
            var incasso = new Pagamento { Data = new DateTime(2015, 3, 12), Importo = 122, Metodo = MetodiPagamento.Contanti, IsIncasso = true };
            incasso.Documenti.Add(new PagamentoDocumento { IdDocumento = f22.Id, ImportoDovuto = 122 });
            Aggiungi(AppManager.Pagamenti, incasso);

            // IVA delle vendite del periodo, giorno per giorno, per aliquota (il DDT non conta)
            var riepilogo = Scheda<RiepilogoIvaPage>(hub, 0, dal, al);
            var righe = riepilogo.Items.OrderBy(g => g.Data).Select(g => g.Select(r => (r.Percentuale, r.Imponibile, r.IVA)).Single());
            Assert.Equal(new[] { (22m, 100m, 22m), (10m, 50m, 5m) }, righe);
            Assert.Equal((150m, 27m, 177m), (riepilogo.Imponibile, riepilogo.IVA, riepilogo.Totale));

            // riepilogo delle vendite: le due fatture, in CSV con l'incasso della prima
            var vendite = Scheda<ExportDocPage>(hub, 1, dal, al);
            Assert.Equal(2, vendite.Items.Count);
            vendite.ToolbarItems.First(t => t.Text == "Esporta CSV").Activate();
            Ui.Until(() => File_.UltimoFile?.EndsWith(".csv") == true);
            Assert.Equal(3, File.ReadAllLines(File_.UltimoFile).Length);
            var riga = RigaCsv("1/2015");
            Assert.Equal(("Fattura", "Bar Centrale", "'01234567890'", "Contanti"), (riga[0], riga[1], riga[3], riga[9]));
            Assert.Equal(new[] { 100m, 22m, 122m, 122m }, new[] { riga[6], riga[7], riga[8], riga[12] }.Select(decimal.Parse));

            // riepilogo degli acquisti, in CSV
            var acquisto = new DocumentoIngresso { Causale = CausaleDocumentoIngresso.FatturaAcquisto, Numero = 40, Data = new DateTime(2015, 3, 20), Fornitore = new Fornitore { Nome = "Imballaggi Srl" }, IsServizio = true };
            acquisto.Servizi.Add(new Servizio { Descrizione = "Cassette", Quanto = 10, Prezzo = 3, CodiceIVA = new CodiceIVA { Codice = "22", PercentualeIVA = 22 } });
            Aggiungi(AppManager.DDTIngresso, acquisto);
            var acquisti = Scheda<ExportDocIngressoPage>(hub, 2, dal, al);
            Assert.Equal(36.6m, acquisti.Totale);
            string prima = File_.UltimoFile;
            acquisti.ToolbarItems.First(t => t.Text == "Esporta").Activate();
            Ui.Until(() => File_.UltimoFile != prima);
            riga = RigaCsv("40/2015");
            Assert.Equal(("Fattura", "Imballaggi Srl"), (riga[0], riga[1]));
            Assert.Equal(new[] { 30m, 6.6m, 36.6m }, new[] { riga[6], riga[7], riga[8] }.Select(decimal.Parse));
        }
    }
}
