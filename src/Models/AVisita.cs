/*
 * Extends Fornitore with a collection of Visita entries and a linked Cliente, and splits the
 * visits at a reference date into active and expired lists. The two text properties apply that
 * split to today's date and are excluded from JSON, so only the raw visits are serialized.
 */
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace MelleZo.Models
{
    public class AVisita : Fornitore
    {
        public AVisita()
        {
            Visite = new ObservableCollection<Visita>();
        }
        public ObservableCollection<Visita> Visite { get; set; }
        public Cliente Azienda { get; set; }
        /// <summary>
        /// A visit whose Scadenza equals the reference date counts as active, so this method and
        /// GetVisiteScadute split Visite with no overlap or gap.
        /// </summary>
        public List<Visita>GetVisiteAttive(DateTime data)
        {
            return Visite.Where(o => o.Scadenza >= data).ToList();
        }
        public List<Visita>GetVisiteScadute(DateTime data)
        {
            return Visite.Where(o => o.Scadenza < data).ToList();
        }
        [JsonIgnore]
        public string VisiteScadute
        {
            get
            {
                StringBuilder visite = new StringBuilder();
                foreach (Visita visita in GetVisiteScadute(DateTime.Today).ToList())
                {
                    // Every entry ends with a carriage return, so a non-empty result carries a
                    // trailing \r and an empty list gives an empty string.
                    visite.Append(String.Format("{0} {1:d}\r", visita.Descrizione, visita.Scadenza));
                }
                return visite.ToString();
            }
        }
        [JsonIgnore]
        public string VisiteAttive
        {
            get
            {
                StringBuilder visite = new StringBuilder();
                foreach (Visita visita in GetVisiteAttive(DateTime.Today).ToList())
                {
                    visite.Append($"{visita.Descrizione} {visita.Scadenza:d}\r");
                }
                return visite.ToString();
            }
        }
    }
}
