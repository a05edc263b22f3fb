/*
 * Represents one ordered lot line: pieces, net weight and sale price for a stock lot, plus the
 * derived gross weight, taxable amount, VAT and markup. The lot object comes from the serialized
 * backup first and from the shared lot registry by id second, and it is cached once found. Setting
 * the lot stores it in the backup and copies its id. Assigning any value to Titolo1 acts as a
 * refresh trigger that raises change notifications for every display string.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class LottoOrdinato : Item
    {


        public LottoOrdinato()
        {
        }

        private string _idlotto;
        private Lotto _lotto;

        public string IdLotto
        {
            get
            {
                return _idlotto;
            }

            set
            {
                _idlotto = value;
            }
        }

        public Lotto LottoBackup { get; set; }

        [JsonIgnore]
        public Lotto Lotto
        {
            get
            {
                // The serialized backup takes precedence over the registry, so a line restored
                // from JSON shows the lot as it was saved; the registry is queried only when no
                // backup exists.
                if (_lotto == null)
                {
                    _lotto = LottoBackup;
                }
                if (_lotto == null)
                    _lotto = AppManager.Lotti.GetLotto(_idlotto);
                return _lotto;
            }
            set
            {
                _lotto = value;
                LottoBackup = _lotto;
                // The new value must not be null, since its Id is read to keep the id field in
                // step.
                _idlotto = _lotto.Id;
            }
        }

        [JsonIgnore]
        public LottoOrdinato Ordinato => this;
        public decimal NumeroColli { get; set; }
        public decimal Netto { get; set; }
        [JsonIgnore]
        public decimal Lordo { get { return Netto + Lotto.Tara * NumeroColli; } }
        public decimal Prezzo { get; set; }
        public decimal UltimoPrezzoArticolo { get; set; }
        //Stock di magazzino da cui viene il lotto
        public string IdStock { get; set; }
        //Ricarico percentuale del prezzo di vendita sul costo del lotto
        [JsonIgnore]
        public decimal Ricarico => Lotto.Costo == 0 ? 0 : 100 * (Prezzo - Lotto.Costo) / Lotto.Costo;

        [JsonIgnore]
        public decimal Imponibile
        {
            get
            {
                // Price multiplies net weight, not pieces: 30 net at 2.00 gives 60.00.
                return Netto * Prezzo;
            }
        }

        [JsonIgnore]
        public decimal IVA
        {
            get
            {
                // Applies the lot's VAT code percentage, so 60.00 at 4 percent gives 2.40.
                return Imponibile * Lotto.CodiceIVA.PercentualeIVA / 100M;
            }
        }
        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                return $"{Lotto.CodiceArticolo} - {Lotto.DescArticolo}";
            }

            // The assigned value is discarded; setting this property only tells listeners that
            // every title, detail and cost string and the Ordinato self-reference have changed.
            set
            {
                OnPropertyChanged("Titolo1");
                OnPropertyChanged("Titolo2");
                OnPropertyChanged("Titolo3");
                OnPropertyChanged("Dettaglio1");
                OnPropertyChanged("Dettaglio2");
                OnPropertyChanged("Dettaglio3");
                OnPropertyChanged("Costi1");
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Costi3");
                OnPropertyChanged("Ordinato");
            }
        }
        [JsonIgnore]
        public string Titolo2
        {
            get
            {
                return Lotto.Text;
            }
        }
        [JsonIgnore]
        public string Titolo3
        {
            get
            {
                return Lotto.Description;
            }
        }
        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return $"Quantità: {Netto}";
            }
        }

        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                return $"Imponibile: {Imponibile:c}";
            }
        }

        [JsonIgnore]
        public string Dettaglio3
        {
            get
            {
                return $"Imballo: {Lotto.CodiceImballo} - Tara: {Lotto.Tara}kg - n°: {NumeroColli}";
            }
        }

        [JsonIgnore]
        public string Costi1
        {
            get
            {
                // The article's last price is shown on a second line only when it is positive.
                if (UltimoPrezzoArticolo > 0)
                    return $"Prezzo: {Prezzo:c}\rUltimo prezzo art: {UltimoPrezzoArticolo:c}";
                return $"Prezzo: {Prezzo:c}";
            }
        }
        [JsonIgnore]
        public string Costi2
        {
            get
            {
                return $"Prezzo acquisto: {Lotto?.Costo:c}";
            }
        }
        [JsonIgnore]
        public string Costi3
        {
            get
            {
                // A zero or negative cost yields an empty string instead of a division; otherwise
                // a cost of 2.00 and a price of 2.50 show 100 * (1.25 - 1) = 25%, the same figure
                // Ricarico computes as a number.
                if (Lotto.Costo <= 0)
                    return "";
                return $"Ricarico: {100 * (Prezzo / Lotto.Costo - 1):n0}%";
            }
        }

        [JsonIgnore]
        public string Categoria
        {
            get
            {
                // Coalescing to an empty string lets a missing lot or category fall through to the
                // empty result; the setter ignores its value.
                if (!string.IsNullOrEmpty(Lotto?.Categoria ?? ""))
                    return "Categoria: " + Lotto.Categoria;
                return "";
            }
            set
            {

            }
        }
    }
}
