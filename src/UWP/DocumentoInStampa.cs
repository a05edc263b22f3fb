/*
 * Internal marker for what is being printed: a label, an incoming document or an outgoing
 * document.
 */
namespace MelleZo.UWP
{
    internal enum DocumentoInStampa
    {
        Etichetta,
        DocumentoIngresso,
        DocumentoUscita
    }
}
