/*
 * Holds one ledger entry with debit, credit and running balance, an optional supplier and document
 * reference, and flags derived from them. An entry tied to a document string is read-only. The
 * balance drives the equilibrium and near-zero flags. The method label gains the account name for
 * cheques.
 */
using System;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class PrimaNotaItem : Item
    {
        private Fornitore _forni;

        public Fornitore Fornitore { get => _forni; set => SetProperty(ref _forni, value); }
        public bool IsCliente { get; set; }
        public Documenti.RiferimentoDocumento Riferimento { get; set; }
        public int Day { get; set; }
        public DateTime? Data { get; set; }
        public string Metodo { get; set; }
        public string IdConto { get; set; }
        public string IdContoDest { get; set; }
        public string Causale { get; set; }
        public decimal Avere { get; set; }
        public bool Importato { get; set; }
        public decimal Dare { get; set; }
        public decimal Saldo { get; set; }
        public bool IsCld { get; set; }
        public string Documento { get; set; }

        [JsonIgnore]
        public bool IsReadOnly
        {
            get
            {
                // Any non-empty document string locks the entry, and IsEditable is its negation.
                return !string.IsNullOrEmpty(Documento);
            }
        }
        [JsonIgnore]
        public bool IsEditable
        {
            get
            {
                return !IsReadOnly;
            }
        }
        [JsonIgnore]
        public bool Equilibrio
        {
            get
            {
                // A balance of exactly zero still counts as balanced.
                return Saldo >= 0;
            }
        }
        [JsonIgnore]
        public bool Zero
        {
            get
            {
                // Balances under 0.10 in absolute value count as zero, so -0.09 and 0.05 both
                // qualify while 0.10 does not.
                return Math.Abs(Saldo) < 0.1M;
            }
        }
        [JsonIgnore]
        public string Tipo { get; set; }

        [JsonIgnore]
        public override DateTime? DataRiferimento => Data;

        [JsonIgnore]
        public string MetodoPrint
        {
            get
            {
                // For methods containing "Assegno" that have an account id, the account
                // description goes on a second line; an account the registry does not return
                // leaves the bare method.
                if (!string.IsNullOrEmpty(Metodo) && Metodo.Contains("Assegno") && !string.IsNullOrEmpty(IdConto))
                {
                    Conto c = AppManager.Conti.GetItem(IdConto);
                    if (c != null)
                        return $"{Metodo}\r{c.Descrizione}";
                }
                return Metodo;
            }
        }
    }
}
