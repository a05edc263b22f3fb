/*
 * A bank or cash account with code, coordinates and opening balance. Text and Description write
 * through to Descrizione and Coordinate, so setting them changes those fields.
 */
using System;

namespace MelleZo.Models
{
    public class Conto : Item
    {
        public String Codice { get; set; }
        public String Descrizione { get; set; }
        public String Coordinate { get; set; }
        public Decimal SaldoIniziale { get; set; }
        public DateTime DataSaldo { get; set; }

        public override string Text { get => Descrizione; set => Descrizione = value; }
        public override string Description { get => Coordinate; set => Coordinate = value; }
    }
}
