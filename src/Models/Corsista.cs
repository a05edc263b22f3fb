/*
 * A trainee, stored as a Fornitore, with employer, birth data and a collection of certificates. At
 * a reference date the certificates split into active ones (perpetual, or expiring on or after the
 * date) and expired ones. GetScadenza finds the latest expiry for a course, and the two text
 * properties list certificates as of today for display while being skipped by JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace MelleZo.Models
{
    public class Corsista:Fornitore
    {
        public Corsista()
        {
            Certificazioni = new ObservableCollection<Certificazione>();
        }
        public Cliente Azienda { get; set; }
        public DateTime DataNascita { get; set; }
        public String LuogoDiNascita { get; set; }
        public string CategoriaProfessionale { get; set; }
        public ObservableCollection<Certificazione> Certificazioni { get; set; }
        /// <summary>
        /// Perpetual certificates count as active whatever their Scadenza.
        /// </summary>
        public List<Certificazione>GetCertificazioniAttive(DateTime data)
        {
            return Certificazioni.Where(o =>o.Perpetua || o.Scadenza >= data).ToList();
        }
        /// <summary>
        /// This is the exact complement of GetCertificazioniAttive for the same date, so every
        /// certificate lands in exactly one list.
        /// </summary>
        public List<Certificazione> GetCertificazioniScadute(DateTime data)
        {
            return Certificazioni.Where(o => o.Scadenza < data && !o.Perpetua).ToList();
        }
        public Boolean HasFondi { get; set; }
        public DateTime GetScadenza(String id_corso)
        {
          // Perpetual certificates are excluded, and sorting by descending Scadenza puts the
          // latest expiry for this course first.
          List<Certificazione>   certificazioni= Certificazioni.Where(o => o.IdCorso == id_corso && !o.Perpetua).OrderByDescending(o => o.Scadenza).ToList();
            if (certificazioni.Count > 0)
                return certificazioni[0].Scadenza;
            // When a course has no non-perpetual certificate, the result is 1 January 2200, so
            // that course reads as expiring far in the future.
            return new DateTime(2200, 1, 1);
        }
        [Newtonsoft.Json.JsonIgnore]
        public string CorsiScaduti
        {
            get
            {
                System.Text.StringBuilder corsi = new System.Text.StringBuilder();
                List<Certificazione> correnti = GetCertificazioniAttive(DateTime.Today).ToList();
                String prefisso = "";
                foreach (Certificazione cert in GetCertificazioniScadute(DateTime.Today).ToList())
                {
                    // An expired certificate is left out when the same course also has an active
                    // one, so a renewed course is not listed as lapsed.
                    if (correnti.FirstOrDefault(o => o.IdCorso == cert.IdCorso) != null)
                        continue;
                    // Each entry shows the short-form Scadenza date, then Descrizione, then Gruppo
                    // in parentheses.
                    corsi.Append(String.Format(prefisso + "{2:d} - {0} ({1})", cert.Descrizione, cert.Gruppo, cert.Scadenza));
                    // Only the exact text "Non informato" adds the warning line under the entry.
                    if (cert.Informato == "Non informato")
                        corsi.Append("\r**NON INFORMATO**");
                    // The separator goes before every entry except the first, so the result has no
                    // trailing \r.
                    prefisso = "\r";
                }
                return corsi.ToString();
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string CorsiAttivi
        {
            get
            {
                System.Text.StringBuilder corsi = new System.Text.StringBuilder();
                String prefisso = "";
                foreach (Certificazione cert in GetCertificazioniAttive(DateTime.Today).ToList())
                {
                    // A perpetual certificate shows "(perpetua)" in place of a date.
                    if (cert.Perpetua)
                        corsi.Append(String.Format(prefisso + "(perpetua) - {0} ({1})", cert.Descrizione, cert.Gruppo));
                    else
                        corsi.Append(String.Format(prefisso + "{2:d} - {0} ({1})", cert.Descrizione, cert.Gruppo, cert.Scadenza));
                    prefisso = "\r";
                }
                return corsi.ToString();
            }
        }
    }
}
