using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class PesateViewModel : ItemsViewModel<Pesata>
    {
        public PesateViewModel()
        {
            Title = "Pesate";
            SubscribeString = "Pesata";
            DataStoreName = "UWP_Pesate";
        }
    }
}
