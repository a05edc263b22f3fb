/*
 * Extends the contact type with postal address fields and a position string, adding no behaviour
 * of its own.
 */
using MelleZo.Models.Documenti;

namespace MelleZo.Models
{
    public class Collaboratore : Contatto
    {
        public string Indirizzo { get; set; }
        public string Citta { get; set; }
        public string CAP { get; set; }
        public string Provincia { get; set; }
        public string Paese { get; set; }
        public string Posizione { get; set; }
    }
}
