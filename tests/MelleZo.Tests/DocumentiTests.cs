/*
 * Checks the totals of outgoing and incoming documents, and the balance left after a partial
 * payment. FatturaServizi builds a three-line service invoice for a given client tax regime. The
 * first two tests read its per-code VAT summary and its totals. The third adds Rivalsa to an
 * incoming document, and the fourth puts a payment into the shared AppManager.Pagamenti list
 * before asking what is still owed.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Linq;
using Xunit;

namespace MelleZo.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same named collection one at a time, which matters here
    /// because the tests share AppManager state.
    /// </summary>
    [Collection("App")]
    public class DocumentiTests
    {
        static readonly CodiceIVA Iva22 = new CodiceIVA { Codice = "22", PercentualeIVA = 22 };
        static readonly CodiceIVA Iva10 = new CodiceIVA { Codice = "10", PercentualeIVA = 10 };

        static DocumentoUscita FatturaServizi(RegimeFiscale regime)
        {
            var doc = new DocumentoUscita { IsServizio = true, Causale = CausaleDocumentoUscita.Fattura, Cliente = new Cliente { Nome = "Cliente", RegimeFiscale = regime } };
            // Two lines at 22% (100 × 2 and 10 × 1) and one at 10% (50 × 1), so the summary has to
            // merge the two 22% lines.
            doc.Servizi.Add(new Servizio { CodiceIVA = Iva22, Prezzo = 100, Quanto = 2 });
            doc.Servizi.Add(new Servizio { CodiceIVA = Iva10, Prezzo = 50, Quanto = 1 });
            doc.Servizi.Add(new Servizio { CodiceIVA = Iva22, Prezzo = 10, Quanto = 1 });
            return doc;
        }

        [Fact]
        public void La_fattura_di_servizi_riepiloga_l_IVA_per_codice_e_somma_i_totali()
        {
            var doc = FatturaServizi(RegimeFiscale.Ordinario);

            var riepilogo = doc.GetDettaglioIVA();

            // For 22%, 200 + 10 = 210 with VAT 46.2; for 10%, 50 with VAT 5. The sequence
            // comparison also fixes the order in which the codes first appear.
            Assert.Equal(new[] { ("22", 210m, 46.2m), ("10", 50m, 5m) }, riepilogo.Select(o => (o.Codice, o.Imponibile, o.IVA)));
            Assert.Equal(260m, doc.Imponibile);
            Assert.Equal(51.2m, doc.IVA);
            Assert.Equal(311.2m, doc.Totale);
        }

        [Fact]
        public void Il_cliente_non_imponibile_non_paga_IVA()
        {
            // Same lines as above, but this regime brings the VAT to zero, so the total is the 260
            // taxable alone.
            var doc = FatturaServizi(RegimeFiscale.NonImponibileArt41);

            Assert.Equal(0m, doc.IVA);
            Assert.Equal(260m, doc.Totale);
        }

        [Fact]
        public void Nel_documento_in_entrata_l_IVA_si_calcola_anche_sulla_rivalsa()
        {
            var doc = new DocumentoIngresso { Fornitore = new Fornitore { Nome = "Fornitore" }, Rivalsa = 4 };
            doc.Servizi.Add(new Servizio { CodiceIVA = Iva22, Prezzo = 100, Quanto = 1 });

            // A price of 100 with Rivalsa 4 is expected to give 104 taxable, and 22% of 104 is
            // 22.88. VAT and total are rounded to two places before the comparison.
            Assert.Equal(104m, doc.Imponibile);
            Assert.Equal(22.88m, decimal.Round(doc.IVA, 2));
            Assert.Equal(126.88m, decimal.Round(doc.Totale, 2));
        }

        [Fact]
        public void Un_documento_pagato_in_parte_resta_da_saldare_fino_al_saldo()
        {
            // Starts the app state with an administrative post before the global payment list is
            // touched.
            Ui.Start();
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var doc = new DocumentoIngresso { Id = "doc-1", Fornitore = new Fornitore { Nome = "Fornitore" } };
            // One 10% line of 100, so the document totals 110.
            doc.Servizi.Add(new Servizio { CodiceIVA = Iva10, Prezzo = 100, Quanto = 1 });
            var acconto = new Pagamento { Id = "pag-1" };
            acconto.Documenti.Add(new PagamentoDocumento { IdDocumento = "doc-1", ImportoCoperto = 60 });
            // The payment goes into the global list, and the finally removes it even when an
            // assertion fails, so later tests don't find it.
            AppManager.Pagamenti.Items.Add(acconto);
            try
            {
                // 110 − 60 = 50 still owed, so the document is unpaid.
                Assert.Equal(50m, doc.ASaldare());
                Assert.True(doc.NonSaldata());

                // Coverage of 109.95 leaves 0.05 owed, and the document is expected to count as
                // settled anyway.
                acconto.Documenti[0].ImportoCoperto = 109.95m;
                Assert.False(doc.NonSaldata());
            }
            finally
            {
                AppManager.Pagamenti.Items.Remove(acconto);
            }
        }
    }
}
