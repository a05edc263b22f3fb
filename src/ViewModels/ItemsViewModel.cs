/*
 * Provides a generic list of stored items, kept sorted in an ObservableCollection and backed by a
 * data store, with Xamarin.Forms MessagingCenter passing changes between view models. InitAsync
 * must run first: it subscribes the Add, Edit and Delete handlers under SubscribeString and opens
 * the store named DataStoreName with the extra fields in _info. Each handler writes to the store,
 * updates Items, and then sends Post… and ModifyList… messages that other view models react to. A
 * full load streams items into Caricamento, where marker items with a null Id carry the expected
 * count and the end of the load. CaricamentoNew merges items that changed since the last load.
 */
using MelleZo.Models;
using MelleZo.Persist;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class ItemsViewModel<T> : INotifyPropertyChanged, ILodingItems where T : Item
    {
        /// <summary>
        /// These are the extra fields the store keeps beside each item for filtered direct reads.
        /// The field is null here, subclasses fill it, and FillFields supplies a value for each
        /// entry.
        /// </summary>
        protected List<PersistFieldInfo> _info;
        bool _isBusy;
        /// <summary>
        /// _numLoad is the count announced by the NUMLOAD marker and _loaded is the number of items
        /// received since then; together they give PercentualeLoaded.
        /// </summary>
        int _numLoad, _loaded;
        /// <summary>
        /// This is the time of the last load. LoadLastItemsCommand asks the store for changes made
        /// after it.
        /// </summary>
        DateTime _lastLoad;
        List<T> _lastLoaded = new List<T>();

        public ItemsViewModel()
        {
            Items = new ObservableCollection<T>();
            DataStore = new MockDataStore<T>();
            LoadItemsCommand = new Command(LoadItems);
            LoadLastItemsCommand = new Command(() =>
            {
                // The previous time is read before it is replaced, so the request covers the gap
                // up to now and the next request starts from this moment.
                var data = _lastLoad;
                _lastLoad = DateTime.Now;
                // A new list is made instead of clearing the old one, because the previous list
                // was already handed to listeners in the LastLoaded message.
                _lastLoaded = new List<T>();
                DataStore.LoadLastItemsAsync(CaricamentoNew, data);
            });
        }

        public string Title { get; set; }
        public string SubscribeString { get; set; }
        public string DataStoreName { get; set; }
        public bool LoadDescending { get; set; }
        public bool AnnoRegolato { get; set; }
        public ObservableCollection<T> Items { get; }
        public IDataStore<T> DataStore { get; }
        public Command LoadItemsCommand { get; set; }
        public Command LoadLastItemsCommand { get; set; }
        public bool LoadComplete { get; private set; }
        /// <summary>
        /// Progress runs from 0 to 1. It is 1 once loading is complete, 0 before the count arrives,
        /// and capped at 1 otherwise, so 30 of 120 items gives 0.25.
        /// </summary>
        public double PercentualeLoaded => LoadComplete ? 1 : _numLoad == 0 ? 0 : Math.Min(1, (double)_loaded / _numLoad);

        public bool IsBusy
        {
            get => _isBusy;
            set { _isBusy = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. An error while opening the store is
        /// caught, IsBusy is cleared and the error is sent as an "Error" message.
        /// </summary>
        public virtual async void InitAsync(bool start_load = false)
        {
            Subscribe("Add", Aggiungi);
            Subscribe("Edit", Modifica);
            Subscribe("Delete", Elimina);
            if (start_load)
            {
                LoadComplete = false;
                IsBusy = true;
            }
            try
            {
                await DataStore.InitAsync(DataStoreName, _info);
                // The load starts only after the store has been opened.
                if (start_load)
                    LoadItemsCommand.Execute(null);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                MessagingCenter.Send(ex, "Error");
            }
        }

        void Subscribe(string azione, Func<T, Task> esegui)
        {
            // Unsubscribing first means a repeated InitAsync does not register the same handler
            // twice.
            MessagingCenter.Unsubscribe<T>(this, azione + SubscribeString);
            MessagingCenter.Subscribe<T>(this, azione + SubscribeString, async item =>
            {
                try
                {
                    await esegui(item);
                    // Post and ModifyList are sent only when the handler succeeds. If it throws,
                    // only "Error" is sent and the list may already be partly updated.
                    MessagingCenter.Send(item, "Post" + azione + SubscribeString);
                    MessagingCenter.Send(item, "ModifyList" + SubscribeString);
                }
                catch (Exception ex)
                {
                    MessagingCenter.Send(ex, "Error");
                }
            });
        }

        async Task Aggiungi(T item)
        {
            await DataStore.AddItemAsync(item, FillFields(item, _info));
            Inserisci(item);
        }

        async Task Modifica(T item)
        {
            await DataStore.UpdateItemAsync(item, FillFields(item, _info));
            // Removing by Id and then inserting puts the edited item in its new sorted place. It
            // also adds the item when it was not listed before.
            Rimuovi(item);
            Inserisci(item);
        }

        async Task Elimina(T item)
        {
            await DataStore.DeleteItemAsync(item.Id);
            Rimuovi(item);
        }

        void Inserisci(T item)
        {
            // A binary search finds the first position whose item compares greater than the new
            // one, so equal items keep their insertion order. In [1,3,3,5] a new 3 goes to index
            // 3.
            int da = 0, a = Items.Count;
            while (da < a)
            {
                int mezzo = (da + a) / 2;
                if (Items[mezzo].CompareTo(item) <= 0)
                    da = mezzo + 1;
                else
                    a = mezzo;
            }
            Items.Insert(da, item);
        }

        /// <summary>
        /// The match is by Id rather than by reference, because edited items usually arrive as
        /// copies. If no item has that Id, nothing changes.
        /// </summary>
        void Rimuovi(Item item)
        {
            var old = Items.FirstOrDefault(o => o.Id == item.Id);
            if (old != null)
                Items.Remove(old);
        }

        void LoadItems()
        {
            IsBusy = true;
            LoadComplete = false;
            // Counters, the list and the last-load time are reset before the store starts calling
            // back.
            _numLoad = _loaded = 0;
            _lastLoad = DateTime.Now;
            Items.Clear();
            // Items arrive through Caricamento. Rimuovi is passed as well, which lets the store
            // drop listed items by Id during the load.
            DataStore.LoadAsyncItemsAsync(Caricamento, Rimuovi, LoadDescending, AnnoRegolato);
        }

        /// <summary>
        /// The base version has no extra fields. An override must add a value for each field its
        /// _info declares.
        /// </summary>
        protected virtual Hashtable FillFields(T item, List<PersistFieldInfo> info)
        {
            return new Hashtable();
        }

        protected virtual void Caricamento(Item item)
        {
            // Marker items have a null Id. NUMLOAD carries the expected total in NumCode and
            // restarts the received count.
            if (item.Id == null && item.Text == "NUMLOAD")
            {
                _numLoad = item.NumCode;
                _loaded = 0;
            }
            else if (item.Id == null && item.Text == "COMPLETED")
            {
                LoadComplete = true;
                IsBusy = false;
                // A snapshot of the whole list is sent, and this is the message that
                // AggiornaListaLocale waits for.
                MessagingCenter.Send(Items.ToList(), "Completed" + SubscribeString);
            }
            else if (item is T t)
            {
                Inserisci(t);
                _loaded++;
            }
            // Progress is announced after every callback, including the two markers.
            OnPropertyChanged(nameof(PercentualeLoaded));
        }

        protected virtual void CaricamentoNew(Item item)
        {
            if (item.Id == null && item.Text == "COMPLETED")
                MessagingCenter.Send(_lastLoaded, "LastLoaded" + SubscribeString);
            else if (item is T t)
            {
                // Removing and then inserting replaces any older copy with the same Id and keeps
                // the list sorted.
                Rimuovi(t);
                Inserisci(t);
                _lastLoaded.Add(t);
            }
        }

        public virtual T Duplica(T item)
        {
            return Serializzatore<T>.BinaryClone(item);
        }

        public virtual RegolazioneAnno GetChiusuraAnno(int anno, string newstore = null)
        {
            return new RegolazioneAnno { Anno = anno, Codice = DataStoreName };
        }

        public async Task<List<T>> GetDirectList(DateTime ini, DateTime fin, string[] filtri = null)
        {
            // The range is half-open over whole days, so all of fin's day is included. An ini and
            // a fin on the same day, at any times, give Data >= that day and Data < the next day.
            var condizioni = new List<string> { "Data >= " + DataStore.Date(ini.Date), "Data < " + DataStore.Date(fin.Date.AddDays(1)) };
            if (filtri != null)
                condizioni.AddRange(filtri);
            return await DataStore.GetItemsAsyncDirect(condizioni.ToArray());
        }

        //Salva il documento: modifica di quello già in archivio (stesso Id), altrimenti nuovo; salvato, non è più nuovo
        public void SalvaDocumento(T documento)
        {
            // The action is Edit when the Id is already in Items and Add otherwise. A null or
            // empty Id always leads to Add.
            string azione = GetItem2(documento.Id) != null ? "Edit" : "Add";
            if (documento is Models.Documenti.DocumentoBase doc)
                doc.Nuovo = false;
            MessagingCenter.Send(documento, azione + SubscribeString);
        }

        //Aggiunge subito l'elemento alla lista e lo salva in archivio
        public async void AddItem(T item)
        {
            // The item is listed before the store call so the page shows it at once. If the store
            // call fails, the item stays listed and only "Error" is sent.
            Inserisci(item);
            try
            {
                await DataStore.AddItemAsync(item, FillFields(item, _info));
                MessagingCenter.Send(item, "ModifyList" + SubscribeString);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");
            }
        }

        //Toglie subito l'elemento dalla lista e lo elimina dall'archivio
        public async void RemoveItem(T item)
        {
            // The item leaves the list before the store call. If the store call fails, it stays
            // out of the list and only "Error" is sent.
            Rimuovi(item);
            try
            {
                await DataStore.DeleteItemAsync(item.Id);
                MessagingCenter.Send(item, "ModifyList" + SubscribeString);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");
            }
        }

        //Salva le modifiche dell'elemento (nuovo se non ancora in archivio)
        public void EditItem(T item)
        {
            // This goes through the Edit handler, which updates the store and then removes and
            // reinserts the item by Id.
            MessagingCenter.Send(item, "Edit" + SubscribeString);
        }

        //Rilegge la lista dall'archivio; termina a caricamento completo
        public Task AggiornaListaLocale(bool ricarica)
        {
            if (!ricarica)
                return Task.CompletedTask;
            // The subscription is made before the load starts, so the Completed message cannot be
            // missed. A private object acts as the subscriber, so only this waiter is removed
            // afterwards.
            var fatto = new TaskCompletionSource<bool>();
            var chi = new object();
            MessagingCenter.Subscribe<List<T>>(chi, "Completed" + SubscribeString, l =>
            {
                MessagingCenter.Unsubscribe<List<T>>(chi, "Completed" + SubscribeString);
                fatto.TrySetResult(true);
            });
            // The returned task finishes only when the COMPLETED marker arrives, so it never
            // finishes if the load stops before that marker.
            LoadItemsCommand.Execute(null);
            return fatto.Task;
        }

        public T GetItem(string id)
        {
            return Items.FirstOrDefault(o => o.Id == id);
        }

        public T GetItem2(string id)
        {
            // A null or empty id returns null without searching the list.
            return string.IsNullOrEmpty(id) ? null : GetItem(id);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
