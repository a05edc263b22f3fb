/*
 * Records a dated balance value of a given type for a referenced entity; its Text is always empty
 * and ignores writes.
 */
using System;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class Saldo : Item
    {
        public DateTime Data { get; set; }
        public string IdRiferito { get; set; }
        public TipoSaldo TipoSaldo { get; set; }
        public decimal Valore { get; set; }
        public string Codice { get; set; }

        [JsonIgnore]
        public override string Text { get => ""; set { } }
    }
}
