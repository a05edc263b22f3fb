/*
 * Sets up the supplier list view model (title, subscription key, data store name) and works out
 * the next supplier code from the highest numeric CodiceCliente already in the list.
 */
using MelleZo.Models;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class FornitoreViewModel : ItemsViewModel<Fornitore>
    {
        public FornitoreViewModel()
        {
            Title = "Fornitori";
            SubscribeString = "Fornitore";
            DataStoreName = "UWP_Fornitori";
        }

        internal string GetNextCode()
        {
            if (Items.Count == 0)
                return "0000001";
            else
                return (Items.Max(o => int.TryParse(o.CodiceCliente, out var codice) ? codice : 0) + 1).ToString().PadLeft(7, '0');
        }
    }
}
