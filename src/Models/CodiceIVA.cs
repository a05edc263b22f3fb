/*
 * A VAT code with its description and percentage, exposed through Item's Text and Description and
 * sorted by code.
 */
using System;
using System.ComponentModel;

namespace MelleZo.Models
{
    public class CodiceIVA : Item
    {
        public String Codice { get; set; }
        public String Descrizione { get; set; }
        public Decimal PercentualeIVA { get; set; }

        public override string Text { get => Codice; set => Codice = value; }
        public override string Description { get => Descrizione; set => Descrizione = value; }
        public override int CompareTo(Item item)
        {
            CodiceIVA iva = item as CodiceIVA;
            if (iva == null)
                return 0;
            // Codes are left-padded to six zeros so numeric codes sort by value: "4" and "22"
            // compare as "000004" before "000022". A non-CodiceIVA argument compares as equal.
            return Codice.PadLeft(6,'0').CompareTo(iva.Codice.PadLeft(6, '0'));
        }
    }
}
