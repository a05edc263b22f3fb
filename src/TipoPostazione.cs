/*
 * Workstation type; Ufficio is zero, followed by Esterna, Amministrativa and Dirigente.
 */
namespace MelleZo
{
    public enum TipoPostazione
    {
        Ufficio=0,
        Esterna,
        Amministrativa,
        Dirigente
    }
}
