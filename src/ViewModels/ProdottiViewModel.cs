/*
 * Generic item list for products: sets its title, message suffix and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class ProdottiViewModel : ItemsViewModel<Prodotto>
    {
        public ProdottiViewModel()
        {
            Title = "Prodotti";
            SubscribeString = "Prodotto";
            DataStoreName = "UWP_Prodotti";
        }
    }
}
