using MelleZo.Models;
using MelleZo.Models.Documenti;

namespace MelleZo.ViewModels
{
    public class ContrattiViewModel : ItemsViewModel<Contratto>
    {
        public ContrattiViewModel()
        {
            Title = "Contratti";
            SubscribeString = "Contratto";
            DataStoreName = "UWP_Contratti";
        }
    }
}
