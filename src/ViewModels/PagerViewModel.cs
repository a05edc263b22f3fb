/*
 * Adds paging over Items: Page mirrors a window of up to 300 items starting at _current times 300.
 * Posizione, CurrentPage and NumPage describe that window. AddAll and InsertAll update both
 * collections, and ClearAll empties both. When loading signals completion with an item whose Id is
 * null and Text is "COMPLETED", SyncPage refills the first page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class PagerViewModel<V> : ItemsViewModel<V> where V : Item
    {
        public void ClearAll()
        {
            Items.Clear();
            Page.Clear();
        }

        public void InsertAll(V item, int index)
        {
            Items.Insert(index, item);
            // The item enters Page only if its index falls inside the currently shown window.
            if (index >= _current * perPage &&
                index < (_current + 1) * perPage)
                Page.Insert(index - (_current * perPage), item);
        }

        public void AddAll(V item)
        {
            Items.Add(item);
            // The index of the appended item decides whether it lands in the visible window.
            int index = Items.IndexOf(item);
            if (index >= _current * perPage &&
                index < (_current + 1) * perPage)
                Page.Add(item);
        }

        /// <summary>
        /// Refills Page with the first 300 items, resets to page one and notifies the bindings.
        /// </summary>
        public void SyncPage()
        {
            Page.Clear();
            int num = 0;
            foreach (var item in Items)
            {
                num++;
                if (num <= perPage)
                    Page.Add(item);
                else
                    break;
            }

            _current = 0;
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }

        public string Posizione  => $"{_current + 1}/{NumPage}";
        
        protected override void CaricamentoNew(Item item)
        {
            base.CaricamentoNew(item);
            if (item.Id == null && item.Text == "COMPLETED")
            {
                SyncPage();
            }
        }

        protected override void Caricamento(Item item)
        {
            base.Caricamento(item);
            if (item.Id == null && item.Text == "COMPLETED")
            {
                SyncPage();
            }
        }

        public int NumPage
        {
            get
            {
                // Ceiling division: 600 items give 2 pages, 601 give 3, and none give 0, so
                // Posizione then reads "1/0".
                int res = Items.Count / perPage;
                if (Items.Count % perPage == 0)
                    return res;
                else
                    return res + 1;
            }
        }

        int _current = 0;
        const int perPage = 300;

        public int CurrentPage => _current + 1;

        public ObservableCollection<V> Page { get; } = new ObservableCollection<V>();

        public void PrevPage()
        {
            // The guard keeps _current at 0 or above. Bindings are notified even when the page
            // does not move.
            if (_current > 0)
            {
                _current--;
                GoTo(_current);
            }
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }

        public void NextPage()
        {
            // The guard keeps _current at NumPage minus 1 or below.
            if (_current < NumPage - 1)
            {
                _current++;
                GoTo(_current);
            }
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }

        /// <summary>
        /// GoTo does not store page in _current, so a direct caller must set _current first for
        /// Posizione and the window checks in AddAll and InsertAll to agree.
        /// </summary>
        public void GoTo(int page)
        {
            Page.Clear();
            int minIndex = page * perPage;
            int maxIndex = minIndex + perPage;
            // The end is clamped to Items.Count, so 650 items on page index 2 show items 600 to
            // 649. A page past the end leaves Page empty.
            if (maxIndex > Items.Count)
                maxIndex = Items.Count;
            for (int i = minIndex; i < maxIndex; i++)
                Page.Add(Items[i]);
            OnPropertyChanged("Posizione");
            OnPropertyChanged("Page");
        }
    }
}
