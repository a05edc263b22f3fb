using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Util
{
    public class PagamentoItem : PrimaNotaItem
    {
        /// <summary>
        /// Returns the instance itself, so a binding can reach the whole item through a single
        /// property.
        /// </summary>
        public PagamentoItem Pagamento { get => this; }
        /// <summary>
        /// Accepts a difference of up to 0.1 in either direction: owing 100.00 and having paid
        /// 99.92 or 100.08 both count as settled.
        /// </summary>
        public bool IsSaldato { get { return (Math.Abs(ImportoPagato - ImportoDovuto) <= 0.1M); } }
        /// <summary>
        /// A settled item is never overdue. Otherwise it is overdue only when Scadenza falls before
        /// today, so an item due today is not yet overdue.
        /// </summary>
        public bool IsScaduto { get { if (IsSaldato) return false; return (Scadenza < DateTime.Today); } }
        public DateTime Scadenza { get; set; }
        public Decimal ImportoDovuto { get; set; }
        public Decimal ImportoPagato { get; set; }
        public Boolean IsIncasso { get; set; }
        /// <summary>
        /// IsIncasso routes each amount to one side. For an incasso, Pagato and DaPagare are 0 and
        /// the amounts appear in Incassato and DaIncassare. Otherwise it is the reverse.
        /// </summary>
        public Decimal Pagato { get { if (IsIncasso) return 0; else return ImportoPagato; } }
        public Decimal Incassato { get { if (IsIncasso) return ImportoPagato; else return 0; } }
        public Decimal DaPagare { get { if (!IsIncasso) return ImportoDovuto - ImportoPagato; else return 0; } }
        public Decimal DaIncassare { get { if (IsIncasso) return ImportoDovuto - ImportoPagato; else return 0; } }
        /// <summary>
        /// Goes negative on overpayment: owing 100 and having paid 105 gives -5.
        /// </summary>
        public Decimal Saldare { get { return (ImportoDovuto - ImportoPagato); } }
        /// <summary>
        /// One-sided, unlike IsSaldato. Any overpayment counts as settled, but an underpayment of
        /// 0.05 does not.
        /// </summary>
        public Boolean Saldato { get { return (Saldare < 0.01M); } }
        public Boolean NonSaldato { get { return (!Saldato); } }
        public String Rata { get; set; }

        public PagamentoItem()
        {
        }
    }

    public class RiepilogoIVA
    {
        public String Codice { get; set; }
        public Decimal Percentuale { get; set; }
        public Decimal Imponibile { get; set; }
        public Decimal IVA { get; set; }

        public RiepilogoIVA()
        {
        }
    }

    public class StatFornitore
    {
        public String IdFornitore { get; set; }
        /// <summary>
        /// Looked up in AppManager.Fornitori on every read. It yields null when GetItem returns
        /// null.
        /// </summary>
        public String FornitoreName { get => AppManager.Fornitori.GetItem(IdFornitore)?.Nome; }
        public List<GruppoLotti> Gruppi { get; set; }

        /// <summary>
        /// Each alert is true as soon as any group raises it. An empty Gruppi list gives false.
        /// </summary>
        public Boolean AlertMedia { get { foreach (var i in Gruppi) { if (i.AlertMedia) return true; } return false; } }
        public Boolean AlertUtilizzo { get { foreach (var i in Gruppi) { if (i.AlertUtilizzo) return true; } return false; } }
        public Boolean AlertDeperimento { get { foreach (var i in Gruppi) { if (i.AlertDeperimento) return true; } return false; } }

        /// <summary>
        /// Sums QuantoDisponibile over every lot of every group.
        /// </summary>
        public Decimal Caricato { get => Gruppi.Sum(o => o.Sum(a => a.Lotto.QuantoDisponibile)); }
        /// <summary>
        /// Sums PesoNetto over every Scarichi entry of every lot in every group.
        /// </summary>
        public Decimal Venduto { get => Gruppi.Sum(o => o.Sum(a => a.Scarichi.Sum(b => b.PesoNetto))); }
        public Decimal SaldoQ { get => (Caricato - Venduto); }

        public Decimal SaldoE { get => (Ricavo - Costo); }
        public Decimal Costo { get => Gruppi.Sum(o => o.Sum(a => a.Lotto.Imponibile)); }
        public Decimal Ricavo { get => Gruppi.Sum(o => o.Sum(a => a.Ricavo)); }

        /// <summary>
        /// Markup on cost: costo 80 and ricavo 100 give (100-80)/80*100 = 25. Returns 0 when costo
        /// is not positive.
        /// </summary>
        public Decimal Ricarico { get { Decimal costo = Costo; Decimal venduto = Venduto; if (costo > 0) return (Ricavo - costo) / costo * 100M; return 0; } }
        /// <summary>
        /// Margin on revenue: the same figures give 20/100*100 = 20. Returns 0 when Ricavo is not
        /// positive.
        /// </summary>
        public Decimal Margine { get { Decimal costo = Costo; Decimal venduto = Venduto; if (Ricavo > 0) return (Ricavo - costo) / Ricavo * 100M; return 0; } }

        /// <summary>
        /// Latest DataCreazione across all lots. If Gruppi or any group is empty, Max on DateTime
        /// throws InvalidOperationException.
        /// </summary>
        public DateTime UltimoCarico { get => Gruppi.Max(o => o.Max(a => a.Lotto.DataCreazione)); }

        public StatFornitore()
        {
        }
    }

    public class UtilMovimenti
    {
        public String Operazione { get; set; }
        public DateTime Data { get; set; }
        public Decimal Quanto { get; set; }
        public Decimal Prezzo { get; set; }
        public Decimal Valore { get => Quanto * Prezzo; }
        public Decimal Numero { get; set; }
        /// <summary>
        /// Average Quanto per Numero: 50 over 4 gives 12.5. Returns 0 when Numero is zero or
        /// negative.
        /// </summary>
        public Decimal Media { get { if (Numero > 0) return (Quanto / Numero); return 0; } }

        public Color Colore { get; set; }
        public String Fornitore { get; set; }
        public String IdArrivo { get; set; }
        public String IdDocumento { get; set; }
        public String IdPesata { get; set; }

        public UtilMovimenti()
        {
        }
    }
}
