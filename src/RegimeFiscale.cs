/*
 * Tax regime: Ordinario is zero and the default, followed by one other value.
 */
namespace MelleZo
{
    public enum RegimeFiscale
    {
        Ordinario=0,
        NonImponibileArt41
    }
}
