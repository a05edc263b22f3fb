/*
 * Generic item list for payment terms: sets title, the message suffix TP and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class TerminiPagamentoViewModel : ItemsViewModel<TerminiPagamento>
    {
        public TerminiPagamentoViewModel()
        {
            Title = "Termini di pagamento";
            SubscribeString = "TP";
            DataStoreName = "UWP_TerminiPagamento";
        }
    }
}
