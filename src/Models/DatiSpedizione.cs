/*
 * Holds the shipping details for a delivery: packaging, weights, number of parcels, pickup date
 * and time, transport, carrier, destination, terms and notes.
 */
using System;

namespace MelleZo.Models
{
    public class DatiSpedizione
    {
        public DatiSpedizione()
        {
            // The pickup defaults to the date and time of day at construction. The two values are
            // read separately, so a construction at midnight can pair a date with a time from the
            // following day.
            DataRitiro = DateTime.Today;
            OraRitiro = DateTime.Now.TimeOfDay;
        }
        public string AspettoEsteriore { get; set; }
        public decimal PesoNetto { get; set; }
        public decimal PesoLordo { get; set; }
        public decimal NumeroColli { get; set; }
        public DateTime DataRitiro { get; set; }
        public TimeSpan OraRitiro { get; set; }
        public Trasporto Trasporto { get; set; }
        public Vettore Vettore { get; set; }
        public IndirizzoSpedizione Spedizione { get; set; }
        public string Porto { get; set; }
        public string Annotazioni { get; set; }

    }
}
