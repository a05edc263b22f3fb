/*
 * Represents one class session of a Corso with its enrolled trainees, dates, place and state
 * flags. The lesson dates are taken from the course's Argomenti, so Corso must be set before
 * DataInizioCorso or DataFine is read.
 */
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo.Models
{
    public class Aula :Item 
    {
        public Aula()
        {
            Corsisti = new List<Corsista>();
        }
        public String CodiceUnivoco
        {
            // The prefix is followed by the first eight characters of Id. A null Id yields the
            // prefix alone, and an Id shorter than eight characters makes Substring throw.
            get { return "GARVEVEX" + Id?.Substring(0, 8); }
        }
        public Corso Corso { get; set; }
        public List<Corsista> Corsisti { get; set; }
        public int NumeroCorsisti
        {
            get { return Corsisti.Count; }
        }
        public DateTime DataInizio { get; set; }
        public DateTime DataScadenza { get; set; }
        public DateTime DataInizioCorso
        {
            // Gives the earliest lesson date, or DataInizio when the course has no lessons. The
            // setter discards any value assigned to it.
            get { return (Corso.Argomenti?.Count ?? 0) == 0? DataInizio: Corso.Argomenti.Min(o => o.Data) ; }
            set { }
        }
        public DateTime DataFine
        {
            // Gives the latest lesson date. When there are no lessons it also falls back to
            // DataInizio, not to DataScadenza.
            get { return (Corso.Argomenti?.Count ?? 0) == 0 ? DataInizio : Corso.Argomenti.Max(o => o.Data); }
            set { }
        }
        public String Sede { get; set; }
        public String Localita { get; set; }
        public Boolean InCorso { get; set; }
        /// <summary>
        /// Completata is stored only as the inverse of InCorso, so setting either one flips the
        /// other.
        /// </summary>
        public Boolean Completata { get { return !InCorso; } set { InCorso = !value; } }
        public Boolean Chiusa { get; set; }
        public Boolean Aperta { get { return !Chiusa; } }

    }
}
