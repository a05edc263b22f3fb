/*
 * Sets up the generic list for Corso records with its title, the "Corso" message key and the
 * "UWP_Corsi" store.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class CorsiModelView : ItemsViewModel<Corso>
    {
        public CorsiModelView()
        {
            Title = "Corsi";
            SubscribeString = "Corso";
            DataStoreName = "UWP_Corsi";
        }
    }
}
