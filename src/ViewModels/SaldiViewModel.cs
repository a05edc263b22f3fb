/*
 * Combines the stored packaging balances loaded in Items with incoming and outgoing transport
 * documents to produce packaging balances per packaging code for one referenced id. Lookups only
 * read the in-memory Items of the base view model. GetSaldoTotaleImballi awaits both document
 * readers and folds every movement into one row per code. The GetSaldoDettaglioImballi overloads
 * instead list each movement for a single code: one overload reads the documents itself and
 * blocks, the other takes lists the caller has already loaded. In every row a positive stored
 * Valore counts as Dare and a negative one as Avere.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelleZo.ViewModels
{
    public class SaldiViewModel : ItemsViewModel<Models.Saldo>
    {
        /// <summary>
        /// Configures the inherited settings this view model is loaded with: title, subscription
        /// key, data store name and descending load order.
        /// </summary>
        public SaldiViewModel()
        {
            Title = "Saldi";
            SubscribeString = "Saldo";
            DataStoreName = "UWP_Saldi";
            LoadDescending = true;
        }

        /// <summary>
        /// Returns the first loaded record matching both the id and the balance type, or null when
        /// none matches.
        /// </summary>
        internal Saldo GetSaldo(string id, TipoSaldo tiposaldo)
        {
            return Items.FirstOrDefault(o => o.IdRiferito == id && o.TipoSaldo == tiposaldo);
        }

        /// <summary>
        /// Returns one entry per stored packaging record for the id, so several codes give several
        /// entries; the list is empty when nothing matches.
        /// </summary>
        internal List<Saldo> GetSaldiImballi(string id)
        {
            return Items.Where(o => o.IdRiferito == id && o.TipoSaldo == TipoSaldo.Imballi).ToList();
        }

        /// <summary>
        /// Builds one row per packaging code. Stored balances open the rows, incoming
        /// return-causale lines add to Dare, outgoing ones add to Avere, and packaging returned on
        /// outgoing documents adds to Dare. Lines flagged IsReso are skipped. Example: a stored
        /// Valore of -5 dated 1 March gives Avere 5. An incoming line of 4 colli on 1 April makes
        /// Dare 4, while one of 3 colli on 1 February is ignored. An outgoing line of 2 makes Avere
        /// 7, so Saldo = 4 - 7 = -3.
        /// </summary>
        internal async Task<List<SaldoImballoItem>> GetSaldoTotaleImballi(string id)
        {
            List<SaldoImballoItem> items = new List<SaldoImballoItem>();
            var saldi = Items.Where(o => o.IdRiferito == id && o.TipoSaldo == TipoSaldo.Imballi).ToList();
            foreach (var imb in saldi)
            {
                // Splits the signed stored value: Valore 8 gives Dare 8 and Avere 0, while Valore
                // -3 gives Dare 0 and Avere 3. Data keeps the balance date, which later limits
                // which documents count.
                items.Add(new SaldoImballoItem
                {
                    Codice = imb.Codice,
                    Descrizione = imb.Description,
                    Dare = imb.Valore > 0 ? imb.Valore : 0,
                    Avere = imb.Valore < 0 ? -imb.Valore : 0,
                    Data = imb.Data
                });
            }

            // Query filter text passed to the reader to leave out deferred purchase invoices; the
            // enum is interpolated by its name.
            var altro = new string[] { $"Causale <> '{CausaleDocumentoIngresso.FatturaDifferitaAcquisto}'" };
            // Fixed lower bound: documents dated earlier are never read, so the totals cover
            // movements from this date up to now.
            DateTime dataini = new DateTime(2015, 01, 01);
            List<DocumentoIngresso> ingressi = await AppManager.DDTIngresso.GetDirectList(dataini, DateTime.Now, id, altro);
            foreach (DocumentoIngresso ddt in ingressi)
            {
                foreach (var imb in ddt.Imballi.Where(o => !o.IsReso && (o.Causale == CausaleImballaggio.ResoConCauzione || o.Causale == CausaleImballaggio.ResoSenzaCauzione)))
                {
                    // Rows are matched by packaging code only, and the first match wins.
                    var riga = items.FirstOrDefault(o => o.Codice == imb.CodiceImballo);
                    if (riga == null)
                    {
                        // A code with no row yet starts a new row from this line's colli.
                        riga = new SaldoImballoItem
                        {
                            Codice = imb.CodiceImballo,
                            Descrizione = imb.Imballo.Descrizione,
                            Dare = imb.NumeroColli
                        };
                        items.Add(riga);
                    }
                    else
                    {
                        // Only documents dated on or after the row's date count, so movements
                        // dated before the stored balance are left out.
                        if (ddt.Data >= riga.Data) riga.Dare += imb.NumeroColli;
                    }
                }
            }
            // Outgoing documents are read without a filter string; deferred invoices are skipped
            // in the loop below instead.
            List<DocumentoUscita> uscite = await AppManager.DDTUscita.GetDirectList(dataini, DateTime.Now, id, null);
            foreach (DocumentoUscita ddt in uscite)
            {
                if (ddt.Causale != CausaleDocumentoUscita.FatturaDifferita)
                {
                    foreach (var imb in ddt.Imballi.Where(o => !o.IsReso && (o.Causale == CausaleImballaggio.ResoConCauzione || o.Causale == CausaleImballaggio.ResoSenzaCauzione)))
                    {
                        var riga = items.FirstOrDefault(o => o.Codice == imb.CodiceImballo);
                        if (riga == null)
                        {
                            riga = new SaldoImballoItem
                            {
                                Codice = imb.CodiceImballo,
                                Descrizione = imb.Imballo.Descrizione,
                                Avere = imb.NumeroColli
                            };
                            items.Add(riga);
                        }
                        else
                        {
                            // Same date rule as for incoming documents, here adding to Avere.
                            if (ddt.Data >= riga.Data) riga.Avere += imb.NumeroColli;
                        }
                    }
                    // Returned packaging on outgoing documents adds to Dare. Unlike Imballi, this
                    // collection is not filtered by IsReso or causale.
                    foreach (var imb in ddt.ImballiResi)
                    {
                        var riga = items.FirstOrDefault(o => o.Codice == imb.CodiceImballo);
                        if (riga == null)
                        {
                            riga = new SaldoImballoItem
                            {
                                Codice = imb.CodiceImballo,
                                Descrizione = imb.Imballo.Descrizione,
                                Dare = imb.NumeroColli
                            };
                            items.Add(riga);
                        }
                        else
                        {
                            if (ddt.Data >= riga.Data) riga.Dare += imb.NumeroColli;
                        }
                    }
                }
            }
            // Saldo is set only after all movements are folded in. A positive value means Dare
            // exceeds Avere.
            foreach (var i in items)
            {
                i.Saldo = i.Dare - i.Avere;
            }

            return items;
        }

        /// <summary>
        /// Lists every movement for one packaging code up to and including datafin, one row per
        /// document line, sorted by date. The caller is blocked until both document reads finish.
        /// </summary>
        internal List<SaldoImballoItem> GetSaldoDettaglioImballi(string id, string codeimb, DateTime datafin)
        {
            // Exclusive upper bound at the next midnight, so the whole datafin day counts. For
            // example, datafin 10 May 15:30 gives fin 11 May 00:00.
            DateTime fin = datafin.Date.AddDays(1);

            List<SaldoImballoItem> items = new List<SaldoImballoItem>();
            var saldo = Items.FirstOrDefault(o => o.IdRiferito == id && o.TipoSaldo == TipoSaldo.Imballi && o.Codice == codeimb);
            // The stored balance, matched on code as well, is shown only if it is dated before
            // fin.
            if (saldo != null && saldo.Data < fin)
            {
                items.Add(new SaldoImballoItem
                {
                    Codice = saldo.Codice,
                    Descrizione = saldo.Description,
                    Dare = saldo.Valore > 0 ? saldo.Valore : 0,
                    Avere = saldo.Valore < 0 ? -saldo.Valore : 0,
                    Data = saldo.Data
                });
            }
            var altro = new string[] { $"Causale <> '{CausaleDocumentoIngresso.FatturaDifferitaAcquisto}'" };
            DateTime dataini = new DateTime(2015, 01, 01);
            List<DocumentoIngresso> ingressi = null;
            // The read runs on a thread-pool thread and is waited on synchronously, so its
            // continuation does not need the caller's context while the caller is blocked. A
            // failure surfaces as an AggregateException from WaitAll.
            Task letturaIngressi = Task.Run(async () => ingressi = await AppManager.DDTIngresso.GetDirectList(dataini, fin, id, altro));
            Task.WaitAll(new Task[] { letturaIngressi });
            foreach (DocumentoIngresso ddt in ingressi)
            {
                // Unlike the totals, lines flagged IsReso are kept here.
                var imbs = ddt.Imballi.Where(o => o.CodiceImballo == codeimb && (o.Causale == CausaleImballaggio.ResoConCauzione || o.Causale == CausaleImballaggio.ResoSenzaCauzione));
                foreach (var imb in imbs)
                {
                    // Tipo reuses the incoming causale's numeric value as a TipoDocumento.
                    var riga = new SaldoImballoItem
                    {
                        Codice = imb.CodiceImballo,
                        Descrizione = imb.Imballo.Descrizione,
                        Causale = Enum.GetName(typeof(CausaleImballaggio), imb.Causale).SplitCamelCase(),
                        Dare = imb.NumeroColli,
                        Riferimento = new RiferimentoDocumento()
                        {
                            Data = ddt.Data,
                            IdDocumento = ddt.Id,
                            NumeroDocumento = ddt.NumeroDocumento,
                            Tipo = (TipoDocumento)ddt.Causale,
                        },
                        Data = ddt.Data,
                    };
                    // An IsReso line gets equal Dare and Avere, so it nets to zero but stays
                    // visible in the list.
                    if (imb.IsReso) riga.Avere = riga.Dare;
                    items.Add(riga);
                }
            }
            // Here deferred invoices are excluded by the query filter rather than in the loop.
            var altro2 = new string[] { $"Causale <> '{CausaleDocumentoUscita.FatturaDifferita}'" };
            List<DocumentoUscita> uscite = null;
            Task letturaUscite = Task.Run(async () => uscite = await AppManager.DDTUscita.GetDirectList(dataini, fin, id, altro2));
            Task.WaitAll(new Task[] { letturaUscite });
            foreach (DocumentoUscita ddt in uscite)
            {
                var imbs = ddt.Imballi.Where(o => o.CodiceImballo == codeimb && (o.Causale == CausaleImballaggio.ResoConCauzione || o.Causale == CausaleImballaggio.ResoSenzaCauzione));
                foreach (var imb in imbs)
                {
                    {
                        // Outgoing lines are marked IsCliente and count as Avere. Tipo is the
                        // outgoing causale's numeric value plus six, read as a TipoDocumento.
                        var riga = new SaldoImballoItem
                        {
                            Codice = imb.CodiceImballo,
                            Descrizione = imb.Imballo.Descrizione,
                            Causale = Enum.GetName(typeof(CausaleImballaggio), imb.Causale).SplitCamelCase(),
                            Riferimento = new RiferimentoDocumento()
                            {
                                Data = ddt.Data,
                                IdDocumento = ddt.Id,
                                NumeroDocumento = ddt.NumeroDocumento,
                                Tipo = (TipoDocumento)(ddt.Causale) + 6,
                            },
                            IsCliente = true,
                            Avere = imb.NumeroColli,
                            Data = ddt.Data,
                        };
                        items.Add(riga);
                        // Setting Dare after Add still changes the listed row, because rows are
                        // objects (the totals compare them with null). An IsReso line therefore
                        // ends with equal Dare and Avere.
                        if (imb.IsReso) riga.Dare = imb.NumeroColli;
                    }
                }
                // Returned packaging for this code counts as Dare and carries the same reference
                // fields as outgoing lines.
                foreach (var imb in ddt.ImballiResi.Where(o => o.CodiceImballo == codeimb))
                {
                    var riga = new SaldoImballoItem
                    {
                        Codice = imb.CodiceImballo,
                        Descrizione = imb.Imballo.Descrizione,
                        Causale = Enum.GetName(typeof(CausaleImballaggio), imb.Causale).SplitCamelCase(),
                        Riferimento = new RiferimentoDocumento()
                        {
                            Data = ddt.Data,
                            IdDocumento = ddt.Id,
                            NumeroDocumento = ddt.NumeroDocumento,
                            Tipo = (TipoDocumento)(ddt.Causale) + 6,
                        },
                        IsCliente = true,
                        Dare = imb.NumeroColli,
                        Data = ddt.Data,
                    };
                    items.Add(riga);
                }
            }
            // OrderBy is stable, so rows with the same Data keep their insertion order: stored
            // balance, then incoming, then outgoing.
            items = items.OrderBy(o => o.Data).ToList();
            return items;
        }

        /// <summary>
        /// Same listing as the overload above, but over documents the caller has already read. No
        /// date range or causale filter is applied to them, fin only decides whether the stored
        /// balance is shown, and a null list throws when enumerated.
        /// </summary>
        internal List<SaldoImballoItem> GetSaldoDettaglioImballi(string id, string codeimb, DateTime datafin, List<DocumentoIngresso> ingressi, List<DocumentoUscita> uscite)
        {
            DateTime fin = datafin.Date.AddDays(1);

            List<SaldoImballoItem> items = new List<SaldoImballoItem>();
            var saldo = Items.FirstOrDefault(o => o.IdRiferito == id && o.TipoSaldo == TipoSaldo.Imballi && o.Codice == codeimb);
            if (saldo != null && saldo.Data < fin)
            {
                items.Add(new SaldoImballoItem
                {
                    Codice = saldo.Codice,
                    Descrizione = saldo.Description,
                    Dare = saldo.Valore > 0 ? saldo.Valore : 0,
                    Avere = saldo.Valore < 0 ? -saldo.Valore : 0,
                    Data = saldo.Data
                });
            }
            foreach (DocumentoIngresso ddt in ingressi)
            {
                var imbs = ddt.Imballi.Where(o => o.CodiceImballo == codeimb && (o.Causale == CausaleImballaggio.ResoConCauzione || o.Causale == CausaleImballaggio.ResoSenzaCauzione));
                foreach (var imb in imbs)
                {
                    var riga = new SaldoImballoItem
                    {
                        Codice = imb.CodiceImballo,
                        Descrizione = imb.Imballo.Descrizione,
                        Causale = Enum.GetName(typeof(CausaleImballaggio), imb.Causale).SplitCamelCase(),
                        Dare = imb.NumeroColli,
                        Riferimento = new RiferimentoDocumento()
                        {
                            Data = ddt.Data,
                            IdDocumento = ddt.Id,
                            NumeroDocumento = ddt.NumeroDocumento,
                            Tipo = (TipoDocumento)ddt.Causale,
                        },
                        Data = ddt.Data,
                    };
                    if (imb.IsReso) riga.Avere = riga.Dare;
                    items.Add(riga);
                }
            }
            foreach (DocumentoUscita ddt in uscite)
            {
                var imbs = ddt.Imballi.Where(o => o.CodiceImballo == codeimb && (o.Causale == CausaleImballaggio.ResoConCauzione || o.Causale == CausaleImballaggio.ResoSenzaCauzione));
                foreach (var imb in imbs)
                {
                    {
                        var riga = new SaldoImballoItem
                        {
                            Codice = imb.CodiceImballo,
                            Descrizione = imb.Imballo.Descrizione,
                            Causale = Enum.GetName(typeof(CausaleImballaggio), imb.Causale).SplitCamelCase(),
                            Riferimento = new RiferimentoDocumento()
                            {
                                Data = ddt.Data,
                                IdDocumento = ddt.Id,
                                NumeroDocumento = ddt.NumeroDocumento,
                                Tipo = (TipoDocumento)(ddt.Causale) + 6,
                            },
                            IsCliente = true,
                            Avere = imb.NumeroColli,
                            Data = ddt.Data,
                        };
                        items.Add(riga);
                        if (imb.IsReso) riga.Dare = imb.NumeroColli;
                    }
                }
                // Every returned-packaging entry of each document is listed here, with no code
                // filter on this collection.
                foreach (var imb in ddt.ImballiResi)
                {
                    var riga = new SaldoImballoItem
                    {
                        Codice = imb.CodiceImballo,
                        Descrizione = imb.Imballo.Descrizione,
                        Causale = Enum.GetName(typeof(CausaleImballaggio), imb.Causale).SplitCamelCase(),
                        Riferimento = new RiferimentoDocumento()
                        {
                            Data = ddt.Data,
                            IdDocumento = ddt.Id,
                            NumeroDocumento = ddt.NumeroDocumento,
                            Tipo = (TipoDocumento)(ddt.Causale) + 6,
                        },
                        IsCliente = true,
                        Dare = imb.NumeroColli,
                        Data = ddt.Data,
                    };
                    items.Add(riga);
                }
            }
            // Sorted by date in the same stable way as the other overload.
            items = items.OrderBy(o => o.Data).ToList();
            return items;
        }
    }
}
