using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class ServiziViewModel : ItemsViewModel<Servizio>
    {
        public ServiziViewModel()
        {
            Title = "Servizi";
            SubscribeString = "Servizio";
            DataStoreName = "UWP_Servizi";
        }
    }
}
