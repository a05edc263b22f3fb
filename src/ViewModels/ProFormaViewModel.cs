/*
 * Pro forma outgoing documents. Saving a BW document first moves each sold product from the BW
 * warehouse list to its archive, or back for a credit note, and then runs the base save.
 * CreaFattura turns the selected installments of a quote into a new service invoice.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class ProFormaViewModel : DocumentiViewModel<DocumentoUscita>
    {
        public ProFormaViewModel() : base("IdCliente", o => o.Cliente?.Id, o => o.Causale)
        {
            Title = "Pro forma";
            SubscribeString = "ProForma";
            DataStoreName = "UWP_ProForma";
        }

        //Salva il documento BW (con la sua fattura elettronica); i prodotti di magazzino venduti passano allo storico, quelli resi con una nota di credito tornano in magazzino
        public override void SalvaDocumentoBW(DocumentoUscita documento)
        {
            var magazzino = AppManager.MagazzinoBW;
            bool reso = documento.Causale == CausaleDocumentoUscita.NotaCredito;
            var da = reso ? magazzino.Storico : magazzino;
            var a = reso ? magazzino : magazzino.Storico;
            foreach (var prodotto in documento.ListaProdotti)
            {
                // Products missing from the source list are skipped. Otherwise the source entry is
                // deleted, and the product is edited into the destination when present there or
                // added when not.
                var presente = da.GetItem(prodotto.Id);
                if (presente == null)
                    continue;
                MessagingCenter.Send(presente, "Delete" + da.SubscribeString);
                MessagingCenter.Send(prodotto, (a.GetItem(prodotto.Id) != null ? "Edit" : "Add") + a.SubscribeString);
            }
            base.SalvaDocumentoBW(documento);
        }

        //Fattura pro forma delle rate selezionate del preventivo o contratto: una riga per rata e codice IVA dei servizi, al netto dell'IVA, in proporzione
        public DocumentoUscita CreaFattura(PreventivoServizi preventivo)
        {
            var fattura = new DocumentoUscita
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoUscita.Fattura,
                Nuovo = true,
                IsServizio = true,
                DataCreazione = DateTime.Now,
                Cliente = preventivo.Cliente,
                SegnalatoDa = preventivo.SegnalatoDa
            };
            fattura.Numero = GetNextNumeroDocumento(fattura.Causale, fattura.Data.Year);
            // Services are grouped by VAT code id; those without a code share one group keyed by
            // null.
            var aliquote = preventivo.Servizi.GroupBy(o => o.CodiceIVA?.Id).ToList();
            // Share of the total that is taxable, so installment amounts lose their VAT: 1000
            // taxable on a 1220 total gives about 0.8197; a zero total keeps 1.
            decimal netto = preventivo.Totale == 0 ? 1 : preventivo.Imponibile / preventivo.Totale;
            foreach (var voce in preventivo.PagamentiPrevisti.Where(o => o.Selezionato))
            {
                fattura.Riferiti.Add(voce.Id);
                fattura.PagamentiPrevisti.Add(voce);
                // Each selected installment gets one row per VAT group, priced by the group's
                // taxable share: a 610 installment, netto 0.8197 and a group holding 400 of 1000
                // taxable give 610 × 0.8197 × 0.4 ≈ 200.00.
                foreach (var iva in aliquote)
                    fattura.Servizi.Add(new Servizio
                    {
                        Id = Guid.NewGuid().ToString(),
                        Descrizione = $"{voce.Cosa} - {preventivo.Description}",
                        UM = "n.",
                        Quanto = 1,
                        Prezzo = Math.Round(voce.Importo * netto * iva.Sum(o => o.Imponibile) / preventivo.Servizi.Sum(o => o.Imponibile), 2),
                        CodiceIVA = iva.First().CodiceIVA
                    });
            }
            return fattura;
        }
    }
}
