using MelleZo.Models;
using MelleZo.Models.eFatture;

namespace MelleZo.ViewModels
{
    public class eFattureClientiModel : ItemsViewModel<eFattura>
    {
        public eFattureClientiModel()
        {
            Title = "Fatture elettroniche clienti";
            SubscribeString = "eFatturaC";
            DataStoreName = "UWP_eFattureClienti";
        }
    }
}
