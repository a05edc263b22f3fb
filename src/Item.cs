/*
 * Base class for stored records: id, operation id, save time and archive marker, display text, and
 * property-change notification for bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelleZo
{
    public class Item : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string IdOperazione { get; set; }
        public virtual int NumCode { get; set; }
        public DateTime LastSaved { get; set; }
        public string Archivied { get; set; }
        public virtual string Text { get; set; }
        public virtual string Description { get; set; }
        public virtual DateTime? DataRiferimento => null;

        /// <summary>
        /// Compares by Text in the current culture, ignoring case. A null item, or null Text, sorts
        /// before any non-null text.
        /// </summary>
        public virtual int CompareTo(Item item)
        {
            return string.Compare(Text, item?.Text, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns false and raises nothing when the value is equal by the default comparer.
        /// Otherwise it stores the value, runs onChanged, and only then raises PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
