/*
 * Kind of balance: NonSpecificato at zero, Economico, or Imballi.
 */
namespace MelleZo
{
    public enum TipoSaldo
    {
        NonSpecificato=0,
        Economico,
        Imballi
    }
}
