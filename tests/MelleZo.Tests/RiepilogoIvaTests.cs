/*
 * Drives the administrative "Riepilogo IVA" tabbed hub end to end through its pages, with the real
 * app stores and the e-invoice service adapter behind it. Each test starts the app, opens the hub
 * with Hub, seeds documents through Aggiungi or the stores, then selects a tab and drives its date
 * pickers, toolbar items and row buttons. Exported and imported files all go through the shared
 * File_ folder, and CSV rows are read back with RigaCsv. The tests share static AppManager state
 * and File_, so they rely on the xUnit collection to run one at a time.
 */
using FatturaElettronica.Extensions;
using FatturaElettronica.Ordinaria;
using FatturaElettronica.Ordinaria.BodyElements;
using MelleZo.ConsoleHost;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using MelleZo.Models.Utility;
using MelleZo.Persist;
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
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters because every test
    /// here mutates the static AppManager stores, the settings and the dialog handler.
    /// </summary>
    [Collection("App")]
    public class RiepilogoIvaTests
    {
        /// <summary>
        /// One temporary folder per test run, named with a GUID in "N" format (32 hex digits, no
        /// hyphens), shared by all tests in the class. Its UltimoFile is what the tests poll to
        /// detect that an export has been written.
        /// </summary>
        static readonly FileStandIn File_ = new FileStandIn(Path.Combine(Path.GetTempPath(), "mellezo-files-" + Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Adds an item the way the app does, through a MessagingCenter "Add" message routed by the
        /// store's SubscribeString, and waits until the store can return it by Id. The same
        /// instance is returned so callers can link to it, as the payment does with f22.Id.
        /// </summary>
        static T Aggiungi<T>(ViewModels.ItemsViewModel<T> store, T item) where T : Item
        {
            // Messages are matched by Id in GetItem, so an item without one gets a fresh GUID; an
            // Id already set is kept.
            item.Id ??= Guid.NewGuid().ToString();
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        // l'hub del menu "Riepilogo IVA", aperto come lo apre il menu
        static (TabbedPage, NavigationPage) Hub()
        {
            // The workstation type is set before the app starts; only then do all the listed
            // stores get loaded, and the wait covers every store the hub's tabs read from.
            AppManager.Postazione = TipoPostazione.Amministrativa;
            StoreTests.AvviaApp();
            Ui.Until(() => AppManager.DDTUscita.LoadComplete && AppManager.DDTIngresso.LoadComplete && AppManager.Pagamenti.LoadComplete && AppManager.FattureProForma.LoadComplete
                && AppManager.FattureCModel.LoadComplete && AppManager.FattureFModel.LoadComplete && AppManager.Impostazioni.LoadComplete && AppManager.Fornitori.LoadComplete);
            // Both the exporter and the e-invoice file store resolve to the same object, so an XML
            // written by Esporta sits in the folder that Importa reads.
            DependencyService.RegisterSingleton<IFileExporter>(File_);
            DependencyService.RegisterSingleton<IEFatturaFileStore>(File_);
            var hub = new RiepilogoIvaTabbedPage();
            var nav = new NavigationPage(hub);
            // Sends Appearing through the navigation page so the hub's tabs start loading as they
            // would when opened from the menu.
            nav.SendAppearing();
            return (hub, nav);
        }

        // la scheda i, mostrata, sul periodo dal-al (una lettura alla volta: ogni data cambiata rilegge)
        static T Scheda<T>(TabbedPage hub, int i, DateTime dal, DateTime al) where T : Page
        {
            // Fails at once if tab i is not of type T, so a reordering of the hub's children shows
            // up as a type mismatch instead of a wrong assertion later.
            var page = Assert.IsType<T>(hub.Children[i]);
            hub.CurrentPage = page;
            var indicatore = page.FindByName<ActivityIndicator>("indicatore");
            // Waiting before and after each date keeps the assertions on the reload for the final
            // dal–al pair; otherwise an earlier reload could still be filling Items.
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
            // Always a service invoice with one Servizio per (imponibile, iva) pair, Quanto 1, so
            // each line's taxable amount is its price. The VAT code is the rate as text, e.g. 22m
            // gives Codice "22".
            var doc = new DocumentoUscita { Id = Guid.NewGuid().ToString(), Causale = CausaleDocumentoUscita.Fattura, Numero = numero, Data = data, Cliente = cliente, IsServizio = true };
            foreach (var r in righe)
                doc.Servizi.Add(new Servizio { Descrizione = $"Consulenza {r.iva}%", Quanto = 1, Prezzo = r.imponibile, CodiceIVA = new CodiceIVA { Codice = r.iva.ToString(), PercentualeIVA = r.iva } });
            return doc;
        }

        /// <summary>
        /// Finds the one line of the latest exported file whose number field is quoted and
        /// surrounded by separators, e.g. ";'1/2015';", and splits it into fields. Single throws if
        /// the number is missing or repeated.
        /// </summary>
        static string[] RigaCsv(string numero) => File.ReadAllLines(File_.UltimoFile).Single(l => l.Contains($";'{numero}';")).Split(';');

        [Fact]
        public void Il_riepilogo_IVA_del_periodo_da_le_righe_per_aliquota_e_i_riepiloghi_si_esportano_in_CSV()
        {
            Ui.Start();
            var (hub, nav) = Hub();
            DateTime dal = new DateTime(2015, 3, 1), al = new DateTime(2015, 3, 31);
            var cliente = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Bar Centrale", PartitaIVA = "01234567890" };
            // Only f22 is kept: the cash payment below refers to it by Id, and its 122 is read
            // back in the sales CSV.
            var f22 = Aggiungi(AppManager.DDTUscita, Fattura(new DateTime(2015, 3, 10), 1, cliente, (100m, 22m)));
            Aggiungi(AppManager.DDTUscita, Fattura(new DateTime(2015, 3, 11), 2, cliente, (50m, 10m)));
            Aggiungi(AppManager.DDTUscita, new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Numero = 3, Data = new DateTime(2015, 3, 11), Cliente = cliente });
            var incasso = new Pagamento { Data = new DateTime(2015, 3, 12), Importo = 122, Metodo = MetodiPagamento.Contanti, IsIncasso = true };
            incasso.Documenti.Add(new PagamentoDocumento { IdDocumento = f22.Id, ImportoDovuto = 122 });
            Aggiungi(AppManager.Pagamenti, incasso);

            // IVA delle vendite del periodo, giorno per giorno, per aliquota (il DDT non conta)
            var riepilogo = Scheda<RiepilogoIvaPage>(hub, 0, dal, al);
            // Groups are ordered by date, and each must hold exactly one row: 100 at 22% gives 22
            // of VAT, 50 at 10% gives 5. The DDT adds no group.
            var righe = riepilogo.Items.OrderBy(g => g.Data).Select(g => g.Select(r => (r.Percentuale, r.Imponibile, r.IVA)).Single());
            Assert.Equal(new[] { (22m, 100m, 22m), (10m, 50m, 5m) }, righe);
            // Totals sum the rows: 100 + 50 = 150 taxable, 22 + 5 = 27 VAT, 150 + 27 = 177.
            Assert.Equal((150m, 27m, 177m), (riepilogo.Imponibile, riepilogo.IVA, riepilogo.Totale));
            // "Anno": il periodo diventa l'anno in corso e il riepilogo si rilegge
            Ui.Bottone(riepilogo, "Anno").SendClicked();
            Ui.Until(() => !riepilogo.FindByName<ActivityIndicator>("indicatore").IsRunning);
            Assert.DoesNotContain(riepilogo.Items, g => g.Data.Year == 2015);

            // riepilogo delle vendite: le due fatture e una ricevuta, in CSV con l'incasso della prima
            Aggiungi(AppManager.DDTUscita, new DocumentoUscita { Causale = CausaleDocumentoUscita.Ricevuta, Numero = 4, Data = new DateTime(2015, 3, 12), Cliente = cliente });
            var vendite = Scheda<ExportDocPage>(hub, 1, dal, al);
            // The two invoices plus the receipt; the DDT is not listed.
            Assert.Equal(3, vendite.Items.Count);
            vendite.ToolbarItems.First(t => t.Text == "Esporta CSV").Activate();
            Ui.Until(() => File_.UltimoFile?.EndsWith(".csv") == true);
            // Four lines for three documents, one more than the document count.
            Assert.Equal(4, File.ReadAllLines(File_.UltimoFile).Length);
            var riga = RigaCsv("1/2015");
            // Field 3 keeps the VAT number wrapped in single quotes as written in the file.
            Assert.Equal(("Fattura", "Bar Centrale", "'01234567890'", "Contanti"), (riga[0], riga[1], riga[3], riga[9]));
            // Fields 6–8 are taxable, VAT and total of invoice 1; field 12 is the 122 collected by
            // the linked payment.
            Assert.Equal(new[] { 100m, 22m, 122m, 122m }, new[] { riga[6], riga[7], riga[8], riga[12] }.Select(decimal.Parse));
            Assert.Equal("Ricevuta", RigaCsv("4/2015")[0]);

            // riepilogo degli acquisti, in CSV
            var acquisto = new DocumentoIngresso { Causale = CausaleDocumentoIngresso.FatturaAcquisto, Numero = 40, Data = new DateTime(2015, 3, 20), Fornitore = new Fornitore { Nome = "Imballaggi Srl" }, IsServizio = true };
            acquisto.Servizi.Add(new Servizio { Descrizione = "Cassette", Quanto = 10, Prezzo = 3, CodiceIVA = new CodiceIVA { Codice = "22", PercentualeIVA = 22 } });
            Aggiungi(AppManager.DDTIngresso, acquisto);
            var acquisti = Scheda<ExportDocIngressoPage>(hub, 2, dal, al);
            // Ten units at 3 give 30 taxable; 22% of it is 6.6, so the total is 36.6.
            Assert.Equal(36.6m, acquisti.Totale);
            // The previous file name is kept so the wait below ends only when the export writes a
            // different file.
            string prima = File_.UltimoFile;
            acquisti.ToolbarItems.First(t => t.Text == "Esporta").Activate();
            Ui.Until(() => File_.UltimoFile != prima);
            riga = RigaCsv("40/2015");
            Assert.Equal(("Fattura", "Imballaggi Srl"), (riga[0], riga[1]));
            Assert.Equal(new[] { 30m, 6.6m, 36.6m }, new[] { riga[6], riga[7], riga[8] }.Select(decimal.Parse));
            // un DDT di acquisto si esporta come tale
            Aggiungi(AppManager.DDTIngresso, new DocumentoIngresso { Causale = CausaleDocumentoIngresso.DDTAcquisto, Numero = 41, Data = new DateTime(2015, 3, 21), Fornitore = acquisto.Fornitore });
            // The page does not see the new DDT until Aggiorna reloads it, after which the period
            // holds the invoice and the DDT.
            acquisti.ToolbarItems.First(t => t.Text == "Aggiorna").Activate();
            Ui.Until(() => acquisti.Items.Count == 2);
            prima = File_.UltimoFile;
            acquisti.ToolbarItems.First(t => t.Text == "Esporta").Activate();
            Ui.Until(() => File_.UltimoFile != prima);
            Assert.Equal("DDT Acquisto", RigaCsv("41/2015")[0]);
        }

        /// <summary>
        /// Waits until some item of type T matches, then returns the first match; items of other
        /// types in the list are skipped.
        /// </summary>
        static T Riga<T>(ListView lista, Func<T, bool> quale) where T : class
        {
            Ui.Until(() => lista.Items.OfType<T>().Any(quale));
            return lista.Items.OfType<T>().First(quale);
        }

        /// <summary>
        /// Assumes Rows are in the same order as Items and that the row object is the very instance
        /// held in Items, since it is located with IndexOf.
        /// </summary>
        static Button Tasto(ListView lista, object riga, string testo) =>
            lista.Rows[lista.Items.ToList().IndexOf(riga)].Descendants().OfType<Button>().First(b => b.Text == testo);

        [Fact]
        public void La_fattura_elettronica_del_cliente_si_crea_dal_documento_si_esporta_e_si_reimporta_con_gli_stessi_totali()
        {
            Ui.Start();
            var (hub, nav) = Hub();
            var azienda = new Fornitore { Nome = "Ortofrutta MelleZo Srl", PartitaIVA = "IT09876543210", Indirizzo = "Via dei Mercati 3", CAP = "35100", Citta = "Padova", Provincia = "PD" };
            // The company settings supply the seller of the e-invoice; the wait makes sure they
            // are readable before the invoice is built.
            AppManager.Impostazioni.SalvaImpostazione("AZIENDA", azienda);
            Ui.Until(() => AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").Nome == azienda.Nome);
            var cliente = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Hotel Laguna", PartitaIVA = "04567890123" };
            // Two services: 200 at 22% and 100 at 10%, so 300 taxable, 44 + 10 = 54 VAT, 354
            // total.
            var doc = Fattura(new DateTime(2016, 5, 4), 5, cliente, (200m, 22m), (100m, 10m));
            AppManager.FattureProForma.SalvaDocumentoBW(doc);

            // la fattura del documento è nella lista, da inviare; Esporta crea la FatturaPA e la scrive
            var clienti = Assert.IsType<DocClientiPage>(hub.Children[3]);
            hub.CurrentPage = clienti;
            var lista = clienti.FindByName<ListView>("ItemsListView");
            // The eFattura entry is matched through IdFatturaAssociata to the proforma just saved.
            var efat = Riga<eFattura>(lista, o => o.IdFatturaAssociata == doc.Id && o.DocumentoUscita != null);
            Assert.Equal("Da Inviare", efat.Stato);
            Tasto(lista, efat, "Esporta").SendClicked();
            Ui.Until(() => File_.UltimoFile?.EndsWith(".xml") == true);
            Assert.Equal(efat.NomeFile, Path.GetFileName(File_.UltimoFile));
            // The exported file name begins with the company VAT number from the settings.
            Assert.StartsWith("IT09876543210_", efat.NomeFile);
            Assert.Contains("<p:FatturaElettronica", File.ReadAllText(File_.UltimoFile));

            // inviata al servizio delle fatture elettroniche (lo stand-in sul server): la fattura emessa, da incassare, e il suo stato
            Tasto(lista, efat, "Invia").SendClicked();
            Ui.Until(() => nav.CurrentPage is NewPagamentoPage);
            // Sending opens a payment for the full invoice total, 354.
            Assert.Equal(354m, ((NewPagamentoPage)nav.CurrentPage).Item.Importo);
            // Reads the service-side list named after the company VAT number, filtered on the
            // eFattura Id.
            var inviate = Ui.Wait(NovaEFatture.Manager.RestAdapter.ReadListAsync(new PersistUnit { Name = "SDI_Documents_IT09876543210" }, $"IdDocumento = '{efat.Id}'"));
            // The client's VAT number is stored with the "IT" prefix, and the document type is
            // TD01.
            Assert.Equal(("IT04567890123", "TD01"), inviate.Select(o => (o.FieldsValue["CodiceIVACliente"].ToString(), o.FieldsValue["TipoDocumento"].ToString())).Single());
            nav.PopAsync(); // la lista si rilegge dal server
            Ui.Until(() => AppManager.FattureCModel.LoadComplete);
            // After the reload the row is a new instance, so it is fetched again by Id together
            // with its sent document.
            efat = Riga<eFattura>(lista, o => o.Id == efat.Id && o.DocumentoUscitaInviato != null);
            Assert.Equal(("Inviata", false), (efat.Stato, efat.DaInviare));

            // Elimina sulla riga toglie la fattura emessa; resta la proforma da inviare
            Dialogs.Handler = r => System.Threading.Tasks.Task.FromResult(r.Accept);
            try { Tasto(lista, efat, "Elimina").SendClicked(); }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            // The issued document must be gone from the sales store, while the eFattura keeps its
            // proforma and loses only the sent document.
            Ui.Until(() => !Ui.Wait(AppManager.DDTUscita.DataStore.GetItemsAsyncDirect(null)).Any(o => o.Id == doc.Id) && efat.DocumentoUscitaInviato == null && efat.DocumentoUscita != null);

            // il file esportato si reimporta con gli stessi totali
            var fornitori = Assert.IsType<DocFornitoriPage>(hub.Children[4]);
            hub.CurrentPage = fornitori;
            fornitori.ToolbarItems.First(t => t.Text == "Importa").Activate();
            // The import reads the XML exported above from the shared folder, matched by file
            // name.
            var letta = Riga<eFattura>(fornitori.FindByName<ListView>("ItemsListView"), o => o.NomeFile == efat.NomeFile);
            Assert.Equal((300m, 54m, 354m), (doc.Imponibile, doc.IVA, doc.Totale));
            Assert.Equal((doc.Imponibile, doc.IVA, doc.Totale), (letta.DocumentoIngresso.Imponibile, letta.DocumentoIngresso.IVA, letta.DocumentoIngresso.Totale));
            // The imported document's supplier is the company itself, since it issued the exported
            // file.
            Assert.Equal((azienda.Nome, 5, doc.Data), (letta.DocumentoIngresso.Fornitore.Nome, letta.DocumentoIngresso.Numero, letta.DocumentoIngresso.Data));
        }

        // la FatturaPA di un fornitore all'azienda: una riga di riepilogo al 22%
        static FatturaOrdinaria FatturaFornitore(string idCodice, string nome, string numero, DateTime data, decimal imponibile)
        {
            // One body with one 22% summary; the document total is imponibile × 1.22, e.g. 80
            // gives 17.6 tax and 97.6.
            var xml = new FatturaOrdinaria();
            xml.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA = new FatturaElettronica.Common.IdFiscaleIVA { IdPaese = "IT", IdCodice = idCodice };
            xml.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione = nome;
            var body = new FatturaElettronicaBody();
            body.DatiGenerali.DatiGeneraliDocumento = new DatiGeneraliDocumento { TipoDocumento = "TD01", Numero = numero, Data = data, ImportoTotaleDocumento = imponibile * 1.22m };
            body.DatiBeniServizi.DatiRiepilogo.Add(new DatiRiepilogo { AliquotaIVA = 22, ImponibileImporto = imponibile, Imposta = imponibile * 0.22m });
            xml.FatturaElettronicaBody.Add(body);
            return xml;
        }

        [Fact]
        public void La_fattura_del_fornitore_si_importa_e_si_accetta()
        {
            Ui.Start();
            var (hub, nav) = Hub();
            // The supplier is stored with the same VAT number as the XML's issuer, IT plus
            // idCodice, so the import can tie the invoice to this archived supplier.
            var fornitore = Aggiungi(AppManager.Fornitori, new Fornitore { Nome = "Cartiera Veneta", PartitaIVA = "IT01112223334" });

            // il file FatturaPA del fornitore
            FatturaFornitore("01112223334", "Cartiera Veneta", "77", new DateTime(2024, 2, 5), 80).WriteXml(Path.Combine(File_.Cartella, "IT01112223334_00077.xml"));

            // importata: del fornitore in archivio, da accettare
            var page = Assert.IsType<DocFornitoriPage>(hub.Children[4]);
            hub.CurrentPage = page;
            page.ToolbarItems.First(t => t.Text == "Importa").Activate();
            var ef = Riga<eFattura>(page.FindByName<ListView>("ItemsListView"), o => o.NomeFile == "IT01112223334_00077.xml");
            // The imported invoice awaits acceptance, points to the archived supplier's Id and
            // totals 80 × 1.22 = 97.6.
            Assert.Equal(("Da accettare", fornitore.Id, 97.6m), (ef.Stato, ef.DocumentoIngresso.Fornitore.Id, ef.DocumentoIngresso.Totale));

            // accettata
            Dialogs.Handler = r => System.Threading.Tasks.Task.FromResult(r.Choices.First(c => c == "Procedi"));
            Tasto(page.FindByName<ListView>("ItemsListView"), ef, "Accetta").SendClicked();
            // Checked on the store itself, not on the page, so the accepted state has been
            // persisted.
            Ui.Until(() => Ui.Wait(AppManager.FattureFModel.DataStore.GetItemsAsyncDirect(null)).Any(o => o.Id == ef.Id && o.Stato == "Accettata" && !o.DaAccettare));
            Dialogs.Handler = Dialogs.CancelAtOnce;
        }

        [Fact]
        public void La_fattura_del_fornitore_che_il_servizio_tiene_per_l_azienda_si_riceve_con_Aggiorna_e_Elimina_ne_toglie_il_documento()
        {
            Ui.Start();
            var (hub, nav) = Hub();
            AppManager.Impostazioni.SalvaImpostazione("AZIENDA", new Fornitore { Nome = "Ortofrutta MelleZo Srl", PartitaIVA = "IT09876543210" });
            Ui.Until(() => AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").PartitaIVA == "IT09876543210");

            // la fattura che lo SdI ha recapitato all'azienda, come la tiene il servizio delle fatture elettroniche
            var sdi = new NovaEFatture.SDI_Documento { Documento = FatturaFornitore("02223334445", "Vivai Euganei", "9", new DateTime(2025, 6, 3), 50), UidCode = Guid.NewGuid(), NomeFile = "IT02223334445_00009.xml" };
            // Stored under the company's VAT-named list with a CodiceIVACliente field, which is
            // what Aggiorna on the suppliers' tab reads.
            Ui.Wait(NovaEFatture.Manager.RestAdapter.SaveAsync(new PersistUnit
            {
                Name = "SDI_Documents_IT09876543210", Uid = sdi.UidCode, Status = PersistUnitStatus.New, Blob = Serializzatore<NovaEFatture.SDI_Documento>.Serializza(sdi, true),
                FieldsInfo = new System.Collections.Generic.List<PersistFieldInfo> { new PersistFieldInfo { Name = "CodiceIVACliente", Tipo = typeof(string) } },
                FieldsValue = new Hashtable { { "CodiceIVACliente", "IT09876543210" } }
            }));

            var page = Assert.IsType<DocFornitoriPage>(hub.Children[4]);
            hub.CurrentPage = page;
            page.ToolbarItems.First(t => t.Text == "Aggiorna").Activate();
            var lista = page.FindByName<ListView>("ItemsListView");
            // The eFattura takes its Id from the service document's UidCode.
            var ef = Riga<eFattura>(lista, o => o.Id == sdi.UidCode.ToString());
            // 50 taxable at 22% gives 11 of VAT and a 61 total.
            Assert.Equal(("Da accettare", "Vivai Euganei", 61m, "IT02223334445_00009.xml"), (ef.Stato, ef.DocumentoIngresso.Fornitore.Nome, ef.DocumentoIngresso.Totale, ef.NomeFile));

            // aperta e salvata è un documento di acquisto; Elimina sulla riga lo toglie
            lista.TapItem(ef);
            var doc = Assert.IsType<NewDocServiziIngressoPage>(nav.CurrentPage);
            doc.ToolbarItems.First(t => t.Text == "Salva").Activate();
            // Queries the purchase store directly, so the check does not depend on the page's
            // cached list.
            bool InArchivio() => Ui.Wait(AppManager.DDTIngresso.DataStore.GetItemsAsyncDirect(null)).Any(o => o.Id == ef.DocumentoIngresso.Id);
            // Saving returns to the hub and reloads the list; both are awaited before the row is
            // used.
            Ui.Until(() => InArchivio() && nav.CurrentPage == hub && AppManager.FattureFModel.LoadComplete);
            // Fetched again after the reload so Tasto finds the row's index among the current
            // Items.
            ef = Riga<eFattura>(lista, o => o.Id == ef.Id);
            Dialogs.Handler = r => System.Threading.Tasks.Task.FromResult(r.Accept);
            try { Tasto(lista, ef, "Elimina").SendClicked(); }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
            Ui.Until(() => !InArchivio());
        }
    }
}
