/*
 * Outgoing document kinds numbered explicitly 0 to 5, with Fattura as the default zero value.
 */
namespace MelleZo
{
    public enum CausaleDocumenti
    {
        Fattura=0,
        RicevutaFiscale=1,
        DDT=2,
        NotaCredito=3,
        CLD=4,
        VenditaBancale=5
    }
}
