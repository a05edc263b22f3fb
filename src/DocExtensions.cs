/*
 * Provides extension methods on documents for rounding, lot cost, payment coverage and VAT
 * summaries. Saldato adds up the ImportoCoperto of every payment entry whose IdDocumento matches
 * the document. For deferred invoices it also adds the entries against each id in Riferiti. The
 * ASaldare variants and NonSaldata subtract that figure from Totale. The VAT methods group lines
 * by CodiceIVA.Codice into RiepilogoIVA rows, and the accounting overloads merge those rows across
 * many documents. The parameterless Saldato reads the shared AppManager.Pagamenti store, while its
 * overload works only on the payments passed in.
 */
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Util;

namespace MelleZo
{
	public static class DocExtensions
	{
		/// <summary>
		/// Rounds to two decimals with banker's rounding, so exact midpoints go to the even digit:
		/// 2.345 becomes 2.34, 2.355 becomes 2.36, and 1.239 becomes 1.24.
		/// </summary>
		public static decimal Tronca(this decimal valore)
		{
			return System.Math.Round(valore, 2, System.MidpointRounding.ToEven);
		}


		/// <summary>
		/// Service documents cost nothing. Otherwise each ordered lot adds Costo times Netto, for
		/// example 2.50 × 10 = 25.
		/// </summary>
		public static decimal CostoLotti(this DocumentoUscita doc)
		{
			if (doc.IsServizio)
				return 0;

			decimal cost = 0;
			foreach (LottoOrdinato lot in doc.LottiOrdinati)
			{
				// The current warehouse lot looked up by IdLotto takes priority, and the lot's own
				// copy is used only when the lookup returns null.
				Lotto magLotto = AppManager.Lotti.GetItem2(lot.IdLotto);
				if (magLotto != null)
					cost += magLotto.Costo * lot.Netto;
				else
					cost += lot.Lotto.Costo * lot.Netto;
			}
			return cost;
		}


		#region Verifica pagamenti documenti

		/// <summary>
		/// Only the first entry for the id counts. If the payment has no entry for that document,
		/// it contributes 0.
		/// </summary>
		private static decimal Pagato(this List<PagamentoDocumento> ldoc, string idDoc)
		{
			PagamentoDocumento p = ldoc.FirstOrDefault(o => o.IdDocumento == idDoc);
			if (p != null)
				return p.ImportoCoperto;
			else
				return 0;
		}


		public static bool NonSaldata(this DocumentoBase doc)
		{
			// The document counts as unpaid only when the remainder exceeds 0.1. With Totale 100,
			// a paid amount of 99.95 leaves 0.05 and gives false, while 99.80 gives true. An
			// overpayment makes the remainder negative and also gives false.
			return doc.Totale - doc.Saldato() > System.Convert.ToDecimal(0.1);
		}


		public static decimal ASaldareContabile(this DocumentoBase doc)
		{
			// Credit notes reverse the sign. A credit note with Totale 50 and 20 settled yields
			// -30.
			if (doc is DocumentoUscita docu && docu.Causale == CausaleDocumentoUscita.NotaCredito)
				return doc.Saldato() - doc.Totale;

			if (doc is DocumentoIngresso doci && doci.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
				return doc.Saldato() - doc.Totale;

			return doc.Totale - doc.Saldato();
		}


		/// <summary>
		/// Unlike ASaldareContabile, the sign is never reversed for credit notes.
		/// </summary>
		public static decimal ASaldare(this DocumentoBase doc)
		{
			return doc.Totale - doc.Saldato();
		}


		/// <summary>
		/// Settled amounts come only from the given payments, not from the global store.
		/// </summary>
		public static decimal ASaldare(this DocumentoBase doc, IEnumerable<Pagamento> pagamenti)
		{
			return doc.Totale - doc.Saldato(pagamenti);
		}


		public static decimal Saldato(this DocumentoBase doc)
		{
			// The query is lazy and is only enumerated by the fallback sum at the end.
			IEnumerable<Pagamento> pagamenti = AppManager.Pagamenti.Items.Where(o => o.Documenti.Find(a => a.IdDocumento == doc.Id) != null);


			// The check compares exact types. Any other type takes the else branch, where the
			// as-cast yields null unless the document is a DocumentoIngresso, and the method then
			// uses the plain sum.
			if (typeof(DocumentoUscita) == doc.GetType())
			{
				DocumentoUscita docu = doc as DocumentoUscita;
				if (docu != null && docu.Causale == CausaleDocumentoUscita.FatturaDifferita)
				{
					IEnumerable<Pagamento> pag = AppManager.Pagamenti.Items.Where(o => o.Documenti.Find(a => a.IdDocumento == docu.Id) != null);

					decimal res = pag.Sum(o => o.Documenti.Pagato(docu.Id));
					// A deferred invoice also counts payments recorded against each referenced
					// document. If 30 is paid directly and two referenced documents have 40 and
					// 30, the result is 100.
					foreach (string ddt in doc.Riferiti)
					{
						pag = AppManager.Pagamenti.Items.Where(o => o.Documenti.Find(a => a.IdDocumento == ddt) != null);
						res += pag.Sum(o => o.Documenti.Pagato(ddt));
					}
					return res;
				}
			}
			else
			{
				DocumentoIngresso docu = doc as DocumentoIngresso;
				if (docu != null && docu.Causale == CausaleDocumentoIngresso.FatturaDifferitaAcquisto)
				{
					IEnumerable<Pagamento> pag = AppManager.Pagamenti.Items.Where(o => o.Documenti.Find(a => a.IdDocumento == doc.Id) != null);

					decimal res = pag.Sum(o => o.Documenti.Pagato(docu.Id));
					foreach (string ddt in doc.Riferiti)
					{
						pag = AppManager.Pagamenti.Items.Where(o => o.Documenti.Find(a => a.IdDocumento == ddt) != null);
						res += pag.Sum(o => o.Documenti.Pagato(ddt));
					}
					return res;
				}
			}


			// Reached for every document that is not a deferred invoice.
			return pagamenti.Sum(o => o.Documenti.Pagato(doc.Id));
		}


		public static decimal Saldato(this DocumentoBase doc, IEnumerable<Pagamento> pagamenti)
		{
			// The document's own payments are summed first, and the deferred-invoice branches
			// below add the referenced documents on top.
			IEnumerable<Pagamento> pag = pagamenti.Where(o => o.Documenti.Find(a => a.IdDocumento == doc.Id) != null);
			decimal res = pag.Sum(o => o.Documenti.Pagato(doc.Id));

			if (typeof(DocumentoUscita) == doc.GetType())
			{
				DocumentoUscita docu = doc as DocumentoUscita;
				if (docu != null && docu.Causale == CausaleDocumentoUscita.FatturaDifferita)
				{
					foreach (string ddt in doc.Riferiti)
					{
						pag = pagamenti.Where(o => o.Documenti.Find(a => a.IdDocumento == ddt) != null);
						res += pag.Sum(o => o.Documenti.Pagato(ddt));
					}
				}
			}
			else
			{
				DocumentoIngresso docu = doc as DocumentoIngresso;
				if (docu != null && docu.Causale == CausaleDocumentoIngresso.FatturaDifferitaAcquisto)
				{
					foreach (string ddt in doc.Riferiti)
					{
						pag = pagamenti.Where(o => o.Documenti.Find(a => a.IdDocumento == ddt) != null);
						res += pag.Sum(o => o.Documenti.Pagato(ddt));
					}
				}
			}

			return res;
		}

		#endregion


		#region Totali IVA

		/// <summary>
		/// Calcola il dettaglio del riepilogo IVA su di un documento.
		/// </summary>
		public static List<RiepilogoIVA> GetDettaglioIVA(this DocumentoBase doc)
		{
			// Services and lots contribute only when their IVA is positive, while packaging always
			// contributes. Line IVA values are summed unrounded.
			List<RiepilogoIVA> list = new List<RiepilogoIVA>();

			// Servizi
			foreach (Servizio servizio in doc.Servizi)
			{
				if (servizio.IVA > 0)
				{
					RiepilogoIVA riep = list.Find(o => o.Codice == servizio.CodiceIVA.Codice);
					if (riep == null)
					{
						riep = new RiepilogoIVA();
						riep.Codice = servizio.CodiceIVA.Codice;
						riep.Percentuale = servizio.CodiceIVA.PercentualeIVA;
						list.Add(riep);
					}

					riep.Imponibile += servizio.Imponibile;
					riep.IVA += servizio.IVA;
				}
			}


			// Service documents stop after the services, so their lots and packaging are ignored.
			if (doc.IsServizio)
				return list;


			// Lotti
			foreach (Lotto lotto in doc.Lotti)
			{
				if (lotto.IVA > 0)
				{
					RiepilogoIVA riep = list.Find(o => o.Codice == lotto.CodiceIVA.Codice);
					if (riep == null)
					{
						riep = new RiepilogoIVA();
						riep.Codice = lotto.CodiceIVA.Codice;
						riep.Percentuale = lotto.CodiceIVA.PercentualeIVA;
						list.Add(riep);
					}

					riep.Imponibile += lotto.Imponibile;
					riep.IVA += lotto.IVA;
				}
			}


			// Imballi
			foreach (ImballoUsato imb in doc.Imballi)
			{
				RiepilogoIVA riep = list.Find(o => o.Codice == imb.CodiceIVA.Codice);
				if (riep == null)
				{
					riep = new RiepilogoIVA();
					riep.Codice = imb.CodiceIVA.Codice;
					riep.Percentuale = imb.CodiceIVA.PercentualeIVA;
					list.Add(riep);
				}

				// Packaging with a zero VAT rate uses the deposit (Cauzione) as its taxable amount
				// instead of Imponibile.
				if (imb.CodiceIVA.PercentualeIVA == 0)
					riep.Imponibile += imb.Cauzione;
				else
					riep.Imponibile += imb.Imponibile;
				riep.IVA += imb.IVA;
			}


			return list;
		}



		/// <summary>
		/// C# picks this overload only when the static type is DocumentoUscita; a value typed as
		/// DocumentoBase gets the general version. Here VAT is recomputed per code from the rounded
		/// taxable total rather than summed from the lines.
		/// </summary>
		public static List<RiepilogoIVA> GetDettaglioIVA(this DocumentoUscita doc)
		{
			List<RiepilogoIVA> list = new List<RiepilogoIVA>();


			// Servizi
			if (doc.IsServizio)
			{
				// Unlike the general overload, services count here even when their IVA is zero.
				foreach (Servizio servizio in doc.Servizi)
				{
					RiepilogoIVA riep = list.Find(o => o.Codice == servizio.CodiceIVA.Codice);
					if (riep == null)
					{
						riep = new RiepilogoIVA();
						riep.Codice = servizio.CodiceIVA.Codice;
						riep.Percentuale = servizio.CodiceIVA.PercentualeIVA;
						list.Add(riep);
					}
					riep.Imponibile += servizio.Imponibile;
				}

				foreach (RiepilogoIVA riep in list)
				{
					riep.Imponibile = riep.Imponibile.Tronca();
					// A taxable 100.456 at 22% rounds to 100.46, and 100.46 × 22 / 100 = 22.1012
					// rounds to 22.10.
					riep.IVA = (riep.Imponibile * riep.Percentuale / 100).Tronca();
				}
				return list;
			}


			// Lotti
			foreach (LottoOrdinato lotto in doc.LottiOrdinati)
			{
				// Lots are grouped by the VAT code of their underlying Lotto.
				if (lotto.IVA > 0)
				{
					RiepilogoIVA riep = list.Find(o => o.Codice == lotto.Lotto.CodiceIVA.Codice);
					if (riep == null)
					{
						riep = new RiepilogoIVA();
						riep.Codice = lotto.Lotto.CodiceIVA.Codice;
						riep.Percentuale = lotto.Lotto.CodiceIVA.PercentualeIVA;
						list.Add(riep);
					}

					riep.Imponibile += lotto.Imponibile;
				}
			}

			// Imballi
			foreach (ImballoUsato imb in doc.Imballi)
			{
				RiepilogoIVA riep = list.Find(o => o.Codice == imb.CodiceIVA.Codice);
				if (riep == null)
				{
					riep = new RiepilogoIVA();
					riep.Codice = imb.CodiceIVA.Codice;
					riep.Percentuale = imb.CodiceIVA.PercentualeIVA;
					list.Add(riep);
				}

				if (imb.CodiceIVA.PercentualeIVA == 0)
					riep.Imponibile += imb.Cauzione;
				else
					riep.Imponibile += imb.Imponibile;
			}

			// ImballiResi
			foreach (ImballoUsato imb in doc.ImballiResi)
			{
				// Returned packaging subtracts from its code's taxable amount, which can leave a
				// row negative.
				RiepilogoIVA riep = list.Find(o => o.Codice == imb.CodiceIVA.Codice);
				if (riep == null)
				{
					riep = new RiepilogoIVA();
					riep.Codice = imb.CodiceIVA.Codice;
					riep.Percentuale = imb.CodiceIVA.PercentualeIVA;
					list.Add(riep);
				}
				if (imb.CodiceIVA.PercentualeIVA == 0)
					riep.Imponibile -= imb.Cauzione;
				else
					riep.Imponibile -= imb.Imponibile;
			}


			// Rounding happens after all additions and subtractions, so each code is rounded once.
			foreach (RiepilogoIVA riep in list)
			{
				riep.Imponibile = riep.Imponibile.Tronca();
				riep.IVA = (riep.Imponibile * riep.Percentuale / 100).Tronca();
			}

			return list;
		}



		/// <summary>
		/// Calcola il dettaglio del riepilogo IVA per la contabilità di una lista di documenti in ingresso.
		/// </summary>
		public static List<RiepilogoIVA> GetDettaglioIVAContabile(this List<DocumentoIngresso> docs)
		{
			List<RiepilogoIVA> list = new List<RiepilogoIVA>();

			foreach (DocumentoIngresso doc in docs)
			{
				// Each summary is a fresh list, so negating and merging its rows here leaves no
				// other caller's data changed.
				List<RiepilogoIVA> contenuto = doc.GetDettaglioIVA();

				// Purchase credit notes are negated so they reduce the accumulated totals.
				if (doc.Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto)
				{
					foreach (RiepilogoIVA riep in contenuto)
					{
						riep.Imponibile = -riep.Imponibile;
						riep.IVA = -riep.IVA;
					}
				}

				foreach (RiepilogoIVA riep in contenuto)
				{
					RiepilogoIVA new_riep = list.Find(o => o.Codice == riep.Codice);
					if (new_riep == null)
					{
						// The first row for a code is added as-is, and later documents accumulate
						// into that same object.
						list.Add(riep);
					}
					else
					{
						new_riep.Imponibile += riep.Imponibile;
						new_riep.IVA += riep.IVA;
					}
				}
			}

			return list;
		}



		/// <summary>
		/// Calcola il dettaglio del riepilogo IVA per la contabilità di una lista di documenti in uscita.
		/// </summary>
		public static List<RiepilogoIVA> GetDettaglioIVAContabile(this List<DocumentoUscita> docs)
		{
			List<RiepilogoIVA> list = new List<RiepilogoIVA>();

			foreach (DocumentoUscita doc in docs)
			{
				// Because doc is typed DocumentoUscita, this call uses the rounding overload, so
				// each document is rounded before merging.
				List<RiepilogoIVA> contenuto = doc.GetDettaglioIVA();

				// Sales credit notes are negated before merging so they offset invoices.
				if (doc.Causale == CausaleDocumentoUscita.NotaCredito)
				{
					foreach (RiepilogoIVA riep in contenuto)
					{
						riep.Imponibile = -riep.Imponibile;
						riep.IVA = -riep.IVA;
					}
				}

				foreach (RiepilogoIVA riep in contenuto)
				{
					RiepilogoIVA new_riep = list.Find(o => o.Codice == riep.Codice);
					if (new_riep == null)
					{
						list.Add(riep);
					}
					else
					{
						// Rows for the same code from several documents merge by plain addition,
						// and the merged sum is not rounded again.
						new_riep.Imponibile += riep.Imponibile;
						new_riep.IVA += riep.IVA;
					}
				}
			}

			return list;
		}

		#endregion
	}
}
