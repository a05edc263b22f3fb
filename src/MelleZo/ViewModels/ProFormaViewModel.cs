using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class ProFormaViewModel : ItemsViewModel<DocumentoUscita>
    {
        public ProFormaViewModel()
        {
            Title = "Pro forma";
            SubscribeString = "ProForma";
            DataStoreName = "UWP_ProForma";
        }

        public ILookup<int, DocumentoUscita> ItemsFiltered => Items.ToLookup(o => (int)o.Causale);
    }
}
