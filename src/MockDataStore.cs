/*
 * Stores and loads items of type T through AppManager.PrimaryAdapter. Each item is wrapped in a
 * PersistUnit named after the store, and the item itself is serialized into Blob by
 * Serializzatore. InitAsync must run first, because it sets _name and _finfo, which every other
 * method copies into the units it builds. The loaders push results to a Carica callback instead of
 * returning them. Several of them wrap the stream in a "NUMLOAD" marker Item that carries a count
 * and a closing "COMPLETED" marker. Units with a non-empty UserNameLock count as archived: that
 * value is mapped to Item.Archivied, and list reads leave those units out unless
 * AppManager.CaricaArchiviati is set.
 */
using System;
using System.Collections;
using MelleZo;
using MelleZo.Persist;
using System.Collections.Generic;

using System.Linq;


using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MelleZo.MockDataStore<MelleZo.Item>))]

namespace MelleZo
{
    /// <summary>
    /// T is limited to Item so the store can read and write Id, LastSaved, NumCode, Archivied and
    /// Text. Marker items are plain Item instances passed to the same Carica callback as real T
    /// items.
    /// </summary>
    public class MockDataStore<T> : IDataStore<T> where T:Item
    {
        /// <summary>
        /// Store name used as PersistUnit.Name in every adapter call. It stays null until InitAsync
        /// has run.
        /// </summary>
        string _name;
        /// <summary>
        /// Optional extra field descriptors attached to saved units. While this is null, the
        /// fieldValues passed to AddItemAsync and UpdateItemAsync are ignored.
        /// </summary>
        List<PersistFieldInfo> _finfo = null;

        public MockDataStore()
        {

        }

        //Funzione di inizializzazione del contenitore dati. Se il contenitore non esiste viene creato.
        public async Task InitAsync(string store_name, List<PersistFieldInfo> info = null)
        {
            // Both fields are set before the adapter call, so they stay set even if the "CHECKPU"
            // command throws.
            _finfo = info;
            _name = store_name;
            var pu = new PersistUnit { Name = _name };
            if (_finfo != null)
                pu.FieldsInfo = _finfo;

            await AppManager.PrimaryAdapter.ExecuteSpecialAsync("CHECKPU", pu);
        }

        //Funzione Asincrona per l'aggiunta di un nuovo elemento. Viene predisposto l'oggetto item per il salvataggio con il Datastore.
        //E' possibile inserire ulteriori informazioni mediante la proprietà FieldValue indicando un Hashtable con chiave => valore dei campi aggiuntivi.
        public async Task<bool> AddItemAsync(T item, Hashtable fieldValues = null)
        {
            // An empty Id is replaced by a new GUID. A non-empty Id must already be GUID text, or
            // Guid.Parse below throws FormatException.
            if (string.IsNullOrEmpty(item.Id)) item.Id = Guid.NewGuid().ToString();
            // The timestamp is set before serialization, so the blob and the unit's LastMod carry
            // the same value.
            item.LastSaved = DateTime.Now;

            byte[] blob = Serializzatore<T>.Serializza(item, true);


            PersistUnit pu = new PersistUnit();
            pu.Name = _name;
            pu.Uid = Guid.Parse(item.Id);
            pu.Blob = blob;
            pu.Version = "1";
            pu.LastMod = item.LastSaved;
            pu.Status = PersistUnitStatus.New;

            // Extra values travel only when field descriptors exist and the hashtable has at least
            // one entry.
            if (_finfo != null)
            {
                pu.FieldsInfo = _finfo;
                if (fieldValues != null && fieldValues.Count > 0)
                    pu.FieldsValue = fieldValues;
            }

            //Invio asincrono
            var result = await AppManager.PrimaryAdapter.SaveAsync(pu);

            // The numeric Id the adapter returns becomes NumCode. The paging in
            // LoadAsyncItemsAsync orders and ranges units by this number.
            item.NumCode = result.Id;

            // Success is always reported as true; failures reach the caller only as exceptions
            // from the adapter.
            return true;
        }

        //Funzione Asincrona per l'aggiornamento di un elemento. Viene predisposto l'oggetto item per il salvataggio con il Datastore.
        //E' possibile inserire ulteriori informazioni mediante la proprietà FieldValue indicando un Hashtable con chiave => valore dei campi aggiuntivi.
        //N.B. Gli error di concorrenza vengono gestiti all'interno dell'adapter tramite la data di ultima modifica inserita in fase di add.
        //Gli elementi archiviati possono essere modificati solo dalle postazioni amministrative e dirigenziali
        public async Task<bool> UpdateItemAsync(T item, Hashtable fieldValues = null)
        {
            // An archived item, meaning one with a non-empty Archivied, can be updated only from
            // an Amministrativa or Dirigente post. Any other post gets an ArgumentException before
            // anything is sent.
            if(!string.IsNullOrEmpty(item.Archivied) &&
                AppManager.Postazione != TipoPostazione.Amministrativa &&
                AppManager.Postazione != TipoPostazione.Dirigente)
                throw new ArgumentException("Impossibile modificare un elemento archiviato");

            byte[] blob = Serializzatore<T>.Serializza(item, true);

            PersistUnit pu = new PersistUnit();
            pu.Name = _name;
            pu.Uid = Guid.Parse(item.Id);
            pu.Blob = blob;
            // LastMod is the LastSaved value the item was loaded or last saved with; this method
            // does not refresh it before sending.
            pu.LastMod = item.LastSaved;

            pu.Version = "1";
            pu.Status = PersistUnitStatus.Updated;

            if (_finfo != null)
            {
                pu.FieldsInfo = _finfo;
                if (fieldValues != null && fieldValues.Count > 0)
                    pu.FieldsValue = fieldValues;
            }

            // The archive marker is written back into UserNameLock, so the stored unit keeps the
            // archive state it had when loaded.
            pu.UserNameLock = item.Archivied;

            //Invio asincrono
            var result = await AppManager.PrimaryAdapter.SaveAsync(pu);

            // The stamp returned by the adapter replaces LastSaved, so a later update of the same
            // instance sends the new value rather than the old one.
            item.LastSaved = result.LastMod;

            return await Task.FromResult(true);
        }

        //Funzione Asincrona per la cancellazione dal datastore. Viene predisposto l'unit di persistenza per la cancellazione.
        //N.B. In caso di concorrenza deve essere previsto un meccanismo di concorrenza pessimistico per infrangere l'eventuale lock impedendo
        //l'intervento di modifica.
        public async Task<bool> DeleteItemAsync(string id)
        {
            // Deletion is limited to Amministrativa and Dirigente posts, except in the store named
            // "UWP_timeline_visit", where any post may delete.
            if (AppManager.Postazione != TipoPostazione.Amministrativa && AppManager.Postazione != TipoPostazione.Dirigente && _name != "UWP_timeline_visit") throw new InvalidOperationException("Non si hanno i diritti sufficienti per completare l'operazione.");
            PersistUnit pu = new PersistUnit();
            pu.Name = _name;
            pu.Uid = Guid.Parse(id);
            pu.Status = PersistUnitStatus.Unmodified;

            var result = await AppManager.PrimaryAdapter.DeleteAsync(pu);

            // The adapter reports success as the string "True". Any other string becomes the
            // message of the thrown InvalidOperationException.
            if (result != "True")
            {
                //Gestione eventuali messaggi di errore
                throw new InvalidOperationException(result);
            }

            return true;
        }

        //Funzione di caricamento di un singolo elemento.
        //N.B. Qualora si voglio implementare meccanismi di concorrenza pessimistica deve essere prevista in questo momento di caricamento
        //un eventuale lock applicativo.
        public async Task<T> GetItemAsync(string id)
        {
            PersistUnit pu = new PersistUnit();
            pu.Name = _name;
            pu.Uid = Guid.Parse(id);

            var result = await AppManager.PrimaryAdapter.ReadAsync(pu);

            // A unit with no blob is treated as not found, and default(T), which is null for this
            // class type, is returned.
            if (result.Blob == null) return default(T);

            T item = Serializzatore<T>.Deserializza(result.Blob, true);
            // Id, LastSaved, NumCode and Archivied are overwritten from the unit's own columns, so
            // these columns win over whatever the blob held.
            item.Id = result.Uid.ToString();
            item.LastSaved = result.LastMod;
            item.NumCode = result.Id;
            item.Archivied = result.UserNameLock;
            return item;
        }

        //Funzione di caricamento dei dati del datastore. Viene recuperata dal datastore la lista dei byte[].
        //Per ogni item viene chiamata ciclicamente la funzione di Callback che può applicare filtri o modifiche sulla collection
        //o ritornare comunque un elemento per aggiungerlo alla lista.
        private async Task GetItemsAsync(Carica carica)
        {
            //Carico tutta la pagina
            AppManager.Logger.Log(LogLevel.Debug, "Caricamento asincrono", typeof(T).ToString());

            PersistUnit pu = new PersistUnit();
            pu.Name = _name;

            List<PersistUnit> result;
            // Without CaricaArchiviati, the condition keeps only units whose UserNameLock is null
            // or empty, that is, non-archived ones.
            if (AppManager.CaricaArchiviati)
                result = await AppManager.PrimaryAdapter.ReadListAsync(pu);
            else
                result = await AppManager.PrimaryAdapter.ReadListAsync(pu, "(UserNameLock IS NULL OR UserNameLock = '' )");

            //Invio numcode per caricatore
            carica(new Item { Text = "NUMLOAD", NumCode = result.Count });

            //Deserializzazione risultato
            foreach (var el in result)
            {
                //Avvalorazione elemento
                if (el.Blob != null)
                {
                    T item = Serializzatore<T>.Deserializza(el.Blob, true);
                    if (!item.Equals(null))
                    {
                        item.Id = el.Uid.ToString();
                        item.LastSaved = el.LastMod;
                        item.NumCode = el.Id;
                        item.Archivied = el.UserNameLock;
                        carica(item);
                    }
                }
            }
            carica(new Item { Text = "COMPLETED" });
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or catch its errors. Failures
        /// surface only through the "Error" message sent in the catch block. Items go out through
        /// carica, while rimuovi receives items to drop, and only in the annoRegolato mode.
        /// </summary>
        public async void LoadAsyncItemsAsync(Carica carica, Carica rimuovi, bool descending = false, bool annoRegolato = false, int lastCreated = 0)
        {
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "Inizio caricamento asincrono", typeof(T).ToString());

                PersistUnit pu = new PersistUnit();
                pu.Name = _name;

                object result = null;


                // A positive lastCreated takes priority over annoRegolato, and is passed to the
                // "LISTUIDLAST" command as IdReference.
                if (lastCreated > 0)
                {
                    pu.IdReference = lastCreated;
                    result = await AppManager.PrimaryAdapter.ExecuteSpecialAsync("LISTUIDLAST", pu);
                }
                else if (annoRegolato)
                {
                    // The window runs from 1 January of the current year up to today plus one
                    // year, not up to the start of next year. For example, today 10 May gives Data
                    // >= 1 January this year and Data < 10 May next year.
                    const int annoSucc = 1;

                    // The per-store minimum NumCode from AnnoManager serves both as the upper id
                    // bound for removals and as the reference for "LISTUIDMIN".
                    int min = AppManager.AnnoManager.GetCurrentMinNumCode(_name);
                    pu.IdReference = min;

                    var dateSucc = DateTime.Today.AddYears(annoSucc);
                    var dateOggi = new DateTime(DateTime.Today.Year, 1, 1);

                    var messageParamsArray = new string[]
                    {
                        $"Data >= {Date(dateOggi)}",
                        $"Data < {Date(dateSucc)}",
                        $"id < {min}"
                    };
                    var messageParamsList = new List<string>(messageParamsArray);

                    // The three conditions are ANDed by GetItemsAsyncDirect. Each matching item,
                    // meaning one in the window with id below min, is passed to rimuovi before the
                    // new list is requested.
                    var genList = await GetItemsAsyncDirect(messageParamsList.ToArray());

                    foreach (var e in genList)
                    {
                        rimuovi(e);
                    }

                    result = await AppManager.PrimaryAdapter.ExecuteSpecialAsync("LISTUIDMIN", pu);
                }
                else
                {
                    result = await AppManager.PrimaryAdapter.ExecuteSpecialAsync("LISTUID", pu);
                }


                // The special command returns one of two shapes: a ready List of PersistUnit, or a
                // RestResult whose Result holds a serialized PersistUnit array.
                if (result.GetType() == typeof(List<PersistUnit>))
                {
                    var unitList = result as List<PersistUnit>;

                    result = null;

                    //Invio numcode per caricatore
                    carica(new Item { Text = "NUMLOAD", NumCode = unitList.Count });

                    //Deserializzazione risultato
                    if (unitList.Count > 0 && unitList[0].Blob != null && unitList[0].Blob.Length > 0)
                    {
                        var itemList = Serializzatore<T>.DeserializzaListaParallel<T>(unitList, true);
                        foreach (var item in itemList)
                        {
                            carica(item);
                        }
                    }

                    carica(new Item { Text = "COMPLETED" });

                    unitList = null;

                    // This early return skips the COMPLETED marker and the log line at the end of
                    // the method, since COMPLETED was already sent above.
                    return;
                }
                else
                {
                    //Messaggio da pagina pagina
                    var res = result as RestResult;
                    // The unit array decoded here is used only for counting and for its Ids. Item
                    // data is fetched again later through direct reads or pages.
                    var unitList = Serializzatore<PersistUnit[]>.Deserializza(res.Result, true).ToList();

                    // Below 200 units, paging is skipped and the whole store is read in one direct
                    // call; archived units are filtered unless CaricaArchiviati is set. NUMLOAD
                    // then carries the item count rather than the unit count.
                    if (unitList.Count < 200)
                    {
                        var itemList = await GetItemsAsyncDirect(AppManager.CaricaArchiviati ? null : new[] { "UserNameLock IS NULL OR UserNameLock = ''" });

                        carica(new Item { Text = "NUMLOAD", NumCode = itemList.Count });

                        foreach (var item in itemList)
                        {
                            carica(item);
                        }

                        carica(new Item { Text = "COMPLETED" });

                        unitList = null;

                        return;
                    }

                    var ul = unitList.ToArray();

                    // Sorting by Id makes each block of 200 consecutive entries define a
                    // contiguous id range for GetPageAsync.
                    if (descending)
                        ul = ul.OrderByDescending(o => o.Id).ToArray();
                    else
                        ul = ul.OrderBy(o => o.Id).ToArray();

                    //Caricamento per pagine interne di 200 elementi
                    carica(new Item { Text = "NUMLOAD", NumCode = ul.Length });
                    // Full pages are taken while i <= Length. With 450 units, pages cover indexes
                    // 0–199 and 200–399, the loop stops at i = 600, and the remainder step below
                    // covers 400–449.
                    const int pageNum = 200;
                    int i;
                    for (i = pageNum; i <= ul.Length; i += pageNum)
                    {
                        var idlast = ul[i - 1].Id;
                        var idfirst = ul[i - pageNum].Id;
                        // Pages are awaited one after another, so items reach carica in page
                        // order. In descending order idfirst is the higher id, which matches the
                        // comparison order GetPageAsync uses.
                        await GetPageAsync(idfirst, idlast, carica, descending);
                        AppManager.Logger.Log(LogLevel.Debug, "Completamento caricamento asincrono pagina " + (i / pageNum).ToString(), typeof(T).ToString());
                    }

                    //Recupero ultima pagina
                    i = i - pageNum;

                    // When the length is an exact multiple of 200, i ends equal to Length and no
                    // remainder page is read. With 400 units, i returns to 400 and the test fails.
                    if (ul.Length > i)
                    {
                        await GetPageAsync(ul[i].Id, ul[ul.Length - 1].Id, carica, descending);
                    }
                }

                carica(new Item { Text = "COMPLETED" });

                AppManager.Logger.Log(LogLevel.Debug, "Completamento caricamento asincrono", typeof(T).ToString());
            }
            catch (Exception ex)
            {
                // The exception itself is sent as the MessagingCenter sender with message "Error",
                // and the send is marshalled to the UI thread.
                await Task.Factory.StartNew(() => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ex, "Error")));
            }
        }

        public string Date(DateTime data)
        {
            // Builds a quoted date literal for conditions. Month and day are zero-padded and the
            // year is not, so March 5 becomes '<year>-03-05'.
            return string.Format("'{0}-{1}-{2}'", data.Year, data.Month.ToString().PadLeft(2, '0'), data.Day.ToString().PadLeft(2, '0'));
        }

        public async void LoadLastItemsAsync(Carica aggiorna, DateTime data)
        {
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "Inizio caricamento asincrono", typeof(T).ToString());

                PersistUnit pu = new PersistUnit();
                pu.Name = _name;

                string strHaving;
                // Month and day are not padded here, unlike Date, so March 5 is written as
                // '<year>-3-5'.
                if (!AppManager.CaricaArchiviati)
                    strHaving = string.Format("LastMod >= '{0}-{1}-{2}' AND (UserNameLock IS NULL OR UserNameLock = '' )", data.Year, data.Month, data.Day);
                else
                    strHaving = string.Format("LastMod >= '{0}-{1}-{2}'", data.Year, data.Month, data.Day);

                // Only units modified on or after the given day are read. This loader sends a
                // COMPLETED marker at the end but no NUMLOAD marker.
                List<PersistUnit> result = await AppManager.PrimaryAdapter.ReadListAsync(pu, strHaving);

                //Deserializzazione risultato
                foreach (var el in result)
                {
                    //Avvalorazione elemento
                    if (el.Blob != null)
                    {
                        T item = Serializzatore<T>.Deserializza(el.Blob, true);
                        if (!item.Equals(null))
                        {
                            item.Id = el.Uid.ToString();
                            item.LastSaved = el.LastMod;
                            item.NumCode = el.Id;
                            item.Archivied = el.UserNameLock;
                            aggiorna(item);
                        }
                    }
                }


                aggiorna(new Item { Text = "COMPLETED" });

                AppManager.Logger.Log(LogLevel.Debug, "Completamento caricamento asincrono", typeof(T).ToString());
            }
            catch (Exception ex)
            {
                await Task.Factory.StartNew(() => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ex, "Error")));
            }
        }

        //Funzione di accesso diretto al datastore per il caricamento di alcuni elementi
        public async Task<List<T>> GetItemsAsyncDirect(string[] param)
        {
            var items = new List<T>();

            PersistUnit pu = new PersistUnit();
            pu.Name = _name;

            // Each condition is wrapped in parentheses and joined with AND. For example, ["a",
            // "b"] becomes " (a) AND (b)".
            if (param != null && param.Length > 0)
            {
                string having = "";

                for (int i = 0; i < param.Length; i++)
                {
                    if (i > 0)
                        having = having + " AND (" + param[i] + ")";
                    else
                        having = having + " (" + param[i] + ")";
                }

                try
                {
                    var result = await AppManager.PrimaryAdapter.ReadListAsync(pu, having);

                    var itemList = Serializzatore<T>.DeserializzaListaParallel<T>(result, true);
                    return itemList;
                }
                catch (Exception ex)
                {
                    // On failure the error is published and control falls through to return the
                    // empty list, so callers cannot tell a failed read from an empty result.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ex, "Error"));
                }
            }
            else
            {
                // With null or empty param no condition is applied, so archived units are returned
                // too.
                try
                {
                    var result = await AppManager.PrimaryAdapter.ReadListAsync(pu);

                    var itemList = Serializzatore<T>.DeserializzaListaParallel<T>(result, true);
                    return itemList;
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ex, "Error"));
                }
            }

            return items;
        }

        //Funzione di Caricamento di una pagina specifica
        private async Task GetPageAsync(int idfirst, int idlast, Carica carica, bool descending = false)
        {
            AppManager.Logger.Log(LogLevel.Debug, "Caricamento asincrono a pagine", typeof(T).ToString());

            PersistUnit pu = new PersistUnit();
            pu.Name = _name;

            string strHaving;
            // The id range is inclusive at both ends. In descending mode idfirst is the larger id,
            // so the comparisons are swapped to keep the range valid.
            if (AppManager.CaricaArchiviati)
            {
                if (descending)
                    strHaving = string.Format("id <= {0} AND id >= {1}", idfirst, idlast);
                else
                    strHaving = string.Format("id >= {0} AND id <= {1}", idfirst, idlast);
            }
            else
            {
                if (descending)
                    strHaving = string.Format("id <= {0} AND id >= {1} AND (UserNameLock IS NULL OR UserNameLock = '' )", idfirst, idlast);
                else
                    strHaving = string.Format("id >= {0} AND id <= {1} AND (UserNameLock IS NULL OR UserNameLock = '' )", idfirst, idlast);
            }

            List<PersistUnit> result = await AppManager.PrimaryAdapter.ReadListAsync(pu, strHaving);

            //Deserializzazione risultato
            foreach (var el in result)
            {
                //Avvalorazione elemento
                if (el.Blob != null)
                {
                    try
                    {
                        T item = Serializzatore<T>.Deserializza(el.Blob, true);
                        if (!item.Equals(null))
                        {
                            item.Id = el.Uid.ToString();
                            item.LastSaved = el.LastMod;
                            item.NumCode = el.Id;
                            item.Archivied = el.UserNameLock;
                            carica(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception propagates out of the page. LoadAsyncItemsAsync then stops
                        // paging and reports it through its catch block.
                        throw ex;
                    }
                }
            }

            //Fine caricamento pagina
        }

        //Deserializzazione di una pagina di elementi gia' letti
        private void ReadPage(PersistUnit[] lista, Carica carica)
        {
            // Applies to units already read the same mapping used by the other loaders: blob
            // contents first, then Id, LastSaved, NumCode and Archivied from the unit columns.
            foreach (var el in lista)
            {
                //Avvalorazione elemento
                if (el.Blob != null)
                {
                    T item = Serializzatore<T>.Deserializza(el.Blob, true);
                    if (!item.Equals(null))
                    {
                        item.Id = el.Uid.ToString();
                        item.LastSaved = el.LastMod;
                        item.NumCode = el.Id;
                        item.Archivied = el.UserNameLock;
                        carica(item);
                    }
                }
            }
        }

        /// <summary>
        /// Json.NET settings that leave out properties whose value is null when serializing.
        /// </summary>
        static JsonSerializerSettings setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public async Task<bool> LoadArchivedAsync(string strarchivio, Carica carica)
        {
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "Inizio caricamento archiviati", typeof(T).ToString());

                PersistUnit pu = new PersistUnit();
                pu.Name = _name;

                // Single quotes in the archive name are doubled before it is embedded in the
                // condition, so a'b becomes 'a''b'. A null name leaves the quotes empty.
                var messageParams = string.Format("UserNameLock = '{0}'", strarchivio?.Replace("'", "''"));
                // Only units locked with exactly this archive name are read, whatever
                // CaricaArchiviati says. No NUMLOAD or COMPLETED marker is sent.
                var result = await AppManager.PrimaryAdapter.ReadListAsync(pu, messageParams);

                //Deserializzazione risultato
                foreach (var el in result)
                {
                    //Avvalorazione elemento
                    if (el.Blob != null)
                    {
                        T item = Serializzatore<T>.Deserializza(el.Blob, true);
                        if (!item.Equals(null))
                        {
                            item.Id = el.Uid.ToString();
                            item.LastSaved = el.LastMod;
                            item.NumCode = el.Id;
                            item.Archivied = el.UserNameLock;
                            carica(item);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await Task.Factory.StartNew(() => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ex, "Error")));
            }
            // True is returned even after a caught failure, so errors reach the caller only
            // through the "Error" message.
            return await Task.FromResult(true);
        }
    }
}
