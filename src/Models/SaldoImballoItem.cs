/*
 * Holds a packaging balance row with debit, credit and balance for a supplier or client,
 * optionally tied to a document reference. The balance is excluded from JSON.
 */
using System;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class SaldoImballoItem : Item
    {
        private Fornitore _forni;

        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public Fornitore Fornitore { get => _forni; set => SetProperty(ref _forni, value); }
        public bool IsCliente { get; set; }
        public Documenti.RiferimentoDocumento Riferimento { get; set; }
        public DateTime Data { get; set; }
        public string Causale { get; set; }
        [JsonIgnore]
        public string Documento
        {
            get
            {
                // Without a reference the label is empty; otherwise the document type name is
                // split on camel case and followed by the document number.
                if (Riferimento == null)
                    return "";
                return $"{Enum.GetName(typeof(TipoDocumento), Riferimento.Tipo).SplitCamelCase()} {Riferimento.NumeroDocumento}";
            }
        }
        public decimal Dare { get; set; }
        public decimal Avere { get; set; }
        [JsonIgnore]
        public decimal Saldo { get; set; }
    }


}
