/*
 * A stock lot that carries article, supplier and packaging references, origin details, and cost,
 * discount and VAT data. Quantity, cost and discount feed Imponibile, IVA and Totale. Pesata
 * converts between net and gross weight using Colli and Tara. The setters raise change
 * notifications for the dependent display strings, so bound views refresh. The remaining
 * properties are display labels built from these values, and lots sort newest first by creation
 * date.
 */
using System;
using MelleZo.Models.Documenti;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class Lotto : Item
    {
        public Lotto():base()
        {
            Calibro = "N/C";
        }
        public bool Attivo { get; set; }
        public string BarCode { get; set; }
        public string RiferimentoDocumento { get; set; }

        [JsonIgnore]
        public string Codice
        {
            get {
                // Imported lots use their ImportCode. Others pad LottoCode to five digits, so code
                // 42 in year Y gives "Y.00042".
                if(IsImported)
                    return DataCreazione.Year + "." + ImportCode;
                else
                    return DataCreazione.Year + "." + LottoCode.ToString().PadLeft(5, '0');
            }
        }

        public string Descrizione { get; set; }

        string _idArticolo;
        public string IdArticolo
        {
            get { return _idArticolo; }
            // CodiceArticolo and DescArticolo are plain properties. These notifications only make
            // views re-read them; they do not change their values.
            set {SetProperty(ref _idArticolo, value);OnPropertyChanged("CodiceArticolo");OnPropertyChanged("DescArticolo");}
        }

        public string CodiceArticolo { get; set; }
        public string DescArticolo { get; set; }
        public CodiceIVA CodiceIVA { get; set; }

        public DateTime DataCreazione { get; set; }
        public DateTime DataScadenza { get; set; }
        public string Varieta { get; set; }
        public string Provenienza { get; set; }
        public string Origine { get; set; }
        public string Calibro { get; set; } = "N/C";
        public string Categoria { get; set; }

        decimal _quantita;
        /// <summary>
        /// This is the net quantity. The setter does not raise its own change; it refreshes the
        /// labels and totals that depend on it.
        /// </summary>
        public decimal QuantoDisponibile
        {
            get { return _quantita; }
            set { _quantita = value;
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Costi3");
                OnPropertyChanged("Imponibile");
            }
        }

        public int Colli { get; set; }
        [JsonIgnore]
        public decimal Pesata
        {
            // Gross equals net plus the packaging weight. With net 100, Colli 5 and Tara 1.5,
            // Pesata is 107.5. Setting 107.5 stores net 100 again, which works only if Colli and
            // Tara are already set.
            get { return _quantita + Colli * Tara; }
            set {
                _quantita = value - Colli * Tara;
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Costi3");
                OnPropertyChanged("Imponibile");
            }
        }

        string _idFornitore;
        public string IdFornitore
        {
            get { return _idFornitore; }
            set { SetProperty(ref _idFornitore, value); }
        }

        string _idImballo;
        public string IdImballo
        {
            get { return _idImballo; }
            // Tara is a plain property, so this only prompts views to re-read it.
            set { SetProperty(ref _idImballo, value);OnPropertyChanged("Tara"); }
        }
        public string CodiceImballo { get; set; }
        public string DescrizioneImballo { get; set; }
        public decimal Tara { get; set; }
        decimal _costo;
        public decimal Prezzo { get; set; }
        decimal _pc;
        public decimal PrezzoConsigliato
        {
            get { return _pc; }
            // Markup depends on this value, so its label must refresh too.
            set { _pc = value;OnPropertyChanged("Ricarico"); }
        }

        [JsonIgnore]
        public decimal PrezzoMassimo
        {
            get
            {
                // Bounds are derived from cost alone: a cost of 4 gives a maximum of 40 and a
                // minimum of 2.
                return 10 * Costo;
            }
        }
        [JsonIgnore]
        public decimal PrezzoMinimo
        {
            get { return Costo / 2; }
        }

        public decimal Costo
        {
            get { return _costo; }
            // Cost feeds every cost label, the taxable amount and the markup, so all of them are
            // notified.
            set { _costo = value; OnPropertyChanged("Costi1");
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Costi3");
                OnPropertyChanged("Imponibile");
                OnPropertyChanged("Ricarico");
            }
        }
        public string Fornitore { get; set; }
        public string Note { get; set; }

        decimal _sconto;
        public decimal Sconto
        {
            get { return _sconto; }
            // Sconto is a percentage, applied in Imponibile.
            set {SetProperty(ref _sconto, value);
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Costi3");
                OnPropertyChanged("Imponibile");
            }
        }

        [JsonIgnore]
        public decimal Imponibile
        {
            get
            {
                // Cost 2, quantity 50 and Sconto 10 give 2 × 50 × 0.9 = 90.
                return Costo * QuantoDisponibile * (1 - Sconto/100);
            }
        }
        [JsonIgnore]
        public decimal Ricarico
        {
            get
            {
                // A zero cost returns 0 instead of dividing by zero. Otherwise the result is the
                // percentage markup: cost 2 and suggested price 3 give 50.
                if (Costo == 0)
                    return 0;
                else
                    return 100 * (PrezzoConsigliato - Costo) / Costo;
            }
        }

        [JsonIgnore]
        public decimal IVA
        {
            get
            {
                // A missing VAT code counts as 0%. With 22% on 90, IVA is 19.8, so Totale is
                // 109.8.
                decimal p = CodiceIVA?.PercentualeIVA ?? 0;
                return p * Imponibile / 100;
            }
        }

        [JsonIgnore]
        public decimal Totale
        {
            get { return IVA + Imponibile; }
        }

        [JsonIgnore]
        public bool IsScaduto
        {
            // Compares against the current local time including the time of day, so a lot expires
            // at the exact stored instant.
            get { return DataScadenza < DateTime.Now; }
        }

        [JsonIgnore]
        public string CostoTesto
        {
            get
            {
                return string.Format("Costo: {0:c}", Costo);
            }
        }
        [JsonIgnore]
        public string PrezzoConsigliatoTesto
        {
            get
            {
                return string.Format("Prezzo consigliato: {0:c}", PrezzoConsigliato);
            }
        }
        [JsonIgnore]
        public string PrezzoTesto
        {
            get
            {
                return string.Format("Prezzo : {0:c}", Prezzo);
            }
        }


        public override int CompareTo(Item item)
        {
            // Lots are ordered by the other lot's date against this one, which puts the newest
            // first. Other items use the base ordering.
            if (item is Lotto l)
                return l.DataCreazione.CompareTo(DataCreazione);
            else
                return base.CompareTo(item);
        }
        public string ImportCode { get; set; }
        public bool IsImported { get; set; }

        int _lottoCode;
        public int LottoCode
        {
            get { return _lottoCode; }
            // BarCode is stored, not computed, so this notification does not regenerate it.
            set { _lottoCode = value; OnPropertyChanged("Codice"); OnPropertyChanged("BarCode"); }
        }
        
        public override int NumCode
        {
            get => base.NumCode;
            // Raises the same notifications as LottoCode, because either code change can alter how
            // the lot is labelled.
            set { base.NumCode = value;OnPropertyChanged("Codice");OnPropertyChanged("BarCode"); }
        }

        [JsonIgnore]
        public override string Description
        {
            get
            {
                // Joins the non-empty parts with " - ". Origine "IT" with the default Calibro
                // gives " Origine: IT - Calibro: N/C". Because Calibro defaults to "N/C", the
                // result is rarely empty.
                string desc = "";
                if (!string.IsNullOrEmpty(Origine))
                    desc += " Origine: " + Origine;
                if (!string.IsNullOrEmpty(Provenienza))
                {
                    if (!string.IsNullOrEmpty(desc))
                        desc += " - ";
                    desc += " Provenienza: " + Provenienza;
                }
                if (!string.IsNullOrEmpty(Calibro))
                {
                    if (!string.IsNullOrEmpty(desc))
                        desc += " - ";
                    desc += "Calibro: " + Calibro;
                }
                return desc;
            }
            // Assignments are ignored; the value is always rebuilt from the fields.
            set
            {
            }
        }

        [JsonIgnore]
        public override string Text
        {
            get
            {
                // Null Descrizione or Varieta become empty text, leaving the spaces in place.
                return Codice + " " + Descrizione + " " + Varieta;
            }
            set
            {
            }
        }

        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                return CodiceArticolo + " - " + DescArticolo;
            }
        }

        [JsonIgnore]
        public string Titolo2
        {
            get
            {
                return Text;
            }
        }
        [JsonIgnore]
        public string Titolo3
        {
            get
            {
                return Description;
            }
        }

        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return "Quantità: " + QuantoDisponibile;
            }
        }
        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                // Tara is shown in kilograms next to the number of packages.
                return "Imballo: " + CodiceImballo + " - Tara: " + Tara + "kg" + " - n°: " + Colli;
            }
        }
        [JsonIgnore]
        public string Dettaglio3
        {
            get
            {
                return "Prezzo acq:" + Costo.ToString("c");
            }
        }

        #region
        [JsonIgnore]
        public string Costi1
        {
            get
            {
                return "Costo: " + Costo.ToString("c");
            }
        }
        [JsonIgnore]
        public string Costi2
        {
            get
            {
                return "Sconto: " + Sconto + " - Imponibile " + Imponibile.ToString("c");
            }
        }
        [JsonIgnore]
        public string Costi3
        {
            get
            {
                // A missing VAT code leaves the description blank but still shows IVA, which is 0
                // in that case.
                return "IVA " + CodiceIVA?.Descrizione + "" + " - " + IVA.ToString("c");
            }
        }
        #endregion
    }
}
