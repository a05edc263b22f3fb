namespace MelleZo
{
    public enum CausaleDocumentoUscita
    {
        NonSpecificato=0,
        /// <summary>
        /// Values follow in order, DDT 1 through CLD 7; inserting a member renumbers those after
        /// it.
        /// </summary>
        DDT,
        Fattura,
        FatturaDifferita,
        NotaCredito,
        NotaDebito,
        Ricevuta,
        CLD,
        //valori fuori dalla numerazione delle causali (in fondo all'elenco dei nomi): il preventivo precede ogni documento pagabile, Tutti è il filtro delle liste
        Preventivo = -2,
        Tutti = -1
    }
}
