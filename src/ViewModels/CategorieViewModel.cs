/*
 * Holds the price-list categories. It can reload them from the store and return them sorted by
 * display priority.
 */
using MelleZo.Models.Listino;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelleZo.ViewModels
{
    public class CategorieViewModel : ItemsViewModel<Categoria>
    {
        public CategorieViewModel()
        {
            Title = "Categorie";
            SubscribeString = "Categoria";
            DataStoreName = "UWP_Categorie";
        }

        //Rilegge le categorie dall'archivio (force: anche se già caricate)
        public async Task Load(bool force)
        {
            // When the categories are already loaded and force is false, nothing is read from the
            // store. With force set to true, they are always re-read.
            if (LoadComplete && !force)
                return;
            var lista = await DataStore.GetItemsAsyncDirect(null);
            // Clearing before refilling keeps a reload from appending duplicates to the categories
            // already held.
            Items.Clear();
            foreach (var categoria in lista)
                Items.Add(categoria);
        }

        //Le categorie in ordine di priorità di visualizzazione
        public List<Categoria> GetItems()
        {
            // The result is a new list in ascending Priorita order. Items itself keeps its order.
            return Items.OrderBy(o => o.Priorita).ToList();
        }
    }
}
