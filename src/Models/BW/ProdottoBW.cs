/*
 * Extends Servizio with serial number, rating, state, cost, discount and creation date, and adds
 * read-only strings for list display. The discounted Imponibile feeds Costi1, and every display
 * property is JsonIgnore so only the stored fields are serialized.
 */
using System;
using MelleZo.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleZo.Models.BW
{
    public class ProdottoBW : Servizio
    {
        public string Matricola { get; set; }
        public int Stelle { get; set; }
        public string Stato { get; set; }
        public double Numero { get; set; }
        public decimal Costo { get; set; }
        public decimal Sconto { get; set; }
        public DateTime DataCreazione { get; set; }
        [JsonIgnore]
        public override decimal Imponibile
        {
            get
            {
                // Sconto is a percentage applied to the base value, for example a base of 200 with
                // Sconto 15 gives 200 × 0.85 = 170.
                return base.Imponibile * (1 - Sconto / 100);
            }
        }
        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                return string.Format("{0} - {1}", Codice, Descrizione);
            }
        }
        [JsonIgnore]
        public string Titolo2
        {
            get
            {
                return string.Format("Matricola: {0}", Matricola);
            }
        }
        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                return Stato;
            }
        }
        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return string.Format("Stelle: {0}", Stelle);
            }
        }
        [JsonIgnore]
        public string Costi1
        {
            get
            {
                // Formatted with the current culture's currency format, using the discounted
                // Imponibile rather than the base value.
                return string.Format("Ricavo: {0:c}", Imponibile);
            }
        }
        [JsonIgnore]
        public string Costi2
        {
            get
            {
                return string.Format("Costo: {0:c}", Costo);
            }
        }
    }
}
