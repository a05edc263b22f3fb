using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelleZo.Models
{
    /// <summary>
    /// info per condizioni di pagamento
    /// </summary>
    public class TerminiPagamento : Item
    {
        public TerminiPagamento()
        {
            Pagamenti = new List<AtomPagamento>();
        }

        /// <summary>
        /// codice univoco
        /// </summary>
        public string Codice { get; set; }

        /// <summary>
        /// descrizione del codice
        /// </summary>
        public string Descrizione { get; set; }

        /// <summary>
        /// rate
        /// </summary>
        public List<AtomPagamento> Pagamenti { get; set; }

        public AtomPagamento Immediato { get; set; }

        public AtomPagamento Ritenuta { get; set; }

        public bool FineMese { get; set; }

        /// <summary>
        /// ritorna quelli aggiungendo il pagamento immediato in testa lista
        /// </summary>
        public ObservableCollection<AtomPagamento> AtomPagamenti
        {
            get {
                
                // A new collection is built on every read, so items added or removed through it
                // never reach Pagamenti.
                var lista = new ObservableCollection<AtomPagamento>(Pagamenti);
                // When Immediato is set, it always comes first, ahead of the instalments.
                if (Immediato != null)
                    lista.Insert(0, Immediato);
                return lista;
            }
            set
            {
               // The assigned value is discarded. Setting only asks bindings to read the rebuilt
               // list again.
               OnPropertyChanged("AtomPagamenti");
            }
        }

        public override string Text { get => Codice; set => Codice = value; }

        public override string Description { get => Descrizione; set => Descrizione = value; }
    }

    
}
