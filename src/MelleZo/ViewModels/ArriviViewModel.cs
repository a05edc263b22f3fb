using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class ArriviViewModel : ItemsViewModel<Arrivo>
    {
        public ArriviViewModel()
        {
            Title = "Arrivi";
            SubscribeString = "Arrivo";
            DataStoreName = "UWP_Arrivi";
        }
    }
}
