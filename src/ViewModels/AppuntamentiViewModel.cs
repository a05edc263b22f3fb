/*
 * Sets up the generic list for Appuntamento records with its title, the "Appuntamento" message key
 * and the "UWP_Appuntamenti" store.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class AppuntamentiViewModel : ItemsViewModel<Appuntamento>
    {
        public AppuntamentiViewModel()
        {
            Title = "Appuntamenti";
            SubscribeString = "Appuntamento";
            DataStoreName = "UWP_Appuntamenti";
        }
    }
}
