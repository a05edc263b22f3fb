/*
 * Holds a shipping address with a verified flag and builds display strings from its parts. Text is
 * the recipient name, and Description stacks the street, the postcode with city and province, and
 * the country on lines separated by carriage returns.
 */
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class IndirizzoSpedizione : Item
    {
        private bool _iv = false;

        public string Nome { get; set; }
        public string Indirizzo { get; set; }
        public string Indirizzo2 { get; set; }
        public string Citta { get; set; }
        public string Posizione { get; set; }
        public string CAP { get; set; }
        public string Provincia { get; set; }
        public string Paese { get; set; }
        /// <summary>
        /// Raises both the flag and its negation, so bindings to either one refresh together.
        /// </summary>
        public bool IndirizzoVerificato { get => _iv; set { _iv = value; OnPropertyChanged("IndirizzoNonVerificato"); OnPropertyChanged("IndirizzoVerificato"); } }
        [JsonIgnore]
        public bool IndirizzoNonVerificato { get => !IndirizzoVerificato; }
        public string Note { get; set; }

        [JsonIgnore]
        public string IndirizzoString
        {
            get
            {
                // The second street line is appended after a carriage return only when it is
                // non-empty.
                if (string.IsNullOrEmpty(Indirizzo2))
                    return Indirizzo;
                return Indirizzo + "\r" + Indirizzo2;
            }
        }

        [JsonIgnore]
        public override string Text
        {
            get
            {
                return Nome;
            }

        }
        [JsonIgnore]
        public override string Description
        {
            get
            {
                return $"{Indirizzo}\r {CAP} - {Citta} ({Provincia})\r{Paese}";
            }

        }
    }
}
