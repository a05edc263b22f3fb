using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class PagamentiViewModel : ItemsViewModel<Pagamento>
    {
        public PagamentiViewModel()
        {
            Title = "Pagamenti";
            SubscribeString = "Pagamento";
            DataStoreName = "UWP_Pagamenti";
        }
    }
}
