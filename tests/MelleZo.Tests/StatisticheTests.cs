using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.ViewModels;
using MelleZo.Views;
using MelleZo.Views.Documenti;
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace MelleZo.Tests
{
    // Pagine di statistica che nessun menu raggiunge: le regole dei membri d'archivio su cui contano
    [Collection("App")]
    public class StatisticheTests
    {
        static T Aggiungi<T>(ItemsViewModel<T> store, T item) where T : Item
        {
            item.Id = Guid.NewGuid().ToString();
            MessagingCenter.Send(item, "Add" + store.SubscribeString);
            Ui.Until(() => store.GetItem(item.Id) != null);
            return item;
        }

        static LottoOrdinato Riga(decimal netto, decimal prezzo, decimal costo) => new LottoOrdinato
        {
            Id = Guid.NewGuid().ToString(), Netto = netto, Prezzo = prezzo,
            Lotto = new Lotto { Id = Guid.NewGuid().ToString(), CodiceArticolo = "MEL", Costo = costo, CodiceIVA = new CodiceIVA { Codice = "10", PercentualeIVA = 10 } }
        };

        static DocumentoUscita Documento(Cliente cliente, CausaleDocumentoUscita causale, DateTime data, decimal prezzo, string sezionale = null)
        {
            var doc = new DocumentoUscita { Cliente = cliente, Causale = causale, Data = data, Numero = 1, SuffissoNumero = sezionale };
            doc.LottiOrdinati.Add(Riga(10, prezzo, 1));
            return Aggiungi(AppManager.DDTUscita, doc);
        }

        static void Pesata(Cliente cliente, DateTime data, decimal prezzo, string iddocumento = null)
        {
            var pesata = new Pesata { IdCliente = cliente.Id, Causale = CausalePesata.Vendita, Attivo = true, Data = data, IdDocumento = iddocumento };
            pesata.Lotti.Add(Riga(2, prezzo, 1));
            Aggiungi(AppManager.Pesate, pesata);
        }

        static T Apri<T>(T page) where T : Page
        {
            new NavigationPage(page).SendAppearing();
            return page;
        }

        [Fact]
        public void L_analisi_del_venduto_somma_documenti_e_pesate_non_registrate_del_periodo_e_del_cliente()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var cliente = Aggiungi(AppManager.Clienti, new Cliente { Nome = "Analisi Venduto", Codice = "0009001" });
            DateTime oggi = DateTime.Today, ieri = oggi.AddDays(-1);
            Documento(cliente, CausaleDocumentoUscita.DDT, oggi, 2);
            Documento(cliente, CausaleDocumentoUscita.Ricevuta, oggi, 3);
            Documento(cliente, CausaleDocumentoUscita.DDT, ieri, 5);
            Documento(new Cliente { Nome = "Altro" }, CausaleDocumentoUscita.DDT, oggi, 7);
            Pesata(cliente, oggi, 4);
            Pesata(cliente, oggi, 9, "già in un documento");
            Pesata(cliente, ieri, 6);

            var page = new AnalisiVendutoPage();
            page.FindByName<Entry>("privato_entry").Text = "0009001";
            Apri(page);
            Ui.Until(() => page.ImponibileFatture == 20 && page.ImponibilePesate == 8);
            Assert.Equal(10, page.CostoFatture);
            Assert.Equal(100, page.RicaricoFatture);
            Assert.Equal(30, page.ImponibileRicevute);
            Assert.Equal(2, page.CostoPesate);

            page.Descendants().OfType<Button>().First(b => b.Text == "Ieri").SendClicked();
            Ui.Until(() => page.ImponibileFatture == 50 && page.ImponibilePesate == 12);
            Assert.Equal(0, page.ImponibileRicevute);
        }

        [Fact]
        public void Il_punto_vendita_esterno_mostra_i_DDT_del_suo_sezionale_e_incassato_uno_non_e_piu_sospeso()
        {
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var esterno = Aggiungi(AppManager.Clienti, new Cliente { Nome = "Punto vendita A", Codice = "0002128" });
            var suo = Documento(esterno, CausaleDocumentoUscita.DDT, DateTime.Today, 2, "EST-A");
            Documento(esterno, CausaleDocumentoUscita.DDT, DateTime.Today, 2, "EST-B");
            Documento(esterno, CausaleDocumentoUscita.DDT, DateTime.Today, 2);

            var page = Apri(new StatEsterniPage("EST-A"));
            var lista = page.FindByName<ListView>("ItemListView");
            Ui.Until(() => page.Items.Count == 1);
            Assert.Equal(suo.Id, page.Items[0].Id);
            Assert.Equal(10, page.Costo);
            Assert.Equal(10, page.UtileLordo);
            Assert.Equal(0, page.Incassato);

            ((ViewCell)lista.Rows[0]).View.Descendants().OfType<Button>().First(b => b.Text == "Incassa").SendClicked();
            Ui.Until(() => AppManager.Pagamenti.Items.Any(p => p.Documenti.Any(d => d.IdDocumento == suo.Id)));
            var sospesi = page.FindByName<Switch>("sospesi");
            sospesi.SendToggle();
            Ui.Until(() => page.Items.Count == 0);
            sospesi.SendToggle();
            Ui.Until(() => page.Items.Count == 1);
            Assert.Equal(suo.Totale, page.Incassato);
        }
    }
}
