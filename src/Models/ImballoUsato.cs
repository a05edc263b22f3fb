/*
 * Models one packaging line on a document: which packaging is used, how many units, under which
 * packaging reason, and what it costs. The packaging object is resolved lazily from the shared
 * packaging registry by id, and a serialized backup copy is returned when the lookup finds
 * nothing. Assigning the packaging copies its code and id and fills price and unit deposit only
 * while they are still zero. The reason and the returned flag decide whether the line yields a
 * taxable amount, VAT or a deposit, and their setters raise change notifications for the derived
 * display strings.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class ImballoUsato : Item
    {
        private string _idImballo;
        private Imballo _imballo;
        private decimal _numcolli;
        private CausaleImballaggio _causale;
        private bool _reso;

        public string IdImballo
        {
            get
            {
                return _idImballo;
            }

            set
            {
                _idImballo = value;
            }
        }

        public Imballo ImballoBackup { get; set; }
        [JsonIgnore]
        public Imballo Imballo
        {
            get
            {
                // The registry is queried only while nothing is cached; when it returns null, the
                // backup captured at an earlier successful lookup or assignment is returned
                // instead.
                if (_imballo == null)
                    _imballo = AppManager.Imballi.GetItem(_idImballo);
                if (_imballo == null)
                    return ImballoBackup;
                // A successful lookup refreshes the backup, so the next serialization carries the
                // packaging as currently known.
                ImballoBackup = _imballo;
                return _imballo;

            }
            set
            {
                _imballo = value;
                ImballoBackup = value;
                if (_imballo != null)
                {
                    CodiceImballo = _imballo.Codice;
                    _idImballo = _imballo.Id;
                    // Price and deposit are taken from the packaging only when still zero, so
                    // values already on the line, such as a price of 2.50 loaded from JSON,
                    // survive reassignment; clearing the packaging resets both to zero.
                    if (Prezzo == 0)
                        Prezzo = value.Prezzo;
                    if (CauzioneUnitaria == 0)
                        CauzioneUnitaria = value.Cauzione;
                }
                else
                {
                    _idImballo = null;
                    Prezzo = 0;
                    CauzioneUnitaria = 0;
                }
            }
        }

        public string CodiceImballo { get; set; }

        public decimal NumeroColli { get => _numcolli; set => SetProperty(ref _numcolli, value); }
        public decimal Prezzo { get; set; }
        public decimal CauzioneUnitaria { get; set; }

        public CausaleImballaggio Causale
        {
            get
            {
                return _causale;
            }
            set
            {
                _causale = value;
                // Only these dependents are notified; Imponibile, IVA and Cauzione are not raised
                // here, so bindings see the new amounts through the cost and detail strings.
                OnPropertyChanged("IsRendibile");
                OnPropertyChanged("Costi1");
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Dettaglio2");
            }
        }

        [JsonIgnore]
        public bool IsRendibile
        {
            get
            {
                return Causale == CausaleImballaggio.ResoConCauzione || Causale == CausaleImballaggio.ResoSenzaCauzione;
            }
        }

        public bool IsReso
        {
            get => _reso;
            set
            {
                _reso = value;
                OnPropertyChanged("Costi1"); OnPropertyChanged("Costi2");
            }
        }


        [JsonIgnore]
        public CodiceIVA CodiceIVA => Imballo.CodiceIVA;

        [JsonIgnore]
        public decimal Imponibile
        {
            get
            {
                // Only purchase and sale produce a taxable amount, for example 4 units at 2.50
                // give 10.00; every other reason gives 0.
                if (Causale == CausaleImballaggio.Acquisto)
                    return NumeroColli * Prezzo;
                if (Causale == CausaleImballaggio.Venduto)
                    return NumeroColli * Prezzo;
                return 0;
            }
        }

        [JsonIgnore]
        public decimal IVA
        {
            get
            {
                // Uses the same two reasons as Imponibile; 10.00 taxable with a 22 percent code
                // gives 10.00 * 22 / 100 = 2.20.
                if (Causale == CausaleImballaggio.Acquisto || Causale == CausaleImballaggio.Venduto)
                    return Imponibile * Imballo.CodiceIVA.PercentualeIVA / 100M;
                return 0;
            }
        }

        [JsonIgnore]
        public decimal Cauzione
        {
            get
            {
                // A deposit is charged only for a return with deposit that is not yet marked as
                // returned; 5 units at 0.80 give 4.00, and setting IsReso drops it to 0.
                if (Causale == CausaleImballaggio.ResoConCauzione && !IsReso)
                    return CauzioneUnitaria * NumeroColli;
                return 0;
            }
        }

        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                return $"{Imballo.Codice} - {Imballo.Descrizione}";
            }
        }

        [JsonIgnore]
        public string Titolo2
        {
            get
            {
                return $"Cauzione: {CauzioneUnitaria:c} - Prezzo: {Prezzo:c} - IVA: {CodiceIVA.Descrizione}";
            }
        }

        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return $"Quantità: {NumeroColli}";
            }
        }

        [JsonIgnore]
        public string Costi1
        {
            get
            {
                return $"Cauzione {Cauzione:c}";
            }
        }

        [JsonIgnore]
        public string Costi2
        {
            get
            {
                return $"Imponibile {Imponibile:c}";
            }
        }

        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                return $"IVA({Imballo.CodiceIVA.Descrizione}): {IVA:c}";
            }
        }

        [JsonIgnore]
        public System.Collections.Generic.List<string> CausaleImballi
        {
            get
            {
                // Enum.GetNames orders names by their enum values, and each name is split on camel
                // case for display.
                var list = Enum.GetNames(typeof(CausaleImballaggio));
                return list.Select(b => b.SplitCamelCase()).ToList();
            }
        }
    }
}
