using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class PrimaNotaViewModel : ItemsViewModel<PrimaNotaItem>
    {
        public PrimaNotaViewModel()
        {
            Title = "Prima Nota";
            SubscribeString = "PrimaNota";
            DataStoreName = "UWP_PrimaNota";
        }
    }
}
