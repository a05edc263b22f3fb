/*
 * Holds a payment schedule entry with description, amount and due date, where the due date
 * defaults to thirty days after the day of creation. Selezionato is UI state kept out of JSON.
 */
using System;
using System.Linq;
using MelleZo.Models.Documenti;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class VocePagamento
    {
        public VocePagamento()
        {
            Scadenza = DateTime.Today.AddDays(30);
        }
        public string Id { get; set; }
        public string Cosa { get; set; }
        public string Quanto { get; set; }
        public string Quando { get; set; }
        public string Modalita { get; set; }
        public decimal Importo { get; set; }
        public DateTime Scadenza { get; set; }
        public int Giorni { get; set; }
        [JsonIgnore]
        public bool Selezionato { get; set; }

        [JsonIgnore]
        public bool Selezionabile
        {
            get    
            {
                // The entry is selectable only while no pro forma invoice lists its id among its
                // referenced ids, and each read scans every pro forma invoice.
                return AppManager.FattureProForma.Items.FirstOrDefault(o => o.Riferiti.Contains(Id)) == null; 
            }
        }
    }
}
