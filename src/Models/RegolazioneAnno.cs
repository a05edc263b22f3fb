/*
 * Holds a year's code with starting and ending sequence numbers and a list of open entry strings,
 * which the constructor initialises empty.
 */
using System.Collections.Generic;

namespace MelleZo.Models
{
    public class RegolazioneAnno : Item
    {
        public RegolazioneAnno()
        {
            Aperti = new List<string>();
        }
        public string Codice { get; set; }
        public int Anno { get; set; }
        public int NumCodeIniziale { get; set; }
        public int NumCodeFinale { get; set; }
        public List<string> Aperti { get; set; }
    }
}
