/*
 * Records a payment or collection against a supplier, with date, method, amount and the list of
 * documents it settles. InSospeso and Pagato are two views of one flag, and changing either raises
 * Pagato and the Self reference so bindings re-evaluate. IsDocUscita combines the collection flag
 * with the document category to decide the direction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    public class Pagamento : Item
    {
        private Fornitore _forni;
        private bool _sospeso;

        public Pagamento()
        {
            Documenti = new List<PagamentoDocumento>();
        }

        public Fornitore Fornitore { get => _forni; set => SetProperty(ref _forni, value); }
        public bool IsIncasso { get; set; }
        [JsonIgnore]
        public bool InSospeso
        {
            get => _sospeso;
            set
            {
                // Pagato and Self are raised after the backing field changes, so bindings to the
                // whole object see the new state.
                SetProperty(ref _sospeso, value);
                OnPropertyChanged("Pagato");
                OnPropertyChanged("Self");
            }
        }
        [JsonIgnore]
        public bool Pagato
        {
            get => !_sospeso;
            set => InSospeso = !value;
        }
        [JsonIgnore]
        public Pagamento Self { get => this; }
        public DateTime Data { get; set; }
        public MetodiPagamento Metodo { get; set; }
        public string NumeroAssegno { get; set; }
        public string IdConto { get; set; }
        public string Causale { get; set; }
        public decimal Importo { get; set; }
        [JsonIgnore]
        public string DocumentiString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Each document becomes "name (amount)", with a carriage return between entries
                // and none after the last; an empty list yields an empty string.
                for (int i = 0; i < Documenti.Count; i++)
                {
                    sb.AppendFormat("{0} ({1:c})", Documenti[i].StringDocumento, Documenti[i].ImportoDovuto);
                    if (i < Documenti.Count - 1)
                        sb.Append("\r");
                }
                return sb.ToString();
            }
        }
        public List<PagamentoDocumento> Documenti { get; set; }
        public CausaleDocumenti CausaleDocumenti { get; set; }

        [JsonIgnore]
        public override DateTime? DataRiferimento => Data;

        [JsonIgnore]
        public bool IsDocUscita
        {
            get
            {
                // A collection counts as outgoing unless it concerns credit notes, and a payment
                // counts as outgoing only for credit notes, so the credit note category reverses
                // the direction.
                return ((IsIncasso && CausaleDocumenti != CausaleDocumenti.NotaCredito) ||
                    (!IsIncasso && CausaleDocumenti == CausaleDocumenti.NotaCredito));
            }
        }
    }

    public class PagamentoDocumento
    {
        public string IdDocumento { get; set; }
        public string StringDocumento { get; set; }
        public string IdFornitore { get; set; }
        public decimal ImportoDovuto { get; set; }
        public decimal ImportoCoperto { get; set; }
    }
}
