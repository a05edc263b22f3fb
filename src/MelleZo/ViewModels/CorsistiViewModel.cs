using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class CorsistiViewModel : ItemsViewModel<Corsista>
    {
        public CorsistiViewModel()
        {
            Title = "Corsisti";
            SubscribeString = "Corsista";
            DataStoreName = "UWP_Corsisti";
        }
    }
}
