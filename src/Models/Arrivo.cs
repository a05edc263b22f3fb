/*
 * Arrivo records a goods arrival and the lots that came with it. It holds the lots in two forms:
 * the IdLotti id list, which is serialized, and a Lotti collection of Lotto objects that JSON
 * ignores. The Lotti getter builds the collection from the ids through AppManager.Lotti.GetLotto,
 * and then a CollectionChanged handler keeps the ids in step with later adds and removes. Setting
 * IdLotti empties the collection, so the next read of Lotti rebuilds it from the new ids.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MelleZo.Models
{
    public class Arrivo : Item
    {
        private List<string> _idlotti;
        private ObservableCollection<Lotto> _lotti;
        private string _idFornitore;
        private decimal _peso;
        private decimal _tara;
        private string _idImballo;

        public Arrivo()
        {
            _idlotti = new List<string>();
            _lotti = new ObservableCollection<Lotto>();
            LottiResi = new ObservableCollection<Lotto>();
        }

        /// <summary>
        /// restituisce se stesso
        /// </summary>
        [JsonIgnore]
        public Arrivo Item { get { return this; } }

        /// <summary>
        /// Id lotti in questo base dati
        /// </summary>
        public List<string> IdLotti
        {
            get { return _idlotti; }
            set
            {
                _idlotti = value;
                // The handler is detached before Clear so that the Reset event does not wipe the
                // id list just assigned. The emptied collection then forces a rebuild on the next
                // read of Lotti.
                _lotti.CollectionChanged -= Lotti_CollectionChanged;
                _lotti.Clear();
            }
        }

        /// <summary>
        /// ajuste data arrivo o data documento dependendo da selezion
        /// </summary>
        [JsonIgnore]
        public override DateTime? DataRiferimento { 
            get {
                // With no IdDocumento, whether null or empty, the base date is used; otherwise the
                // arrival date is used.
                if (string.IsNullOrEmpty(IdDocumento))
                    return base.DataRiferimento;
                return DataArrivo;
            }
        }

        /// <summary>
        /// lotti restituiti al fornitore
        /// </summary>
        public ObservableCollection<Lotto> LottiResi { get; set; }

        /// <summary>
        /// Id lotti in questo base dati
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<Lotto> Lotti
        {
            get {
                // The cache is refilled only when it is empty, so an arrival whose ids resolve to
                // no lots runs the lookup again on every read. Ids that return null are skipped
                // but stay in _idlotti.
                if(_lotti.Count == 0)
                {
                    // The handler is detached while filling because each Add would otherwise
                    // append the lot's id to _idlotti again and duplicate every entry.
                    _lotti.CollectionChanged -= Lotti_CollectionChanged;
                    foreach (var s in _idlotti)
                    {
                        var lot = AppManager.Lotti.GetLotto(s);
                        if (lot != null)
                            _lotti.Add(lot);
                    }
                    _lotti.CollectionChanged += Lotti_CollectionChanged;
                }
                return _lotti;
            }
            set {
                // The value must be non-null. The old collection loses the handler, and the id
                // list is rebuilt from the new collection's contents, so the two start out
                // consistent.
                _lotti.CollectionChanged -= Lotti_CollectionChanged;
                _lotti = value;
                _idlotti = new List<string>();
                foreach (var lot in _lotti)
                    _idlotti.Add(lot.Id);
                _lotti.CollectionChanged += Lotti_CollectionChanged;
            }
        }

        private void Lotti_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset, raised for example by Clear, empties all ids. Remove deletes every id equal
            // to the removed lot's id, so duplicated ids all disappear. Replace and Move leave the
            // id list unchanged.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _idlotti.Clear();
                return; 
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach(var lot in e.OldItems)
                {
                    _idlotti.RemoveAll(o => o == (lot as Lotto).Id);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Lotto lot in e.NewItems)
                {
                    _idlotti.Add(lot.Id);
                }
            }
        }

        /// <summary>
        /// id cliente
        /// </summary>
        public string IdFornitore
        {
            get { return _idFornitore; }
            set { SetProperty(ref _idFornitore, value); }
        }

        /// <summary>
        /// peso somma dei lotti
        /// </summary>
        public decimal Peso
        {
            get { return _peso; }
            set { SetProperty(ref _peso, value); }
        }

        /// <summary>
        /// tara somma dei lotti
        /// </summary>
        public decimal Tara
        {
            get { return _tara; }
            set { SetProperty(ref _tara, value); }
        }

        /// <summary>
        /// eventuale imballo di riferimento
        /// </summary>
        public string IdImballo
        {
            get { return _idImballo; }
            set { SetProperty(ref _idImballo, value); }
        }

        /// <summary>
        /// Data documento di trasporto
        /// </summary>
        public DateTime? DataDocumento { get; set; }

        /// <summary>
        /// Numero documento di riferimento
        /// </summary>
        public string NumeroDocumento { get; set; }

        /// <summary>
        /// Data effettiva dell'arrivo al magazzino
        /// </summary>
        public DateTime DataArrivo { get; set; }

        /// <summary>
        /// restituisce netto
        /// </summary>
        [JsonIgnore]
        public decimal PesoNetto { get { return Peso - Tara; } }

        /// <summary>
        /// codice
        /// </summary>
        [JsonIgnore]
        public string CodiceArrivo { 
            get {
                // The year and NumCode are joined with a dot, and NumCode is zero-padded to five
                // digits, so 42 becomes "00042". PadLeft does not truncate, so numbers of six or
                // more digits appear in full.
                return DataArrivo.Year.ToString() + "." + NumCode.ToString().PadLeft(5, '0');
                }
        }

        /// <summary>
        /// causale spedizione
        /// </summary>
        public CausaleArrivo Causale { get; set; }

        /// <summary>
        /// eventuale id fattura 
        /// </summary>
        public string IdDocumento { get; set; }

        /// <summary>
        /// ragione sociale fornitore
        /// </summary>
        [JsonIgnore]
        public string FornitoreName { get => AppManager.Fornitori.GetItem(IdFornitore)?.Nome; }

        /// <summary>
        /// codice Anno e Numero
        /// </summary>
        [JsonIgnore]
        public string Codice
        {
            get
            {
                return DataArrivo.Year.ToString() + "." + NumCode.ToString().PadLeft(5, '0');
            }
        }

        public override int CompareTo(Item item)
        {
            var ita = item as Arrivo;
            if (ita != null)
            {
                // The other item's date is compared to this one, which reverses the natural order
                // so that later arrivals sort first. Non-arrival items fall back to the base
                // comparison.
                return ita.DataArrivo.CompareTo(DataArrivo);
            }
            return base.CompareTo(item);
        }

        [JsonIgnore]
        public override string Text { get => _idFornitore; set => IdFornitore = value; }

        [JsonIgnore]
        public override string Description
        {
            get
            {
                // This checks IdDocumento only for null, unlike DataRiferimento, so an empty id
                // still builds the document text. Causale is shown split at its camel-case
                // boundaries.
                var doc = "NON registrato";
                if(IdDocumento != null)
                {
                    doc = $"{Causale.ToString().SplitCamelCase()} n° {NumeroDocumento} del {DataDocumento:d}";
                }
                return $"Data: {DataArrivo:d} - Peso {Peso:n1} - Documento: {doc}";
            }
            set { }
        }


    }
}
