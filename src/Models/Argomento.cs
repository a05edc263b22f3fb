/*
 * Describes one lesson of a course, with its date, start time, length in hours, module, topics and
 * teacher, and derives the end time from the length.
 */
using System;

namespace MelleZo.Models
{
    public class Argomento
    {
        public string Id { get; set; }
        public DateTime Data { get; set; }
        public TimeSpan Orario { get; set; }
        public TimeSpan OrarioFine
        {
            get
            {
                // Hours become whole minutes, and the int cast truncates any fraction: NumeroOre
                // 1.5 gives 90 minutes, so an Orario of 09:00 ends at 10:30.
                TimeSpan tempo = new TimeSpan(0 , (int) (NumeroOre * 60) , 0);
                return Orario.Add(tempo);
            }
        }
        public decimal NumeroOre { get; set; }
        public string Modulo { get; set; }
        public string Argomenti { get; set; }
        public Collaboratore Docente { get; set; }
        public string Tipo { get; set; }
    }
}
