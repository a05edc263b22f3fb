/*
 * Holds cash-book entries and builds ledger views by merging them with payments from
 * AppManager.Pagamenti and documents from AppManager.DDTUscita and AppManager.DDTIngresso. One
 * overload gathers everything for a single customer or supplier; the other gathers the movements
 * on one account or on all accounts. Both turn each source record into a new PrimaNotaItem tagged
 * by Tipo, with the amount in Dare or Avere. They return the list in source order as a completed
 * Task. FillFields writes the entry date into the persisted field declared in the constructor.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelleZo.ViewModels
{
    public class PrimaNotaViewModel : ItemsViewModel<PrimaNotaItem>
    {
        public PrimaNotaViewModel()
        {
            Title = "Prima Nota";
            SubscribeString = "PrimaNota";
            DataStoreName = "UWP_PrimaNota";
            //La data è un campo del contenitore, per le letture dirette di un periodo
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) }
            };
        }

        protected override Hashtable FillFields(PrimaNotaItem item, List<PersistFieldInfo> info)
        {
            // Adds Data to the base table; a base table that already held a Data key would make
            // Hashtable.Add throw.
            var res = base.FillFields(item, info);
            res.Add("Data", item.Data);
            return res;
        }

        //Conto di un cliente o fornitore nel periodo: documenti contabili, pagamenti e movimenti di prima nota
        public Task<List<PrimaNotaItem>> GetContoEconomico(DateTime ini, DateTime fin, Fornitore fornitore)
        {
            // al is midnight after fin, so the whole end day counts: fin 31 Dec 15:30 gives al = 1
            // Jan 00:00.
            DateTime dal = ini.Date, al = fin.Date.AddDays(1);
            // A null date makes both lifted comparisons false, so undated records are left out.
            bool periodo(DateTime? d) => d >= dal && d < al;
            var conto = new List<PrimaNotaItem>();

            foreach (var nota in Items.Where(o => o.Fornitore?.Id == fornitore.Id && periodo(o.Data)))
            {
                // Tipo is set on the result of Duplica, not on the entry held in Items.
                var item = Duplica(nota);
                item.Tipo = "PRIMA_NOTA";
                conto.Add(item);
            }

            // A receipt goes to Avere and any other payment to Dare: an incoming 100 gives Avere
            // 100, Dare 0.
            foreach (var pag in AppManager.Pagamenti.Items.Where(o => o.Fornitore?.Id == fornitore.Id && periodo(o.Data)))
                conto.Add(new PrimaNotaItem
                {
                    Id = pag.Id,
                    Tipo = "PAGAMENTO",
                    Data = pag.Data,
                    Fornitore = pag.Fornitore,
                    IdConto = pag.IdConto,
                    Causale = pag.Causale,
                    Metodo = pag.Metodo.ToString().SplitCamelCase(),
                    Documento = pag.DocumentiString,
                    Avere = pag.IsIncasso ? pag.Importo : 0,
                    Dare = pag.IsIncasso ? 0 : pag.Importo,
                });

            // Only an object whose runtime type is exactly Cliente reads outgoing documents; any
            // other, even a type derived from Cliente, reads incoming ones.
            if (fornitore.GetType() == typeof(Cliente))
            {
                // Delivery notes are left out, and CLD documents count only when
                // AppManager.InCLoud is true; a credit note goes to Avere, any other document
                // total to Dare.
                foreach (var doc in AppManager.DDTUscita.Items.Where(o => o.Cliente?.Id == fornitore.Id && periodo(o.Data)
                    && o.Causale != CausaleDocumentoUscita.DDT && (AppManager.InCLoud || o.Causale != CausaleDocumentoUscita.CLD)))
                    conto.Add(new PrimaNotaItem
                    {
                        Id = doc.Id,
                        Tipo = "DOC_USCITA",
                        Data = doc.Data,
                        Fornitore = doc.Cliente,
                        Causale = "Emesso " + doc.Causale.ToString().SplitCamelCase(),
                        Documento = doc.RiferimentoString,
                        Riferimento = new RiferimentoDocumento { IdDocumento = doc.Id },
                        Avere = doc.Causale == CausaleDocumentoUscita.NotaCredito ? doc.Totale : 0,
                        Dare = doc.Causale == CausaleDocumentoUscita.NotaCredito ? 0 : doc.Totale,
                    });
            }
            else
            {
                // Same filter on purchases, with the sides reversed: a purchase credit note goes
                // to Dare and any other purchase to Avere.
                foreach (var doc in AppManager.DDTIngresso.Items.Where(o => o.Fornitore?.Id == fornitore.Id && periodo(o.Data)
                    && o.Causale != CausaleDocumentoIngresso.DDTAcquisto && (AppManager.InCLoud || o.Causale != CausaleDocumentoIngresso.CLDAcquisto)))
                    conto.Add(new PrimaNotaItem
                    {
                        Id = doc.Id,
                        Tipo = "DOC_INGRESSO",
                        Data = doc.Data,
                        Fornitore = doc.Fornitore,
                        Causale = "Ricevuto " + doc.Causale.ToString().SplitCamelCase(),
                        Documento = doc.RiferimentoString,
                        Riferimento = new RiferimentoDocumento { IdDocumento = doc.Id },
                        Dare = doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto ? doc.Totale : 0,
                        Avere = doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto ? 0 : doc.Totale,
                    });
            }

            // Nothing is awaited: the list is built synchronously.
            return Task.FromResult(conto);
        }

        //Movimenti di un conto nel periodo (tutti i conti se null): prima nota, pagamenti e rate saldate dei documenti
        public Task<List<PrimaNotaItem>> GetContoEconomico(DateTime ini, DateTime fin, Conto conto)
        {
            DateTime dal = ini.Date, al = fin.Date.AddDays(1);
            bool periodo(DateTime? d) => d >= dal && d < al;
            // A null conto turns the account filter off, so every account is included.
            bool sulConto(string idConto) => conto == null || idConto == conto.Id;
            var movimenti = new List<PrimaNotaItem>();

            foreach (var nota in Items.Where(o => sulConto(o.IdConto) && periodo(o.Data)))
            {
                var item = Duplica(nota);
                item.Tipo = "PRIMA_NOTA";
                movimenti.Add(item);
            }

            foreach (var pag in AppManager.Pagamenti.Items.Where(o => sulConto(o.IdConto) && periodo(o.Data)))
                movimenti.Add(new PrimaNotaItem
                {
                    Id = pag.Id,
                    Tipo = "PAGAMENTO",
                    Data = pag.Data,
                    Fornitore = pag.Fornitore,
                    IdConto = pag.IdConto,
                    Causale = pag.Causale,
                    Metodo = pag.Metodo.ToString().SplitCamelCase(),
                    Documento = pag.DocumentiString,
                    Avere = pag.IsIncasso ? pag.Importo : 0,
                    Dare = pag.IsIncasso ? 0 : pag.Importo,
                });

            // Both document lists become one sequence of tuples that carry the counterparty and a
            // flag marking customer documents.
            var documenti = AppManager.DDTUscita.Items.Select(o => (doc: (DocumentoBase)o, soggetto: o.Cliente, cliente: true))
                .Concat(AppManager.DDTIngresso.Items.Select(o => (doc: (DocumentoBase)o, soggetto: o.Fornitore, cliente: false)));
            // Documents without Pagamenti are skipped. Each non-zero installment on the account
            // with a payment date in the period counts, as Avere for customers and Dare for
            // suppliers; e.g. a 250 installment on a sale gives Avere 250.
            foreach (var (doc, soggetto, cliente) in documenti.Where(o => o.doc.Pagamenti != null))
                foreach (var rata in doc.Pagamenti.AtomPagamenti.Where(o => o.Importo != 0 && sulConto(o.IdConto) && periodo(o.DataPagamento)))
                    movimenti.Add(new PrimaNotaItem
                    {
                        Id = rata.Id,
                        Tipo = "AtomPagamento",
                        Data = rata.DataPagamento,
                        Day = rata.Day,
                        Fornitore = soggetto,
                        IsCliente = cliente,
                        IdConto = rata.IdConto,
                        Causale = cliente ? "Incasso rata" : "Pagamento rata",
                        Documento = doc.RiferimentoString,
                        Riferimento = new RiferimentoDocumento { IdDocumento = doc.Id },
                        Avere = cliente ? rata.Importo : 0,
                        Dare = cliente ? 0 : rata.Importo,
                    });

            return Task.FromResult(movimenti);
        }
    }
}
