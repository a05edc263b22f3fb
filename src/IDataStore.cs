/*
 * Generic per-type store contract. InitAsync names the store and may take field descriptions, and
 * add and update may take extra field values in a Hashtable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelleZo.Persist;

namespace MelleZo
{
    public interface IDataStore<T>
    {
        Task InitAsync(string store, List<PersistFieldInfo> info=null);
        Task<bool> AddItemAsync(T item, Hashtable fieldValues = null);
        Task<bool> UpdateItemAsync(T item, Hashtable fieldValues = null);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<List<T>> GetItemsAsyncDirect(string[] param);
        /// <summary>
        /// Returns void, so callers cannot await it; items arrive one at a time through the carica
        /// callback and removals through rimuovi.
        /// </summary>
        void LoadAsyncItemsAsync(Carica carica, Carica rimuovi, bool descending = false, bool annoRegolato = false, int lastCreated = 0);
        void LoadLastItemsAsync(Carica aggiorna, System.DateTime data);
        Task<bool> LoadArchivedAsync(string archivio, Carica caricamento);
        string Date(System.DateTime ini);
    }
}
