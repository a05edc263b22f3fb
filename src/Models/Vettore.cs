/*
 * Describes a carrier: a supplier with a registry enrolment number, whose Description builds a
 * multiline card from name, enrolment, address, contacts, VAT number and note. Each part is added
 * only when non-empty, and contact details are written only when a main contact is present. Writes
 * to Description are ignored.
 */
using System.Linq;
using System.Text;

namespace MelleZo.Models
{
    public class Vettore : Fornitore
    {
        public Vettore()
        {
        }
        public string IscrizioneAlbo { get; set; }
        public override string Description
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(Nome);
                // The name line always ends with a carriage return, and the enrolment text goes
                // between the name and the break when present.
                if (!string.IsNullOrEmpty(IscrizioneAlbo))
                    sb.Append($" - iscrizione albo: {IscrizioneAlbo}\r");
                else
                    sb.Append("\r");

                if (!string.IsNullOrEmpty(Indirizzo))
                    sb.Append(Indirizzo + " ");

                if (!string.IsNullOrEmpty(CAP))
                    sb.Append(CAP + " ");

                if (!string.IsNullOrEmpty(Citta))
                    sb.Append(Citta + " ");

                if (!string.IsNullOrEmpty(Provincia))
                    sb.Append("(" + Provincia + ") ");

                if (!string.IsNullOrEmpty(Paese))
                    sb.Append(" - " + Paese);

                // Phone, fax and email all require a main contact, even though they are read from
                // this object's own properties.
                if(ContattoPrincipale!=null)
                    sb.Append("\r");

                if (ContattoPrincipale != null && !string.IsNullOrEmpty(Telefono))
                    sb.Append("tel: " + Telefono + " ");

                if (ContattoPrincipale != null && !string.IsNullOrEmpty(Fax))
                    sb.Append("fax: " + Fax + " ");

                if (ContattoPrincipale != null && !string.IsNullOrEmpty(Email))
                    sb.Append("email: " + Email + " ");

                // The VAT number follows on the same line as any contacts, and the note, when
                // present, gets its own line.
                if (!string.IsNullOrEmpty(PartitaIVA))
                    sb.Append("P.IVA: " + PartitaIVA);

                if (!string.IsNullOrEmpty(Nota))
                    sb.Append("\r" + Nota);
                return sb.ToString();
            }

            set
            {
            }
        }
    }
}
