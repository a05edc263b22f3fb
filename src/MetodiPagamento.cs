/*
 * Payment methods; Contanti is zero, so it is the default value.
 */
namespace MelleZo
{
    public enum MetodiPagamento
    {
        Contanti=0,
        Assegno,
        Bonifico,
        CartaBancomat
    }
}
