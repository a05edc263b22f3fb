/*
 * Groups Stock items and derives group-level figures from them. The code and description come from
 * the first item only, numeric figures are summed over every item, and each alert flag is true
 * when any item has it. Every getter recomputes from the current list contents, so values follow
 * adds and removals immediately. Data is the only stored value besides the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;

namespace MelleZo.Util
{
    public class GruppoLotti : List<Stock>
    {
        public string CodiceArticolo
        {
            get
            {
                // An empty group yields an empty string instead of an index error; with items,
                // only the first item's Lotto is read.
                if (this.Count > 0)
                    return this[0].Lotto.CodiceArticolo;
                else
                    return "";
            }
        }
        public string DescrizioneArticolo
        {
            get
            {
                if (this.Count > 0)
                    return this[0].Lotto.DescArticolo;
                else
                    return "";
            }
        }
        public Decimal PezziResidui
        {
            get
            {
                // Sum over an empty group gives 0, so totals need no empty check.
                return this.Sum(o => o.PezziResidui);
            }
        }
        public Decimal PesoResiduo
        {
            get
            {
                return this.Sum(o => o.PesoResiduo);
            }
        }
        public bool AlertMedia
        {
            get 
            {
                // Stops at the first item with the flag set; an empty group reports false.
                foreach (Stock o in this)
                {
                    if (o.AlertMedia)
                        return true;
                }
                return false;
            }
        }
        public bool AlertUtilizzo
        {
            get
            {
                foreach (Stock o in this)
                {
                    if (o.AlertUtilizzo)
                        return true;
                }
                return false;
            }
        }
        public bool AlertDeperimento
        {
            get
            {
                foreach (Stock o in this)
                {
                    if (o.AlertDeperimento)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// No member here reads Data; it is only set and read from outside.
        /// </summary>
        public DateTime Data { get; set; }

        public string Text
        {
            get
            {
                return CodiceArticolo;
            }
        }

        public string Description
        {
            get
            {
                return DescrizioneArticolo;
            }
        }

        public string Titolo1
        {
            get
            {
                return string.Format("{0} - {1}", CodiceArticolo, DescrizioneArticolo);
            }
        }

        public string Titolo2
        {
            get
            {
                return string.Format("Numero lotti: {0}", this.Count);
            }
        }

        public string Dettaglio2
        {
            get
            {
                return string.Format("Disponibilità: {0} unità", this.PezziResidui);
            }
        }

        public string Dettaglio1
        {
            get
            {
                return string.Format("Quantità residua: {0}", this.PesoResiduo);
            }
        }

        public string Costi1
        {
            get
            {
                // The c format specifier renders the total as currency in the current culture.
                return string.Format("Ricavo: {0:c}", this.Sum(o => o.Ricavo));
            }
        }

        public string Costi2
        {
            get
            {
                return string.Format("Costo: {0:c}", this.Sum(o => o.Lotto.Imponibile));
            }
        }

        public decimal SaldoQ
        {
            get
            {
                // Worked example: Caricato 100 and Venduto 30 give a SaldoQ of 70.
                return Caricato - Venduto;
            }
        }

        public decimal SaldoE
        {
            get
            {
                return Ricavo - Costo;
            }
        }

        public decimal Caricato
        {
            get
            {
                return this.Sum(a => a.Lotto.QuantoDisponibile);
            }
        }

        public decimal Venduto
        {
            get
            {
                // Nested sum: PesoNetto of every Scarichi entry across all items; items with no
                // Scarichi add 0.
                return this.Sum(a => a.Scarichi.Sum(b => b.PesoNetto));
            }
        }

        public decimal Costo
        {
            get
            {
                return this.Sum(a => a.Lotto.Imponibile);
            }
        }

        public decimal Ricavo
        {
            get
            {
                return this.Sum(a => a.Ricavo);
            }
        }

        public decimal Ricarico
        {
            get
            {
                // Each sum is read once into a local, so it is computed only once per call.
                decimal costo = this.Costo;
                decimal ricavo = this.Ricavo;
                // A zero Ricavo gives 0 even when there is a cost. A Costo of zero or less also
                // gives 0, which keeps the division from dividing by zero. Example: costo 80,
                // ricavo 100 gives (100 - 80) / 80 * 100 = 25.
                if (ricavo == 0)
                    return 0;
                if (costo > 0)
                    return (ricavo - costo) / costo * 100;
                return 0;
            }
        }

        public decimal Margine
        {
            get
            {
                decimal costo = this.Costo;
                // Margin is relative to Ricavo, not to cost. Example: Ricavo 100, costo 80 gives
                // 20. A Ricavo of zero or less gives 0.
                if (Ricavo > 0)
                    return (Ricavo - costo) / Ricavo * 100;
                return 0;
            }
        }

    }
}
