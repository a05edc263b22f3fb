using MelleZo.Models;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class ServiziViewModel : ItemsViewModel<Servizio>
    {
        public ServiziViewModel()
        {
            Title = "Servizi";
            SubscribeString = "Servizio";
            DataStoreName = "UWP_Servizi";
        }

        //Codice numerico successivo al più alto tra i servizi
        public string GetNextCodice()
        {
            return (Items.Select(o => int.TryParse(o.Codice, out int n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString();
        }
    }
}
