using MelleZo.Models;
using MelleZo.Models.eFatture;

namespace MelleZo.ViewModels
{
    public class eFattureFornitoriModel : ItemsViewModel<eFattura>
    {
        public eFattureFornitoriModel()
        {
            Title = "Fatture elettroniche fornitori";
            SubscribeString = "eFatturaF";
            DataStoreName = "UWP_eFattureFornitori";
        }
    }
}
