/*
 * A visit with its id, description, date done and expiry. CompareTo orders visits by Scadenza and
 * ranks this visit after any non-Visita argument, including null.
 */
using System;

namespace MelleZo.Models
{
    public class Visita : IComparable
    {
        public String Id { get; set; }
        public String Descrizione { get; set; }
        public DateTime Eseguita { get; set; }
        public DateTime Scadenza { get; set; }
        public int CompareTo(object obj)
        {
            Visita visita = obj as Visita;
            if (visita != null)
                return Scadenza.CompareTo(visita.Scadenza);
            else
                return 1;
        }
    }
}
