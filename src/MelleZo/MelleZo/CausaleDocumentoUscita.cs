namespace MelleZo
{
    public enum CausaleDocumentoUscita
    {
        NonSpecificato=0,
        DDT,
        Fattura,
        FatturaDifferita,
        NotaCredito,
        NotaDebito,
        Ricevuta,
        CLD
    }
}
