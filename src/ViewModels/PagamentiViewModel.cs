/*
 * Keeps payments and receipts, which are stored with date and counterpart id as searchable fields.
 * SalvaPagamento spreads the amount over the linked documents and then sends the payment to the
 * base Add or Edit handler. The two GetContoEconomico methods read only in-memory lists. The
 * deferred one walks the outgoing or incoming documents held by AppManager, gathers the payments
 * made after each document's date and builds an unsaved proposal for any amount still due. The two
 * Causale overloads map each document causale onto CausaleDocumenti.
 */
using MelleZo.Models.Documenti;
using MelleZo.Models;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class PagamentiViewModel : ItemsViewModel<Pagamento>
    {
        public PagamentiViewModel()
        {
            Title = "Pagamenti";
            SubscribeString = "Pagamento";
            DataStoreName = "UWP_Pagamenti";
            //Data e soggetto sono campi del contenitore, per le letture dirette filtrate
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) },
                new PersistFieldInfo { Name = "IdFornitore", Tipo = typeof(string) }
            };
        }

        protected override Hashtable FillFields(Pagamento item, List<PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            res.Add("Data", item.Data);
            // For receipts the counterpart is the client, because the deferred proposals put the
            // client in Fornitore, so the "IdFornitore" field holds client ids too.
            res.Add("IdFornitore", item.Fornitore?.Id);
            return res;
        }

        public Task<List<Pagamento>> GetDirectList(DateTime ini, DateTime fin, string idFornitore)
        {
            // This adds a counterpart filter to the whole-day date range of the base direct read.
            return GetDirectList(ini, fin, new[] { $"IdFornitore = '{idFornitore}'" });
        }

        //Salva il pagamento: l'importo copre i documenti nell'ordine, dopo aver scalato le note di credito
        public void SalvaPagamento(Pagamento pagamento, bool nuovo)
        {
            // Take an amount of 100, a credit note due -20, then invoices due 70 and 60. The note
            // is covered 20, leaving 120 to spend. The first invoice is covered 70, the second
            // gets the remaining 50, and nothing is left over.
            decimal disponibile = pagamento.Importo;
            foreach (var doc in pagamento.Documenti.Where(o => o.ImportoDovuto < 0))
            {
                doc.ImportoCoperto = -doc.ImportoDovuto;
                disponibile += doc.ImportoCoperto;
            }
            foreach (var doc in pagamento.Documenti.Where(o => o.ImportoDovuto >= 0))
            {
                // Math.Max keeps the covered amount from going negative once nothing is left to
                // spend, so every later document gets 0.
                doc.ImportoCoperto = Math.Max(0, Math.Min(doc.ImportoDovuto, disponibile));
                disponibile -= doc.ImportoCoperto;
            }
            MessagingCenter.Send(pagamento, (nuovo ? "Add" : "Edit") + SubscribeString);
        }

        //Incassi (o pagamenti) di una causale nel periodo, su un conto o su tutti se null
        public Task<List<Pagamento>> GetContoEconomico(DateTime ini, DateTime fin, bool isincasso, CausaleDocumenti causale, Conto conto)
        {
            // The period includes all of fin's day, and a null conto matches every account.
            return Task.FromResult(Items.Where(o => o.IsIncasso == isincasso && o.CausaleDocumenti == causale && (conto == null || o.IdConto == conto.Id)
                && o.Data >= ini.Date && o.Data < fin.Date.AddDays(1)).ToList());
        }

        //Incassi (o pagamenti) differiti dei documenti del periodo: quelli registrati dopo la data del documento e,
        //per quanto resta da saldare, una proposta in sospeso da confermare (note di credito e DDT fatturati esclusi)
        public Task<List<Pagamento>> GetContoEconomicoDifferito(DateTime ini, DateTime fin, bool isincasso)
        {
            // Credit notes are left out. Each document is paired with its counterpart and its
            // mapped CausaleDocumenti before any filtering.
            var documenti = isincasso
                ? AppManager.DDTUscita.Items.Where(o => o.Causale != CausaleDocumentoUscita.NotaCredito)
                    .Select(o => (doc: (DocumentoBase)o, soggetto: o.Cliente, causale: Causale(o.Causale)))
                : AppManager.DDTIngresso.Items.Where(o => o.Causale != CausaleDocumentoIngresso.NotaCreditoAcquisto)
                    .Select(o => (doc: (DocumentoBase)o, soggetto: o.Fornitore, causale: Causale(o.Causale)));
            // These are the ids referenced by any document of any date, so a DDT already billed
            // stays out even when its invoice falls outside the period.
            var riferiti = new HashSet<string>(documenti.SelectMany(o => o.doc.Riferiti ?? new List<string>()));
            var lista = new List<Pagamento>();
            foreach (var (doc, soggetto, causale) in documenti.Where(o => o.doc.Data >= ini.Date && o.doc.Data < fin.Date.AddDays(1) && !riferiti.Contains(o.doc.Id)).ToList())
            {
                // Only payments dated after the document's day count as deferred. The Contains
                // check keeps a payment that covers several documents from being added twice.
                lista.AddRange(Items.Where(o => o.IsIncasso == isincasso && o.Data.Date > doc.Data.Date && o.Documenti.Any(a => a.IdDocumento == doc.Id) && !lista.Contains(o)).ToList());
                decimal asaldare = doc.ASaldare();
                // A remainder of one cent or less is treated as settled.
                if (asaldare <= 0.01m)
                    continue;
                // The proposal is dated today, paid in cash and booked to the first account, or to
                // null if there is none. It is returned only and not saved.
                var proposta = new Pagamento
                {
                    Id = Guid.NewGuid().ToString(),
                    InSospeso = true,
                    Data = DateTime.Today,
                    Fornitore = soggetto,
                    IsIncasso = isincasso,
                    Metodo = MetodiPagamento.Contanti,
                    IdConto = AppManager.Conti.Items.FirstOrDefault()?.Id,
                    CausaleDocumenti = causale,
                    Causale = (isincasso ? "Incasso " : "Pagamento ") + causale.ToString().SplitCamelCase(),
                    Importo = asaldare,
                };
                proposta.Documenti.Add(new PagamentoDocumento { IdDocumento = doc.Id, StringDocumento = doc.RiferimentoString, IdFornitore = soggetto?.Id, ImportoDovuto = asaldare });
                lista.Add(proposta);
            }
            return Task.FromResult(lista);
        }

        /// <summary>
        /// Ricevuta maps to RicevutaFiscale, and every causale not named here falls back to
        /// Fattura.
        /// </summary>
        static CausaleDocumenti Causale(CausaleDocumentoUscita causale)
        {
            switch (causale)
            {
                case CausaleDocumentoUscita.DDT: return CausaleDocumenti.DDT;
                case CausaleDocumentoUscita.Ricevuta: return CausaleDocumenti.RicevutaFiscale;
                case CausaleDocumentoUscita.CLD: return CausaleDocumenti.CLD;
                default: return CausaleDocumenti.Fattura;
            }
        }

        /// <summary>
        /// Incoming documents have no receipt case: DDT and CLD purchases map to their own
        /// category, and everything else falls back to Fattura.
        /// </summary>
        static CausaleDocumenti Causale(CausaleDocumentoIngresso causale)
        {
            switch (causale)
            {
                case CausaleDocumentoIngresso.DDTAcquisto: return CausaleDocumenti.DDT;
                case CausaleDocumentoIngresso.CLDAcquisto: return CausaleDocumenti.CLD;
                default: return CausaleDocumenti.Fattura;
            }
        }
    }
}
