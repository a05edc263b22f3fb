/*
 * Reason for an arrival: zero means not specified, then Acquisto, Reso and CLD.
 */
namespace MelleZo
{
    public enum CausaleArrivo
    {
        NonSpecificato=0,
        Acquisto,
        Reso,
        CLD
    }
}
