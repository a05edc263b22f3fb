using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class IVAViewModel : ItemsViewModel<CodiceIVA>
    {
        public IVAViewModel()
        {
            Title = "Codici IVA";
            // Message names use "CodIva", not the class name, so senders must use the same string.
            SubscribeString = "CodIva";
            DataStoreName = "UWP_CodiciIVA";
        }
    }
}
