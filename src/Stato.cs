/*
 * Response state: Nessuna_Risposta at zero, then Accettato, Rifiutato and Firmato.
 */
namespace MelleZo
{
    public enum Stato
    {
        Nessuna_Risposta=0,
        Accettato,
        Rifiutato,
        Firmato
    }
}
