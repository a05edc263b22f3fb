using MelleZo.Models;
using System.Linq;

namespace MelleZo.ViewModels
{
    /// <summary>
    /// List of Servizio items; message names are built from SubscribeString.
    /// </summary>
    public class ServiziViewModel : ItemsViewModel<Servizio>
    {
        public ServiziViewModel()
        {
            Title = "Servizi";
            SubscribeString = "Servizio";
            DataStoreName = "UWP_Servizi";
        }

        //Codice proposto per un nuovo servizio: il più alto fra i codici numerici, più uno
        internal string GetNextCodice()
        {
            // Codes that are not numeric count as 0, and with no items the result is "0000001"; a
            // highest code of 41 gives "0000042".
            int max = Items.Select(o => int.TryParse(o.Codice, out int cod) ? cod : 0).DefaultIfEmpty(0).Max();
            return (max + 1).ToString().PadLeft(7, '0');
        }
    }
}
