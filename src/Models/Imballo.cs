/*
 * Imballo is a Prodotto with tare, deposit and price. ImballoReso extends ImballoUsato with a
 * counterpart id, a flag telling whether that counterpart is a client, and the return date.
 */
using System;

namespace MelleZo.Models
{
    public class Imballo :Prodotto
    {
        public Imballo()
        {
        }

        public decimal Tara { get; set; }
        public decimal Cauzione { get; set; }
        public decimal Prezzo { get; set; }
    }
    public class ImballoReso : ImballoUsato
    {
       
        public String IdFornitore { get; set; }
        public Boolean IsCliente { get; set; }
        public DateTime Data { get; set; }
    }
}
