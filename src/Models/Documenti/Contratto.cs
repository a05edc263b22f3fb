/*
 * A contract built on the services-quote type, adding an expiry date, a quote reference and a site
 * address, and sorting contracts newest first by year, then number, then full date.
 */
using System;
using Newtonsoft.Json;

namespace MelleZo.Models.Documenti
{
    public class Contratto : PreventivoServizi
    {
        public DateTime DataScadenza { get; set; }

        public string RiferimentoPreventivo { get; set; }

        public override int CompareTo(Item item)
        {
            if (item is DocumentoBase d)
            {
                // Compares the other document against this one, so later years, higher numbers and
                // later dates sort first; non-documents compare as equal.
                int c = d.Data.Year.CompareTo(Data.Year);
                if (c == 0)
                {
                    c = d.Numero.CompareTo(Numero);
                    return c == 0 ? d.Data.CompareTo(Data) : c;
                }
                else
                    return c;
            }

            return 0;
        }

        [JsonIgnore]
        public override string Description => $"Contratto n. {Numero} del {Data:d}";

        public IndirizzoSpedizione Sede { get; set; }
    }
}
