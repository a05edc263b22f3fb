/*
 * Computes installment amounts and due dates for a document's payment terms, and wraps a
 * TerminiPagamento in a flat set of properties for editing. The two static CalcolaPagamenti
 * overloads read the document's total, down payment and date, then write ImportoDovuto and
 * Scadenza back into the AtomPagamento objects held by the terms, so they change shared state and
 * return nothing. Each UtilPagamenti instance holds one TerminiPagamento and edits it in place. A
 * boolean per 30-day step adds or removes the installment with that Day, and the matching PC and
 * Conto properties edit that installment only once it exists. GetUtilPagamenti builds one wrapper
 * per terms object.
 */
using System;
using System.Collections.Generic;

using MelleZo.Models;
using MelleZo.Models.Documenti;

namespace MelleZo.Util
{
    /// <summary>
    /// Editing wrapper around one TerminiPagamento; every instance property reads or writes the
    /// wrapped object directly, so changes are visible to any other code holding the same terms.
    /// </summary>
    public class UtilPagamenti
    {
        /// <summary>
        /// The wrapped terms; every instance property dereferences it without a null check, so it
        /// must be non-null before any of them is used.
        /// </summary>
        private TerminiPagamento _tp = null;

        /// <summary>
        /// Starts from a newly created, empty terms object that no other code holds until
        /// TerminePagamento hands it out.
        /// </summary>
        public UtilPagamenti()
        {
            _tp = new TerminiPagamento();
        }
        /// <summary>
        /// Stores the given terms by reference; null is accepted here but makes every later
        /// property access throw NullReferenceException.
        /// </summary>
        public UtilPagamenti(TerminiPagamento tp)
        {
            _tp = tp;
        }

        /// <summary>
        /// Fills in amounts and due dates for a DocumentoBase and returns quietly when no terms are
        /// attached. Results go into the AtomPagamento objects themselves, so calling it again
        /// after the total or date changes recomputes them in place.
        /// </summary>
        internal static void CalcolaPagamenti(DocumentoBase fattura)
        {
            TerminiPagamento tp = fattura.Pagamenti;
            if (tp == null) return;
            // Installments share what remains after the down payment: Totale 1000 and Acconto 200
            // leave 800 to split.
            decimal importo = fattura.Totale - fattura.Acconto;
            DateTime datafattura = fattura.Data;
            // With FineMese the base date becomes the last day of the invoice month: 15 Feb 2024
            // goes to 1 Feb, then 1 Mar, then back one day to 29 Feb, so leap years and 30/31-day
            // months need no special case.
            if (tp.FineMese)
            {
                datafattura = new DateTime(datafattura.Year, datafattura.Month, 1);
                datafattura = datafattura.AddMonths(1);//In questo modo il giorno dopo sarà sempre fine mese
                datafattura = datafattura.AddDays(-1);
            }
            foreach (AtomPagamento atom in tp.AtomPagamenti)
            {
                // Percentages are on a 0-100 scale: 800 at 25 gives 200. Nothing here checks that
                // the percentages add up to 100, so the amounts need not sum to importo.
                atom.ImportoDovuto = importo * atom.ImportoPercentuale / 100;
                // Integer division turns the day count into whole months: 30 gives 1, 90 gives 3,
                // 360 gives 12, while 45 gives 1 and anything below 30 gives 0, meaning due on the
                // base date.
                int nmesi = atom.Day / 30;
                // Without FineMese, AddMonths keeps the day of month and clamps it when the target
                // month is shorter: 31 Jan plus one month is 28 or 29 Feb.
                if (!tp.FineMese)
                    atom.Scadenza = datafattura.AddMonths(nmesi);
                else
                {
                    // Adding months to a month-end date need not land on a month end: 28 Feb 2023
                    // plus one month is 28 Mar, so the end of scadeTemp's month is recomputed
                    // below, giving 31 Mar.
                    DateTime scadeTemp = datafattura.AddMonths(nmesi);
                    // The last day is found as the first of the next month minus one day; December
                    // needs its own branch because Month + 1 would be 13, which the DateTime
                    // constructor rejects with ArgumentOutOfRangeException.
                    if (scadeTemp.Month < 12)
                    {
                        atom.Scadenza = new DateTime(scadeTemp.Year, scadeTemp.Month + 1, 1);
                        atom.Scadenza = atom.Scadenza.AddDays(-1);
                    }
                    else
                    {
                        // A December date rolls to 1 Jan of the next year, and stepping back one
                        // day yields 31 Dec.
                        atom.Scadenza = new DateTime(scadeTemp.Year + 1, 1, 1);
                        atom.Scadenza = atom.Scadenza.AddDays(-1);
                    }
                }
            }
            // The immediate payment falls due on the base date, already moved to the month end
            // when FineMese is set; only its Scadenza is written here, its ImportoDovuto keeps
            // whatever value it had.
            if (tp.Immediato != null) tp.Immediato.Scadenza = datafattura;
        }
        /// <summary>
        /// Same computation as the DocumentoBase overload, for DocumentoUscita; a change to the
        /// amount or due-date rules must be made in both bodies to keep the two document kinds in
        /// step.
        /// </summary>
        internal static void CalcolaPagamenti(DocumentoUscita fattura)
        {
            TerminiPagamento tp = fattura.Pagamenti;
            if (tp == null) return;
            // Same split basis as above: 500 total with no down payment leaves all 500 for the
            // installments.
            decimal importo = fattura.Totale - fattura.Acconto;
            DateTime datafattura = fattura.Data;
            // Month-end base date traced the same way: 10 Apr becomes 30 Apr, and 31 Jan goes to 1
            // Jan, 1 Feb, then back to 31 Jan.
            if (tp.FineMese)
            {
                datafattura = new DateTime(datafattura.Year, datafattura.Month, 1);
                datafattura = datafattura.AddMonths(1);//In questo modo il giorno dopo sarà sempre fine mese
                datafattura = datafattura.AddDays(-1);
            }
            foreach (AtomPagamento atom in tp.AtomPagamenti)
            {
                // An installment of 40 on 500 gets 200.
                atom.ImportoDovuto = importo * atom.ImportoPercentuale / 100;
                // Whole months from the day count: with Day 60 and an invoice of 30 Apr without
                // FineMese the due date is 30 Jun.
                int nmesi = atom.Day / 30;
                if (!tp.FineMese)
                    atom.Scadenza = datafattura.AddMonths(nmesi);
                else
                {
                    // Day 60 from a base of 30 Nov gives 30 Jan, whose month end is recomputed to
                    // 31 Jan; from 30 Apr it gives 30 Jun, already a month end.
                    DateTime scadeTemp = datafattura.AddMonths(nmesi);
                    if (scadeTemp.Month < 12)
                    {
                        atom.Scadenza = new DateTime(scadeTemp.Year, scadeTemp.Month + 1, 1);
                        atom.Scadenza = atom.Scadenza.AddDays(-1);
                    }
                    else
                    {
                        // December case: incrementing the year keeps the month number from
                        // reaching 13.
                        atom.Scadenza = new DateTime(scadeTemp.Year + 1, 1, 1);
                        atom.Scadenza = atom.Scadenza.AddDays(-1);
                    }
                }
            }
            // Immediate share due on the base date, as in the other overload.
            if (tp.Immediato != null) tp.Immediato.Scadenza = datafattura;
        }
        /// <summary>
        /// Wraps each terms object in list order; the wrappers share the same TerminiPagamento
        /// instances, so edits through them change the originals. A null list throws
        /// NullReferenceException in the foreach, and null elements are wrapped as they are.
        /// </summary>
        public static List<UtilPagamenti> GetUtilPagamenti(List<TerminiPagamento> ll)
        {
            List<UtilPagamenti> lup = new List<UtilPagamenti>();
            foreach (TerminiPagamento tp in ll) lup.Add(new UtilPagamenti(tp));
            return lup;
        }

        /// <summary>
        /// Returns the wrapped object itself, so the caller sees every edit made through this
        /// wrapper's properties.
        /// </summary>
        public TerminiPagamento TerminePagamento { get { return _tp; } }
        public string Codice
        {
            get { return _tp.Codice; }
            set { _tp.Codice = value; }
        }
        public string Descrizione
        {
            get { return _tp.Descrizione; }
            set { _tp.Descrizione = value; }
        }
        /// <summary>
        /// The flag is the presence of the immediate installment: true exactly when _tp.Immediato
        /// is non-null.
        /// </summary>
        public bool Immediato
        {
            get { return _tp.Immediato != null; }
            set
            {
                // Setting true keeps an existing installment, so its percentage and account
                // survive repeated true assignments; setting false discards it together with both
                // values.
                if (value)
                {
                    if (_tp.Immediato == null)
                        _tp.Immediato = new AtomPagamento();
                }
                else
                    _tp.Immediato = null;
            }
        }

        /// <summary>
        /// Reads 0 when there is no immediate installment, and a write is silently dropped then, so
        /// Immediato must be set to true before ImmediatoPC.
        /// </summary>
        public decimal ImmediatoPC
        {
            get { if (_tp.Immediato != null) return _tp.Immediato.ImportoPercentuale; else return 0; }
            set { if (_tp.Immediato != null) _tp.Immediato.ImportoPercentuale = value; }
        }
        /// <summary>
        /// Same rule as ImmediatoPC: null when absent, and writes are ignored until Immediato is
        /// true.
        /// </summary>
        public string ImmediatoConto
        {
            get { if (_tp.Immediato != null) return _tp.Immediato.IdConto; else return null; }
            set { if (_tp.Immediato != null) _tp.Immediato.IdConto = value; }
        }

        /// <summary>
        /// Pass-through; CalcolaPagamenti uses this flag to decide whether the base date and each
        /// due date snap to month ends.
        /// </summary>
        public bool FineMese
        {
            get { return _tp.FineMese; }
            set { _tp.FineMese = value; }
        }

        /// <summary>
        /// True when _tp.Pagamenti holds an installment with Day 30, which CalcolaPagamenti turns
        /// into one month after the base date.
        /// </summary>
        public bool g30
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 30);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 30;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // An entry is added only when none exists, so assigning true twice leaves one
                // entry. Removal drops only the instance Find returned, so with two Day 30 entries
                // the getter would still report true after setting false.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Account of the 30-day installment; null when absent, and a write is lost unless g30 is
        /// already true, so set g30 before g30Conto.
        /// </summary>
        public string g30Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 30);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 30;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        /// <summary>
        /// Percentage of the 30-day installment, 0 when absent; like g30Conto it writes only to an
        /// existing entry, so a value assigned before g30 becomes true is dropped.
        /// </summary>
        public decimal g30PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 30);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 30;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        //60
        public bool g60
        {
            // Same pattern for Day 60, two months: without FineMese an invoice of 15 Mar falls due
            // 15 May.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 60);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 60;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // New entries start with only Day set, so percentage and account keep their
                // defaults until g60PC and g60Conto are written.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Reads give 0 and writes are ignored unless a Day 60 entry exists.
        /// </summary>
        public decimal g60PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 60);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 60;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when no Day 60 entry exists; set g60 first for a write to stick.
        /// </summary>
        public string g60Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 60);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 60;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //90
        public bool g90
        {
            // Day 90, three months: with FineMese an invoice of 10 Oct has base 31 Oct,
            // AddMonths(3) gives 31 Jan, and the month end stays 31 Jan.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 90);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 90;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Adds at most one Day 90 entry and removes only the first one found, as for g30.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// 0 when absent; a write needs g90 set to true first.
        /// </summary>
        public decimal g90PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 90);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 90;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when absent; a write needs g90 set to true first.
        /// </summary>
        public string g90Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 90);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 90;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //120
        public bool g120
        {
            // Day 120, four months: 31 Jan without FineMese becomes 31 May.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 120);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 120;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 120; a fresh entry carries only its Day.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Writes are dropped unless g120 is true.
        /// </summary>
        public decimal g120PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 120);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 120;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when no Day 120 entry exists, and writes are dropped then.
        /// </summary>
        public string g120Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 120);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 120;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //150
        public bool g150
        {
            // Day 150, five months: from a FineMese base of 30 Sep, AddMonths(5) gives 28 or 29
            // Feb, which is already a month end.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 150);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 150;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Add or remove the Day 150 entry, keeping at most one added through here.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// 0 when absent; requires g150 first.
        /// </summary>
        public decimal g150PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 150);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 150;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when absent; requires g150 first.
        /// </summary>
        public string g150Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 150);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 150;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //180
        public bool g180
        {
            // Day 180, six months: 31 Aug without FineMese gives 28 or 29 Feb because AddMonths
            // clamps the day.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 180);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 180;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 180, following the same add-once, remove-first rule.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Writes are dropped unless g180 is true.
        /// </summary>
        public decimal g180PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 180);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 180;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when no Day 180 entry exists.
        /// </summary>
        public string g180Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 180);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 180;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //210
        public bool g210
        {
            // Day 210, seven months: a FineMese base of 30 Jun plus seven months is 30 Jan,
            // recomputed to 31 Jan.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 210);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 210;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 210.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// 0 when absent; writes need g210 first.
        /// </summary>
        public decimal g210PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 210);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 210;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when absent; writes need g210 first.
        /// </summary>
        public string g210Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 210);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 210;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //240
        public bool g240
        {
            // Day 240, eight months: 31 Jan without FineMese falls due 30 Sep after clamping.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 240);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 240;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 240.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Writes are dropped unless g240 is true.
        /// </summary>
        public decimal g240PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) =>  o.Day == 240);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 240;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when no Day 240 entry exists.
        /// </summary>
        public string g240Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 240);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 240;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }

        //270
        public bool g270
        {
            // Day 270, nine months: a FineMese base of 31 Mar gives 31 Dec, which goes through the
            // December branch and stays 31 Dec.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 270);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 270;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 270.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// 0 when absent; writes need g270 first.
        /// </summary>
        public decimal g270PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 270);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 270;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when absent; writes need g270 first.
        /// </summary>
        public string g270Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 270);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 270;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //300
        public bool g300
        {
            // Day 300, ten months: 15 Jan without FineMese falls due 15 Nov.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 300);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 300;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 300.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Writes are dropped unless g300 is true.
        /// </summary>
        public decimal g300PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 300);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 300;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when no Day 300 entry exists.
        /// </summary>
        public string g300Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 300);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 300;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //330
        public bool g330
        {
            // Day 330, eleven months: a FineMese base of 31 Jan plus eleven months is 31 Dec,
            // again handled by the December branch.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 330);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 330;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 330.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// 0 when absent; writes need g330 first.
        /// </summary>
        public decimal g330PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 330);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 330;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when absent; writes need g330 first.
        /// </summary>
        public string g330Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 330);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 330;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
        //360
        public bool g360
        {
            // Day 360, twelve months, the longest step these toggles offer: 29 Feb 2024 without
            // FineMese falls due 28 Feb 2025 because AddMonths clamps.
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 360);
                if (ap == null) return false;
                return true;
            }
            set
            {
                int day = 360;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                // Toggle for Day 360.
                if (value)
                {
                    if (ap == null)
                        _tp.Pagamenti.Add(new AtomPagamento() { Day = day });
                }
                else
                {
                    if (ap != null)
                        _tp.Pagamenti.Remove(ap);
                }
            }
        }
        /// <summary>
        /// Writes are dropped unless g360 is true.
        /// </summary>
        public decimal g360PC
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 360);
                if (ap != null) return ap.ImportoPercentuale; else return 0;
            }
            set
            {
                int day = 360;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.ImportoPercentuale = value;
            }
        }
        /// <summary>
        /// Null when no Day 360 entry exists, and writes are dropped then.
        /// </summary>
        public string g360Conto
        {
            get
            {
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == 360);
                if (ap != null) return ap.IdConto; else return null;
            }
            set
            {
                int day = 360;
                AtomPagamento ap = _tp.Pagamenti.Find((o) => o.Day == day);
                if (ap != null) ap.IdConto = value;
            }
        }
    }
}
