/*
 * Who handles transport: Nessuno at zero, Cedente, Cessionario or Vettore.
 */
namespace MelleZo
{
    public enum Trasporto
    {
        Nessuno=0,
        Cedente,
        Cessionario,
        Vettore
    }
}
