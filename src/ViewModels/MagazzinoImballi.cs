/*
 * Sets up the returned-packaging list view model with its title, subscription key and data store
 * name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class MagazzinoImballi : ItemsViewModel<ImballoReso>
    {
        public MagazzinoImballi()
        {
            Title = "Imballaggi resi";
            SubscribeString = "ImballoReso";
            DataStoreName = "UWP_ImballiResi";
        }
    }
}
