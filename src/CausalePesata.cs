/*
 * Reason for a weighing: Vendita, Deperimento, ResoAlFornitore or CLD, with zero meaning
 * unspecified.
 */
namespace MelleZo
{
    public enum CausalePesata
    {
        NonSpecificato=0,
        Vendita,
        Deperimento,
        ResoAlFornitore,
        CLD
    }
}
