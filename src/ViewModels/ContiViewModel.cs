/*
 * Configures the generic item view model for Conto records, setting only its title, subscription
 * key and store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class ContiViewModel : ItemsViewModel<Conto>
    {
        public ContiViewModel() : base()
        {
            Title = "Conti";
            SubscribeString = "Conto";
            DataStoreName = "UWP_Conti";
        }
    }
}
