/*
 * Plain price-list data: active and highlighted flags, a category id, a message and three price
 * tiers.
 */
using Xamarin.Forms;

namespace MelleZo.Models.Listino
{
    public class InfoListino
    {
        public bool AttivoListino { get; set; }
        public bool InEvidenza { get; set; }
        public string IdCategoria { get;  set; }
        public string Messaggio { get; set; }
        public decimal PrezzoA { get;  set; }
        public decimal PrezzoB { get;  set; }
        public decimal PrezzoC { get;  set; }
    }
}
