/*
 * A training course with its lessons, duration of validity in years, hours and three cost tiers.
 * Description and Iscrizioni are computed for display and excluded from JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelleZo.Models
{
    public class Corso : Item
    {
        public Corso()
        {
            Argomenti = new List<Argomento>();
        }
        public List<Argomento> Argomenti { get; set; }
        public int AnniDurata { get; set; }
        public String Descrizione { get; set; }
        public String Tipologia { get; set; }
        public int Ore { get; set; }
        public Decimal Costo1 { get; set; }
        public Decimal Costo3 { get; set; }
        public Decimal Costo5 { get; set; }
        [JsonIgnore]
        public override string Description { get => String.Format("Certificazione valida per anni {0}", AnniDurata);
            set => base.Description = value;
        }
        [JsonIgnore]
        public string Iscrizioni
        {
            get
            {
                // Sums Partecipanti over the global pre-registrations in AppManager.Iscrizioni
                // whose course Id matches this one. With no match the result is "Preiscritti: 0".
                return "Preiscritti: " + AppManager.Iscrizioni.Items.Where(o => o.Corso.Id == this.Id).Sum(o => o.Partecipanti);
            }
        }
        public string RiferimentoNormativo { get; internal set; }
    }
}
