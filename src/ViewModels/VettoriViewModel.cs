/*
 * Generic item list for carriers: sets title, message suffix and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class VettoriViewModel : ItemsViewModel<Vettore>
    {
        public VettoriViewModel()
        {
            Title = "Vettori";
            SubscribeString = "Vettore";
            DataStoreName = "UWP_Vettori";
        }
    }
}
