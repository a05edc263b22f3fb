/*
 * Generic item store that keeps every item of one named store as a serialized blob in two places,
 * PrimaryAdapter and SecondaryAdapter. InitAsync sets the store name that every later call puts on
 * its PersistUnit, so it must run first. Writes and deletes go to PrimaryAdapter first and then to
 * SecondaryAdapter, and a failed primary delete stops the secondary one. Reads come mostly from
 * PrimaryAdapter. LoadAsyncItemsAsync first publishes the SecondaryAdapter copy, then brings that
 * copy in line with PrimaryAdapter in the background. Results and errors reach listeners through
 * MessagingCenter, or through a Carica callback on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelleZo.Persist;
using System.Diagnostics;
using Xamarin.Forms;


namespace MelleZo.Services
{
    public class SyncDataStore<T> : IDataStore<T> where T : Item
    {
        /// <summary>
        /// Store name set by InitAsync; each PersistUnit built here carries it, and it is appended
        /// to the "RemoteReadCompleted" message name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Records the store name, then sends the "CHECKPU" special request for it to
        /// SecondaryAdapter and then to PrimaryAdapter; the info argument is not read.
        /// </summary>
        public async Task InitAsync(string store_name, List<PersistFieldInfo> info = null)
        {
            _name = store_name;
            await AppManager.SecondaryAdapter.ExecuteSpecial(new PersistUnit() { Name = _name }, "CHECKPU");
            await AppManager.PrimaryAdapter.ExecuteSpecialAsync("CHECKPU", new PersistUnit() { Name = _name });
        }

        public async Task<Boolean> AddItemAsync(T item, Hashtable fieldValues = null)
        {
            // An item with no Id gets a new Guid; an Id that is present must already parse as a
            // Guid, or Guid.Parse below throws.
            if (string.IsNullOrEmpty(item.Id)) item.Id = Guid.NewGuid().ToString();
            item.LastSaved = DateTime.Now;
            byte[] data = Serializzatore<T>.Serializza(item, true);
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            unit.Uid = Guid.Parse(item.Id);
            unit.Blob = data;
            unit.Version = "1";
            unit.LastMod = item.LastSaved;
            unit.Status = PersistUnitStatus.New;

            // The primary save returns a unit whose Id becomes the item's NumCode. The item is
            // then serialized again so that the copy saved to SecondaryAdapter already holds that
            // number.
            var fromSecondary = await AppManager.PrimaryAdapter.SaveAsync(unit);
            item.NumCode = fromSecondary.Id;
            unit.Blob = data = Serializzatore<T>.Serializza(item, true);
            await AppManager.SecondaryAdapter.SaveAsync(unit);
            return true;
        }

        public async Task<Boolean> UpdateItemAsync(T item, Hashtable fieldValues = null)
        {
            // Archived items can only be changed when Postazione, cast to int, is 2 or more; below
            // that the update throws before anything is saved.
            if (!string.IsNullOrEmpty(item.Archivied) && (int) AppManager.Postazione < 2) throw new ArgumentException("Impossibile modificare un elemento archiviato");
            byte[] data = Serializzatore<T>.Serializza(item, true);
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            unit.Uid = Guid.Parse(item.Id);
            unit.Blob = data;
            // LastMod is taken from the item as it is and not refreshed here, unlike AddItemAsync.
            unit.LastMod = item.LastSaved;
            unit.Version = "1";
            unit.Status = PersistUnitStatus.Updated;
            await AppManager.PrimaryAdapter.SaveAsync(unit);
            await AppManager.SecondaryAdapter.SaveAsync(unit);
            return true;
        }

        public async Task<Boolean> DeleteItemAsync(string id)
        {
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            unit.Uid = Guid.Parse(id);
            // PrimaryAdapter reports the delete as a string. Anything but "True" is thrown as the
            // exception message, and the SecondaryAdapter copy is then left in place.
            string result = await AppManager.PrimaryAdapter.DeleteAsync(unit);
            if (result != "True") throw new System.InvalidOperationException(result);

            await AppManager.SecondaryAdapter.DeleteAsync(unit);
            return true;
        }

        /// <summary>
        /// Reads only from PrimaryAdapter and returns null when the unit comes back without a blob.
        /// Id, LastSaved and NumCode are restored from the unit's metadata, not from the blob.
        /// </summary>
        public async Task<T> GetItemAsync(string id)
        {
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            unit.Uid = Guid.Parse(id);
            var cloudUnit = await AppManager.PrimaryAdapter.ReadAsync(unit);
            PersistUnit readed = cloudUnit;
            if (readed.Blob == null) return null;
            T item = Serializzatore<T>.Deserializza(readed.Blob, true);
            item.Id = readed.Uid.ToString();
            item.LastSaved = readed.LastMod;
            item.NumCode = readed.Id;
            return item;
        }

        /// <summary>
        /// Builds the list from every SecondaryAdapter unit that has a blob and publishes it with
        /// the list itself as sender. The carica argument is not read.
        /// </summary>
        private async Task<List<T>> GetItemsLocale(Carica carica)
        {
            AppManager.Logger.Log(LogLevel.Debug, "Caricamento Locale", typeof(T).ToString());
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;

            List<PersistUnit> locales = await AppManager.SecondaryAdapter.ReadList(unit);
            List<T> ss = new List<T>();
            foreach(PersistUnit u in locales)
            {
                if(u.Blob != null)
                {
                    T t = Serializzatore<T>.Deserializza(u.Blob, true);
                    if (!t.Equals(null))
                    {
                        t.Id = u.Uid.ToString();
                        t.LastSaved = u.LastMod;
                        t.NumCode = u.Id;
                        ss.Add(t);
                    }
                }
            }
            
            MessagingCenter.Send(ss, "RemoteReadCompleted"+_name);
            return ss;
        }

        /// <summary>
        /// Formats a date as a quoted year-month-day string with month and day padded to two
        /// digits, so month 3 and day 5 become "03" and "05".
        /// </summary>
        public string Date(DateTime data)
        {
            return String.Format("'{0}-{1}-{2}'", data.Year, data.Month.ToString().PadLeft(2, '0'), data.Day.ToString().PadLeft(2, '0'));
        }
        /// <summary>
        /// Each condition is wrapped in brackets and joined with AND. For the array {"a", "b"} the
        /// filter is " (a) AND (b)", and an empty array gives an empty filter.
        /// </summary>
        public async Task<List<T>> GetItemsAsyncDirect(string[] param)
        {
            List<T> ss = new List<T>();
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            string pars = "";
            for (int i = 0; i < param.Length; i++)
            {
                if (i > 0) pars += " AND (" + param[i] + ")";
                else pars += " (" + param[i] + ")";
            }
            try
            {
                List<PersistUnit> locales = await AppManager.PrimaryAdapter.ReadListAsync(unit, pars);

                foreach (PersistUnit u in locales)
                {
                    if (u.Blob != null)
                    {
                        T t = Serializzatore<T>.Deserializza(u.Blob, true);
                        if (!t.Equals(null))
                        {
                            t.Id = u.Uid.ToString();
                            t.LastSaved = u.LastMod;
                            t.NumCode = u.Id;
                            ss.Add(t);
                        }
                    }
                }
            }
            catch(Exception ee)
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ee, "Error"));
            }
            
            return ss;
        }
        /// <summary>
        /// async void, so callers cannot await it. Every exception is caught and sent as an "Error"
        /// message, and only carica's type matters here, as it goes to GetItemsLocale.
        /// </summary>
        public async void LoadAsyncItemsAsync(Carica carica, Carica rimuovi, bool descending = false, bool annoRegolato = false, int lastCreated = 0)
        {
            List<T> locale;
            try
            {
                // The SecondaryAdapter list is loaded and published first. Its items are then
                // matched and removed one by one as the PrimaryAdapter units are processed below.
                locale = await GetItemsLocale(carica);
            }
            catch (Exception ee)
            {
                MessagingCenter.Send(ee, "Error");
                return;
            }

            await System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    AppManager.Logger.Log(LogLevel.Debug, "Inizio caricamento background", typeof(T).ToString());
                    List<T> ss = new List<T>();
                    PersistUnit unit = new PersistUnit();
                    unit.Name = _name;
                    var cloug = await AppManager.PrimaryAdapter.ReadListAsync(unit);

                    foreach (PersistUnit u in cloug)
                    {
                        if (u.Blob != null)
                        {
                            T t = Serializzatore<T>.Deserializza(u.Blob, true);
                            if (!t.Equals((object)null))
                            {

                                t.Id = u.Uid.ToString();
                                t.LastSaved = u.LastMod;
                                t.NumCode = u.Id;
                                ss.Add(t);
                                // A primary unit with no local match is saved to SecondaryAdapter
                                // with status New. A match keeps the status read from
                                // PrimaryAdapter and leaves the pending list.
                                T old = locale.FirstOrDefault(o => o.Id == t.Id);
                                if (old == null) u.Status = PersistUnitStatus.New;
                                else locale.Remove(old);
                                await AppManager.SecondaryAdapter.SaveAsync(u);
                            }
                        }
                    }
                    // Local items that were not matched by any primary unit are deleted from
                    // SecondaryAdapter. A copy of the list is iterated.
                    foreach (T elem in locale.ToList())
                    {
                        PersistUnit delUnit = new PersistUnit();
                        delUnit.Name = _name;
                        delUnit.Status = PersistUnitStatus.Unmodified;
                        delUnit.Uid = Guid.Parse(elem.Id);
                        await AppManager.SecondaryAdapter.DeleteAsync(delUnit);
                    }
                    // The full primary list is published under the same message name, replacing
                    // the local list sent earlier.
                    MessagingCenter.Send(ss, "RemoteReadCompleted" + _name);
                }
                catch (Exception ee)
                {
                    MessagingCenter.Send(ee, "Error");
                }
            });
        }

        /// <summary>
        /// Streams each primary item to carica on the main thread. The loop does not wait for the
        /// callbacks, and each callback captures its own t because t is declared inside the loop.
        /// </summary>
        private async Task GetItemsAsync(Carica carica)
        {
            AppManager.Logger.Log(LogLevel.Debug, "Caricamento asincrono", typeof(T).ToString());
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            var cloug = await AppManager.PrimaryAdapter.ReadListAsync(unit);
            foreach(var u in cloug)
            {
                
                if(u.Blob != null)
                {
                    
                    T t = Serializzatore<T>.Deserializza(u.Blob, true);
                    if (!t.Equals((object)null))
                    {
                        t.Id = u.Uid.ToString();
                        t.LastSaved = u.LastMod;
                        t.NumCode = u.Id;
                        Device.BeginInvokeOnMainThread(() => carica(t));
                    }
                }
            }
          
        }

        /// <summary>
        /// Reads primary rows whose id lies between the two bounds. With descending, idfirst 50 and
        /// idlast 41 give "id &lt;= 50 AND id &gt;= 41"; otherwise idfirst is the lower bound.
        /// </summary>
        private async Task GetPageAsync(int idfirst, int idlast, Carica carica, bool descending = false)
        {
            AppManager.Logger.Log(LogLevel.Debug, "Caricamento asincrono a pagine", typeof(T).ToString());
            PersistUnit unit = new PersistUnit();
            unit.Name = _name;
            string cond;
            if (descending) cond = String.Format("id <= {0} AND id >= {1}", idfirst, idlast);
            else cond = String.Format("id >= {0} AND id <= {1}", idfirst, idlast);
            try
            {
                var cloug = await AppManager.PrimaryAdapter.ReadListAsync(unit, cond);

                foreach (var u in cloug)
                {
                    if (u.Blob != null)
                    {
                        T t = Serializzatore<T>.Deserializza(u.Blob, true);
                        if (!t.Equals((object)null))
                        {
                            t.Id = u.Uid.ToString();
                            t.LastSaved = u.LastMod;
                            t.NumCode = u.Id;
                            Device.BeginInvokeOnMainThread(() => carica(t));
                            // Each item is sent to carica before its unit is saved to
                            // SecondaryAdapter.
                            await AppManager.SecondaryAdapter.SaveAsync(u);
                        }
                    }
                }
            }
            catch(Exception ee)
            {
                MessagingCenter.Send(ee, "Error");
            }
            
        }


        /// <summary>
        /// Not supported by this store; calling it always throws.
        /// </summary>
        public void LoadLastItemsAsync(Carica aggiorna, DateTime data)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this store; calling it always throws.
        /// </summary>
        public Task<bool> LoadArchivedAsync(string archivio, Carica caricamento)
        {
            throw new NotSupportedException();
        }
    }
}
