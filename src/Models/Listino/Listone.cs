/*
 * Data item carrying a name, a client category string, a Categoria and its Stock list, plus the
 * identity fields it inherits from Item.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelleZo.Models.Listino
{
    public class Listone : Item
    {
        public string Nome { get; set; }
        public string CategoriaCliente { get; set; }  
        public Categoria Categoria { get; set; }
        public List<Stock> Stocks { get; set; }
    }
}
