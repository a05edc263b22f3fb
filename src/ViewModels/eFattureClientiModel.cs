using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Models.eFatture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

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

        //L'ultimo documento scelto dalla lista (modo selezione)
        public DocumentoUscita LastUsedItem { get; set; }

        //Riordina la lista: i documenti associati possono essere stati caricati dopo le fatture
        public void Sort()
        {
            // The order is materialized first because Items is cleared before it is refilled.
            var ordinate = Items.OrderBy(o => o, Comparer<eFattura>.Create((a, b) => a.CompareTo(b))).ToList();
            Items.Clear();
            foreach (var fattura in ordinate)
                Items.Add(fattura);
        }

        //Un nuovo identificativo nell'archivio dell'anno: il suo NumCode è il progressivo d'invio
        public async Task<Item> CreaNextId(int anno)
        {
            // An anno of 0 means the current year.
            if (anno == 0) anno = DateTime.Now.Year;
            // Each year has its own store; the new item is added there and returned.
            var dataStore = new MockDataStore<Item>();
            await dataStore.InitAsync($"UWP_{anno}_efatture", null);
            Item item = new Item { Id = Guid.NewGuid().ToString() };
            await dataStore.AddItemAsync(item, null);
            return item;
        }
    }
}
