/*
 * Sets up the generic list for Collaboratore records with its title, the "Collaboratore" message
 * key and the "UWP_Collaboratori" store.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class CollaboratoriViewModel : ItemsViewModel<Collaboratore>
    {
        public CollaboratoriViewModel()
        {
            Title = "Collaboratori";
            SubscribeString = "Collaboratore";
            DataStoreName = "UWP_Collaboratori";
        }
    }
}
