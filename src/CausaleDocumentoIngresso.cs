/*
 * Incoming purchase document kinds: zero is unspecified, and DDTAcquisto to CLDAcquisto take 1 to
 * 6, the same names and values as in TipoDocumento.
 */
namespace MelleZo
{
    public enum CausaleDocumentoIngresso
    {
        NonSpecificato=0,
        DDTAcquisto,
        FatturaAcquisto,
        FatturaDifferitaAcquisto,
        NotaCreditoAcquisto,
        NotaDebitoAcquisto,
        CLDAcquisto
    }
}
