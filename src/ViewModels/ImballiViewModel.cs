/*
 * Sets up the packaging list view model with its title, subscription key and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class ImballiViewModel : ItemsViewModel<Imballo>
    {
        public ImballiViewModel()
        {
            Title = "Imballaggi";
            SubscribeString = "Imballo";
            DataStoreName = "UWP_Imballi";
        }
    }
}
