using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo.Models
{
    /// <summary>
    /// One instalment of a payment schedule, holding the amount due, the amount paid, the due date
    /// and the account it is paid into.
    /// </summary>
    public class AtomPagamento : Item
    {
        /// <summary>
        /// data di scadenza primo pagamento
        /// </summary>
        public DateTime Scadenza { get; set; }

        /// <summary>
        /// restituisce se stesso
        /// </summary>
        [JsonIgnore]
        public AtomPagamento Atom { get { return this; } }

        /// <summary>
        /// giorno del pagamento (se Giorni = 0)
        /// </summary>
        public int Day { get; set; }

        /// <summary>
        /// percentuale importo
        /// </summary>
        public decimal ImportoPercentuale { get; set; }

        /// <summary>
        /// importo dovuto da pagare
        /// </summary>
        public decimal ImportoDovuto { get; set; }

        /// <summary>
        /// importo del pagamento
        /// </summary>
        public decimal Importo { get; set; }

        /// <summary>
        /// Data effettiva di pagamento
        /// </summary>
        public DateTime? DataPagamento { get; set; }

        /// <summary>
        /// conto sul quale versare il pagamento
        /// </summary>
        public string IdConto { get; set; }

        /// <summary>
        /// Lista di spuntino per conti
        /// </summary>
        [JsonIgnore]
        public List<Conto> ContiId
        {
            // A new list is built from AppManager.Conti on every read, so each evaluation of
            // Titolo2 gets its own copy of the account set.
            get { return AppManager.Conti.Items.ToList(); }
        }

        /// <summary>
        /// note
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// indica se lo scadenziario è stato pagato
        /// </summary>
        [JsonIgnore]
        public bool Pagato { get { return Math.Abs(Importo) > 0; } }

        /// <summary>
        /// indica se è scaduto
        /// </summary>
        [JsonIgnore]
        public bool IsScaduto
        {
            get
            {
                // Compares the local current time with Scadenza, so the instalment is overdue from
                // the first moment after its due time. A settled instalment is never overdue.
                return !Saldato && DateTime.Now > Scadenza;
            }
        }

        /// <summary>
        /// indica se lo scadenziario è stato completamente saldato
        /// </summary>
        [JsonIgnore]
        public bool Saldato {
            get
            {
                // There is a tolerance of 0.05. With 100.00 due and 99.96 paid, 0.04 is left and
                // the instalment counts as settled. An overpayment makes Saldare negative, which
                // also counts as settled.
                return Saldare < 0.05m;
            }
            set
            {
                // The assigned value is not stored. Setting Saldato only refreshes the display
                // properties that derive from the amounts.
                OnPropertyChanged("Dettaglio2");
                OnPropertyChanged("Costi2");
                OnPropertyChanged("Costi1");
                OnPropertyChanged("Atom");
            }
        }

        /// <summary>
        /// da saldare
        /// </summary>
        [JsonIgnore]
        public decimal Saldare { get { return Math.Abs(ImportoDovuto) - Math.Abs(Importo); } }

        /// <summary>
        /// prima riga
        /// </summary>
        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                return string.Format("Scadenza: {0:d}", Scadenza);
            }
        }

        /// <summary>
        /// seconda riga
        /// </summary>
        [JsonIgnore]
        public string Titolo2
        {
            get
            {
                // If IdConto is null or matches no account, conto is null and the line ends with
                // an empty code.
                var conto = ContiId.FirstOrDefault(o => o.Id == IdConto);
                return $"Operazione sul conto: {conto?.Codice}";
                
            }
        }

        /// <summary>
        /// dettaglio1
        /// </summary>
        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return string.Format("Importo: {0:c}", ImportoDovuto);
            }
        }

        /// <summary>
        /// dettaglio2
        /// </summary>
        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                // If DataPagamento is null, the date slot renders empty.
                if (Saldato)
                    return string.Format("Pagamento del: {0:d}", DataPagamento);
                else
                    return "Non saldato";
            }
        }

        /// <summary>
        /// costi1
        /// </summary>
        [JsonIgnore]
        public string Costi1
        {
            get
            {
                return string.Format("Pagato {0:c}", Importo);
            }
        }

        /// <summary>
        /// costi2
        /// </summary>
        [JsonIgnore]
        public string Costi2
        {
            get
            {
                return string.Format("Da saldare {0:c}", Saldare);
            }
        }
    }
}
