/*
 * Sets up the generic list for Aula records with its title, the "Aula" message key and the
 * "UWP_Aule" store.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class AuleViewModel : ItemsViewModel<Aula>
    {
        public AuleViewModel()
        {
            Title = "Aule";
            SubscribeString = "Aula";
            DataStoreName = "UWP_Aule";
        }
    }
}
