/*
 * Holds a set of document amounts (Imponibile, Cauzione, IVA, Ritenuta, CostiAccessori, Totale)
 * next to the IdeFat string, with no logic of its own.
 */
namespace MelleZo.Models.Documenti
{
    public class DocSostituto
    {
        public string IdeFat { get; set; }
        public decimal Imponibile { get; set; }
        public decimal Cauzione { get; set; }
        public decimal IVA { get; set; }
        public decimal Ritenuta { get; set; }
        public decimal CostiAccessori { get; set; }
        public decimal Totale { get; set; } 
    }
}
