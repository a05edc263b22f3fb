/*
 * Groups selectable documents by counterparty; the group header finds its name and code from
 * IdFornitore, looking first among clients and then among suppliers.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Collections.Generic;

namespace MelleZo.Util
{
    //Documenti di un cliente o fornitore da riferire in un documento (SelectDDTOutPage, SelectDDTPage)
    public class GruppoDDT : List<SelectDDT>
    {
        public string IdFornitore { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Resolved on every read. An id found among clients is never looked up among suppliers,
        /// and an id found in neither gives null name and code.
        /// </summary>
        Fornitore Soggetto => (Fornitore)AppManager.Clienti.GetItem(IdFornitore) ?? AppManager.Fornitori.GetItem(IdFornitore);
        public string ClienteName => Soggetto?.Nome;
        public string ClienteCodice => Soggetto?.CodiceCliente;
    }

    public class SelectDDT
    {
        public DocumentoBase Documento { get; set; }
        public bool Selected { get; set; }
    }
}
