/*
 * Single list of document types: the purchase kinds take 1 to 6, followed by the outgoing kinds,
 * then Altro.
 */
namespace MelleZo
{
    public enum TipoDocumento
    {
        NonSpecificato=0,
        DDTAcquisto,
        FatturaAcquisto,
        FatturaDifferitaAcquisto,
        NotaCreditoAcquisto,
        NotaDebitoAcquisto,
        CLDAcquisto,

        /// <summary>
        /// Numbering continues at 7, so the outgoing kinds run from 7 to 13 and Altro is 14.
        /// </summary>
        DDT,
        Fattura,
        FatturaDifferita,
        NotaCredito,
        NotaDebito,
        Ricevuta,
        CLD,
        Altro
    }
}
