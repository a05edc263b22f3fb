/*
 * Stores a course pre-registration made by a single attendee or by a company, with a participant
 * count and date. The display text and the type label come from whichever party is set, checking
 * the attendee first.
 */
using System;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class Preiscrizione : Item
    {
        [JsonIgnore]
        public override string Text
        {
            get
            {
                // The attendee wins if both are set; with neither set, the text is "Sconosciuto".
                if (Corsista != null)
                    return Corsista.Nome;
                if (Azienda != null)
                    return Azienda.Nome;
                return "Sconosciuto";
            }

            set => base.Text = value;
        }

        [JsonIgnore]
        public override string Description
        {
            get
            {
                if (Corsista != null)
                    return "Corsista";
                if (Azienda != null)
                    return "Azienda";
                return "";
            }

            // Writing Description stores into the base Text, the same target as the Text setter.
            set => base.Text = value;
        }

        [JsonIgnore]
        public string Partecipa
        {
            get
            {
                // The participant count is shown only for company registrations, which are also
                // the only editable ones.
                if (Azienda != null)
                    return "Partecipanti: " + Partecipanti.ToString();
                return "";
            }
        }

        [JsonIgnore]
        public bool Modificabile => Azienda != null;

        public Corso Corso { get; set; }
        public int Partecipanti { get; set; }
        public Corsista Corsista { get; set; }
        public Cliente Azienda { get; set; }
        public DateTime Data { get; set; }
    }
}
