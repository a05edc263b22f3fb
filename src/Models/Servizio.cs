/*
 * Models a product sold as a service, with unit price, quantity and a list of activities. The
 * taxable amount is quantity times price, and VAT applies the product's VAT code. The activity
 * list is rendered both as a comma-separated line and as a dashed multiline block.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class Servizio : Prodotto
    {
        private decimal _prezzo;

        public Servizio()
        {
            Attivita = new List<string>();
            UM = "";
        }

        /// <summary>
        /// Price changes notify Imponibile, while quantity changes raise no notification.
        /// </summary>
        public decimal Prezzo { get => _prezzo; set { _prezzo = value; OnPropertyChanged("Imponibile"); } }
        public decimal Quanto { get; set; }
        public virtual decimal Imponibile => Quanto * Prezzo;
        public decimal IVA => Imponibile * CodiceIVA.PercentualeIVA / 100M;
        public List<string> Attivita { get; set; }
        [JsonIgnore]
        public string AttivitaString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in Attivita)
                {
                    // The separator goes before every item except the first, so A and B give "A,
                    // B".
                    if (sb.Length == 0)
                        sb.Append(item);
                    else
                        sb.Append(", " + item);
                }
                return sb.ToString();
            }
        }
        [JsonIgnore]
        public string DescrizioneAttivita
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in Attivita)
                {
                    sb.Append(" - " + item + "\r");
                }
                // Removes the trailing carriage return of the last entry, so A and B give " - A\r
                // - B".
                if (sb.Length > 0)
                    sb.Remove(sb.Length - 1, 1);
                return sb.ToString();
            }
        }
        [JsonIgnore]
        public bool ConAttivita => Attivita.Count > 0;
        [JsonIgnore]
        public string QuantitaString
        {
            get
            {
                // The multiplier is shown only for quantities above one.
                if (Quanto > 1)
                    return $"(x{Quanto})";
                return "";
            }
        }
    }
}
