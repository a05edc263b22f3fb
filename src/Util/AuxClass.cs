/*
 * Item pairing a Lotto with loaded and sold quantities. Giacenza is derived from them, for example
 * Caricato 10 and Venduto 4 give 6.
 */
using MelleZo.Models;

namespace MelleZo.Util
{
    class AuxClass : Item
    {
        public string Titolo1 { get; set; }
        public decimal Caricato { get; set; }
        public decimal Venduto { get; set; }
        public decimal Giacenza => Caricato - Venduto;
        public decimal Costo { get; set; }
        public Lotto Lotto { get; set; }
    }
}
