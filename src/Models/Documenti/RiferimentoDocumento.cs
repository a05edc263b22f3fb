/*
 * Points to another document by id, document type, numeric and text number, and date.
 */
using Newtonsoft.Json;
using System;

namespace MelleZo.Models.Documenti
{
    public class RiferimentoDocumento
    {
        public string IdDocumento { get; set; }
        public TipoDocumento Tipo { get; set; }
        public int Numero { get; set; }
        public string NumeroDocumento { get; set; }
        public DateTime Data { get; set; }
    }
}
