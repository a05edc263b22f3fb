/*
 * Keeps incoming documents, which DocumentiViewModel stores with date, causale and supplier id as
 * searchable fields. It reports whether a supplier document is already registered, and it builds a
 * new purchase invoice from chosen internal-lot stocks. The invoice is only built here, so the
 * caller must save it.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class DocIngressoModelView : DocumentiViewModel<DocumentoIngresso>
    {
        /// <summary>
        /// The base constructor gets "IdFornitore" as the subject field name, filled with the
        /// supplier's id or null when there is no supplier, plus the causale used for numbering and
        /// filtering.
        /// </summary>
        public DocIngressoModelView() : base("IdFornitore", o => o.Fornitore?.Id, o => o.Causale)
        {
            Title = "Documenti in entrata";
            SubscribeString = "DocIngresso";
            DataStoreName = "UWP_DocIngresso";
        }

        //Messaggio se lo stesso documento del fornitore (causale, numero e anno) è già registrato, altrimenti ""
        public string CheckEsistente(DocumentoIngresso documento)
        {
            // A document with the same Id is excluded, so editing a document never matches itself.
            // Two documents without a supplier compare as equal on that field.
            var esistente = Items.FirstOrDefault(o => o.Id != documento.Id && o.Fornitore?.Id == documento.Fornitore?.Id &&
                o.Causale == documento.Causale && o.NumeroDocumento == documento.NumeroDocumento &&
                o.Data.Year == documento.Data.Year);
            return esistente == null ? "" : $"Documento già registrato: {esistente.RiferimentoString}";
        }

        //Fattura di acquisto (nuova) dei lotti interni scelti: il fornitore dei lotti, i lotti e i loro imballaggi
        public DocumentoIngresso CreaFatturaDaLottiInterni(List<Stock> stocks)
        {
            var doc = new DocumentoIngresso
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Now,
                Causale = CausaleDocumentoIngresso.FatturaAcquisto,
                Nuovo = true,
                DataCreazione = DateTime.Now,
                LottiInterni = true,
                Fornitore = AppManager.Fornitori.GetItem(stocks[0].Lotto.IdFornitore)
            };
            foreach (var stock in stocks)
                doc.Lotti.Add(AppManager.Lotti.Duplica(stock.Lotto));
            doc.AllineaConLottiInterni();
            return doc;
        }
    }
}
