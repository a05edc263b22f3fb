/*
 * Reason for a packaging movement, from NonSpecificato at zero up to Propri at six.
 */
namespace MelleZo
{
    public enum CausaleImballaggio
    {
        NonSpecificato=0,
        Scontati,
        ResoSenzaCauzione,
        ResoConCauzione,
        Venduto,
        Acquisto,
        Propri
    }
}
