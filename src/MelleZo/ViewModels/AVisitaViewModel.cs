using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class AVisitaViewModel : ItemsViewModel<AVisita>
    {
        public AVisitaViewModel()
        {
            Title = "Aziende";
            SubscribeString = "AVisita";
            DataStoreName = "UWP_AVisita";
        }
    }
}
