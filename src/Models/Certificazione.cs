/*
 * Records one certificate a trainee holds for a course, with its achievement and expiry dates, a
 * never-expiring flag and notes.
 */
using System;

namespace MelleZo.Models
{
    public class Certificazione :IComparable
    {
        public String Id { get; set; }
        public String IdCorso { get; set; }
        public String Descrizione { get; set; }
        public String Gruppo { get; set; }
        public DateTime Conseguimento { get; set; }
        public DateTime Scadenza { get; set; }
        public Boolean Perpetua { get; set; }
        public String Informato { get; set; }
        public String Nota { get; set; }

        /// <summary>
        /// Orders certificates by Scadenza alone, ignoring Perpetua. Any argument that is not a
        /// Certificazione, null included, returns 1, which ranks this certificate after it.
        /// </summary>
        public int CompareTo(object obj)
        {
            Certificazione certificazione = obj as Certificazione;
            if (certificazione != null)
                return Scadenza.CompareTo(certificazione.Scadenza);
            else
                return 1;
        }
    }
}
