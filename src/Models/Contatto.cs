/*
 * A person's contact record with title, name, phone numbers, emails, birth date and an address.
 * Item's Text and Description are computed from these fields for display.
 */
using System;

namespace MelleZo.Models
{
    public class Contatto : Item 
    {
        public String Titolo { get; set; }
        public String Nome { get; set; }
        public String EmailPersonale { get; set; }
        public String Cellulare { get; set; }
        public string Email { get; set; }
        public string Pec { get; set; }
        public string Note { get; set; }
        public string Web { get; set; }
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public DateTime DataNascita { get;set; }
        public IndirizzoSpedizione Sede { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public override String Text { get {
                // The title is prepended only when it is non-empty. The setter ignores assigned
                // values, so Text always reflects Titolo and Nome.
                if (String.IsNullOrEmpty(Titolo))
                    return Nome;
                return Titolo + " " + Nome; } set { } }
        [Newtonsoft.Json.JsonIgnore]
        public override String Description { get {
                // Mobile and personal email are joined by \r, and each null becomes an empty
                // string, so a contact with neither gives "\r".
                return String.Format("{0}\r{1}", Cellulare ?? "", EmailPersonale ?? ""); } set { } }
    }
}
