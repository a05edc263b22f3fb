/*
 * Generic item list for pre-enrolments: sets title, message suffix and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class PreiscrizioniViewModel : ItemsViewModel<Preiscrizione>
    {
        public PreiscrizioniViewModel()
        {
            Title = "Preiscrizioni";
            SubscribeString = "Preiscrizione";
            DataStoreName = "UWP_Preiscrizioni";
        }
    }
}
