/*
 * Sets up the lot list view model, loaded in descending order, and finds lots by id, or by barcode
 * or code. CreaNextId stores a new item with a GUID id in a store named by year.
 */
using MelleZo.Models;
using System;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class LottiViewModel : ItemsViewModel<Lotto>
    {
        public LottiViewModel()
        {
            Title = "Lotti";
            SubscribeString = "Lotto";
            DataStoreName = "UWP_Lotti";
            LoadDescending = true; 
        }

        internal Lotto GetLotto(string idlotto)
        {
            return Items.FirstOrDefault(o => o.Id == idlotto);
        }

        internal Lotto GetBarcode(string barcode)
        {
            // The match ignores case because both sides use ToLower. The first match is returned,
            // or null if nothing matches.
            return Items.FirstOrDefault(o => o.BarCode.ToLower() == barcode.ToLower() || o.Codice.ToLower() == barcode.ToLower());
        }

        internal async System.Threading.Tasks.Task<Item> CreaNextId(int anno = 0)
        {            
            // Passing zero, the default, selects the current year for the store name.
            if (anno == 0) anno = DateTime.Now.Year;
            var dataStore = new MockDataStore<Item>();            
            await dataStore.InitAsync($"UWP_{anno}_lotti", null);    
            Item item = new Item { Id = Guid.NewGuid().ToString() };
            await dataStore.AddItemAsync(item, null);
            return item;
        }
    }
}
