/*
 * Imports received supplier e-invoices as eFattura entries awaiting acceptance, each paired with a
 * purchase document that carries its totals. RiceviFattureNuove asks the NovaEFatture service for
 * new invoices addressed to the company's VAT id and passes each one not yet listed to
 * ImportaFattura. ImportaFattura finds or builds the supplier, fills in number, date and totals,
 * and sends the add message for this list. Fetch errors are sent as an Error message rather than
 * thrown.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class eFattureFornitoriModel : ItemsViewModel<eFattura>
    {
        public eFattureFornitoriModel()
        {
            Title = "Fatture elettroniche fornitori";
            SubscribeString = "eFatturaF";
            DataStoreName = "UWP_eFattureFornitori";
        }

        //Una fattura ricevuta (letta dal file FatturaPA): il documento di acquisto che la rappresenta, con i totali
        //della fattura (Sostituto), e la fattura in archivio da accettare
        public void ImportaFattura(eFattura fattura)
        {
            // The id is fixed first because Sostituto.IdeFat refers to it.
            if (string.IsNullOrEmpty(fattura.Id))
                fattura.Id = Guid.NewGuid().ToString();
            // Only the first invoice body is read.
            var cedente = fattura.Documento.FatturaElettronicaHeader.CedentePrestatore;
            var dati = fattura.Documento.FatturaElettronicaBody[0].DatiGenerali.DatiGeneraliDocumento;
            var riepilogo = fattura.Documento.FatturaElettronicaBody[0].DatiBeniServizi.DatiRiepilogo;

            var piva = cedente.DatiAnagrafici.IdFiscaleIVA?.IdCodice;
            // A supplier matches when its VAT number, with any IT removed, equals the seller's.
            // With no seller VAT number nothing matches, and a new supplier is built from the
            // seller's data.
            var fornitore = AppManager.Fornitori.Items.FirstOrDefault(o => !string.IsNullOrEmpty(piva) && o.PartitaIVA?.Replace("IT", "") == piva)
                ?? new Fornitore
                {
                    Id = Guid.NewGuid().ToString(),
                    Nome = cedente.DatiAnagrafici.Anagrafica?.Denominazione,
                    PartitaIVA = piva,
                    CodiceFiscale = cedente.DatiAnagrafici.CodiceFiscale,
                    Indirizzo = cedente.Sede?.Indirizzo,
                    CAP = cedente.Sede?.CAP,
                    Citta = cedente.Sede?.Comune,
                    Provincia = cedente.Sede?.Provincia,
                    Paese = cedente.Sede?.Nazione,
                };

            // A non-numeric number such as 12/A gives 0, and the full text then goes into
            // SuffissoNumero.
            fattura.Numero = int.TryParse(dati.Numero, out int numero) ? numero : 0;
            fattura.Data = dati.Data;
            // Totals sum the summary lines. The declared document total is used when it is
            // non-zero, else imponibile plus iva, e.g. 100 + 22 = 122.
            decimal imponibile = riepilogo.Sum(o => o.ImponibileImporto), iva = riepilogo.Sum(o => o.Imposta);
            // Type TD04 becomes a purchase credit note; any other type becomes a purchase invoice.
            fattura.DocumentoIngresso = new DocumentoIngresso
            {
                Id = Guid.NewGuid().ToString(),
                Causale = dati.TipoDocumento == "TD04" ? CausaleDocumentoIngresso.NotaCreditoAcquisto : CausaleDocumentoIngresso.FatturaAcquisto,
                Fornitore = fornitore,
                Numero = fattura.Numero,
                SuffissoNumero = fattura.Numero == 0 ? dati.Numero : null,
                Data = dati.Data,
                DataCreazione = DateTime.Now,
                IsServizio = true,
                IsImportata = true,
                Sostituto = new DocSostituto { IdeFat = fattura.Id, Imponibile = imponibile, IVA = iva, Totale = dati.ImportoTotaleDocumento != 0 ? dati.ImportoTotaleDocumento : imponibile + iva },
            };
            fattura.Stato = "Da accettare";
            fattura.DaAccettare = true;
            MessagingCenter.Send(fattura, "Add" + SubscribeString);
        }

        //Le fatture dei fornitori che il servizio delle fatture elettroniche tiene per la partita IVA dell'azienda e non
        //ancora in lista: ciascuna entra come una fattura importata, da accettare
        public async Task RiceviFattureNuove()
        {
            try
            {
                var piva = AppManager.IdFiscale(AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA")).GetIdIVA();
                // Documents are keyed by UidCode as text, so one already listed under that id is
                // not imported again.
                foreach (var documento in await NovaEFatture.Manager.RiceviFattureFornitoriNuove(piva))
                    if (GetItem(documento.UidCode.ToString()) == null)
                        ImportaFattura(new eFattura { Id = documento.UidCode.ToString(), Documento = documento.Documento, NomeFile = documento.NomeFile, IdentificativoSdI = documento.IdentificativoSdI, DataTrasmissione = documento.DataTrasmissione });
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");
            }
        }
    }
}
