/*
 * Keeps the warehouse's current stock and its archive of exhausted stock in step with changes to
 * lots (Lotto) and weighings (Pesata). Changes arrive as MessagingCenter notifications. The
 * handlers work out which Stock a change touches, then either send the matching stock message
 * (AddStock, EditStock, DeleteStock or their archive versions) or rebuild that stock's Scarichi
 * and save it to the right data store. The other methods look up stock by barcode, move stock
 * between the current list and the archive, and group stock by CodiceArticolo for lists and
 * supplier statistics. The archive is the StoricoModelView held in _storico, and most lookups
 * search the current Items before it.
 */
using FatturaElettronica.Common;
using FatturaElettronica.Ordinaria;
using FatturaElettronica.Ordinaria.BodyElements;
using MelleZo.Models;
using MelleZo.Util;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class MagazzinoViewModel : ItemsViewModel<Stock>
    {
        /// <summary>
        /// Archive view model, created in the constructor. Its Items are the fallback for barcode
        /// and lot lookups, and its DataStore holds stock flagged IsEsaurito.
        /// </summary>
        StoricoModelView _storico = null;
        public MagazzinoViewModel()
        {
            Title = "Magazzino";
            SubscribeString = nameof(Stock);
            // nameof gives "MagazzinoViewModel" and Replace strips "ViewModel", so the store name
            // is "UWP_Magazzino".
            DataStoreName = "UWP_" + nameof(MagazzinoViewModel).Replace("ViewModel","");
            _storico = new StoricoModelView();
            LoadDescending = true;
            // The subscriptions are registered with this instance as subscriber, once per
            // constructed view model.
            Intercept();
        }

        internal StoricoModelView Storico { get => _storico; set => _storico = value; }
        public override void InitAsync(bool start_load = false)
        {
            // On an Esterna workstation the archive is not initialised here, so lookups that fall
            // back to it work on whatever it already holds.
            if(AppManager.Postazione != TipoPostazione.Esterna)
                _storico.InitAsync(start_load);
            base.InitAsync(start_load);
        }

        internal Stock GetFirstBarcode(string barcode)
        {
            // Codes shorter than 5 characters are read as a short progressive number. For example,
            // "42" becomes the current year followed by ".00042". Longer input is used unchanged.
            if (barcode.Length < 5)
                barcode = $"{DateTime.Today.Year}.{barcode.PadLeft(5, '0')}";
            // Searches current stock only and is case-insensitive. A barcode match may be a
            // substring, but a Codice match must be the whole code.
            return Items.FirstOrDefault(o => o.Lotto.BarCode.ToLower().Contains(barcode.ToLower()) || o.Lotto.Codice.ToLower() == barcode.ToLower());
        }

        internal Stock GetBarcode(string barcode)
        {
            // Exact, case-insensitive match on either BarCode or Codice, searching current stock
            // only.
            string barco = barcode.ToLower();
            return Items.FirstOrDefault(o => o.Lotto.BarCode.ToLower() == barco ||  o.Lotto.Codice.ToLower() == barco);
        }
        internal Stock GetAllBarcode(string barcode)
        {
            string barco = barcode.ToLower();
            var result = Items.FirstOrDefault(o => o.Lotto.BarCode.ToLower() == barco || o.Lotto.Codice.ToLower() == barco);
            if (result != null)
                return result;
            return _storico.Items.FirstOrDefault(o => o.Lotto.BarCode.ToLower() == barco || o.Lotto.Codice.ToLower() == barco);
        }
        internal Stock GetAllBarcodeSolo(string barcode)
        {
            // Only BarCode is compared, using ==, against the lowercased input. Current stock is
            // searched before the archive.
            string barco = barcode.ToLower();
            var result = Items.FirstOrDefault(o => o.Lotto.BarCode == barco);
            if (result != null)
                return result;
            return _storico.Items.FirstOrDefault(o => o.Lotto.BarCode == barco);
        }

        /// <summary>
        /// Sends a saved lot to the stock that holds it. A lot in current stock gets EditStock, a
        /// lot in the archive gets EditArchivioStock, and a lot found in neither gets a new Stock
        /// wrapped around it with AddStock. The lot is assigned before each send, so handlers
        /// receive the updated one.
        /// </summary>
        void CeckLotto(Lotto lotto)
        {
            var item = Items.Where(o => o.Lotto.Id == lotto.Id).FirstOrDefault();
            if(item != null)
            {
                item.Lotto = lotto;
                MessagingCenter.Send(item, "EditStock");
            }
            else
            {
                var arc = GetFromArchivio(lotto.Id);
                if(arc != null)
                {
                    arc.Lotto = lotto;
                    MessagingCenter.Send(arc, "EditArchivioStock");
                }
                else
                {
                    var ne = new Stock(lotto);
                    MessagingCenter.Send(ne, "AddStock");
                }
                
            }
        }
        
        void Intercept()
        {
            // Both messages only raise a change notification for Gruppi, so bound views call
            // GetGruppi again.
            MessagingCenter.Subscribe<List<Stock>>(this, "CompletedStock", (listitem) =>
            {
                OnPropertyChanged(nameof(Gruppi));
            });
            MessagingCenter.Subscribe<Stock>(this, "ModifyListStock", (item) =>
            {
                OnPropertyChanged(nameof(Gruppi));
            });

            // Edits and additions of a lot share CeckLotto, so an added lot that is already in
            // stock is handled as an edit.
            MessagingCenter.Subscribe<Lotto>(this, "PostEditLotto", (lotto) =>
            {
                CeckLotto(lotto);
            });

            MessagingCenter.Subscribe<Lotto>(this, "PostAddLotto", (lotto) =>
            {
                CeckLotto(lotto);
            });


            MessagingCenter.Subscribe<Lotto>(this, "PostDeleteLotto", (lotto) =>
            {
                // A deleted lot is removed from current stock if present, otherwise from the
                // archive. If it is in neither, no message is sent.
                var item = Items.Where(o => o.Lotto.Id == lotto.Id).FirstOrDefault();
                if (item != null)
                    MessagingCenter.Send(item, "DeleteStock");
                else
                {
                    var arc = GetFromArchivio(lotto.Id);
                    if (arc != null)
                        MessagingCenter.Send(arc, "DeleteArchivioStock");
                }
            });

            MessagingCenter.Subscribe<Pesata>(this, "PostEditPesata", (pesata) =>
            {
                AggiornaMagazzino(pesata);
            });
            MessagingCenter.Subscribe<Pesata>(this, "PostAddPesata", (pesata) =>
            {
                AggiornaMagazzino(pesata);
            });
            MessagingCenter.Subscribe<Pesata>(this, "PostDeletePesata", (pesata) =>
            {
                // A deleted weighing must only lose its Scarichi. Setting Causale to
                // NonSpecificato stops AggiornaMagazzino from adding new ones. That method copies
                // the causale into a local before its first await, so restoring it on the next
                // line does not bring the additions back.
                var prec = pesata.Causale;
                pesata.Causale = CausalePesata.NonSpecificato;
                AggiornaMagazzino(pesata);
                pesata.Causale = prec;
            });
        }

        public async Task AggiornaTutto(Pesata pesata)
        {
            // Pass one covers the archive. Every archived stock holding a Scarico from this
            // weighing has those Scarichi removed, working on the in-memory copies.
            var storici = _storico.Items.Where(o => o.Scarichi.FirstOrDefault(a => a.IdPesata == pesata.Id) != null).ToList();
            foreach (var item in storici)
            {
                var coll = item.Scarichi.Where(o => o.IdPesata == pesata.Id).ToList();
                foreach (var old in coll)
                    item.Scarichi.Remove(old);
            } 

            if (pesata.Causale != CausalePesata.NonSpecificato)
            {
                // Adds one Scarico per weighing row to the archived stock whose Lotto.Id matches
                // that row's lot. Rows with no archived match are skipped.
                foreach(var lotto in pesata.Lotti)
                {
                    var lott = _storico.Items.FirstOrDefault(o=>o.Lotto.Id == lotto.Lotto.Id);
                    if (lott != null)
                    {
                        lott.Scarichi.Add(new Scarico()
                        {
                            Causale = pesata.Causale,
                            Data = pesata.Data,
                            IdLotto = lotto.Lotto.Id,
                            IdLottoOrdinato = lotto.Id,
                            IdPesata = pesata.Id,
                            IdCliente = pesata.IdCliente,
                            PesoNetto = lotto.Netto,
                            Prezzo = lotto.Prezzo,
                            Pezzi = lotto.NumeroColli
                        });
                        // The Contains check means each stock is saved once, even when several
                        // rows point to the same lot.
                        if (!storici.Contains(lott))
                            storici.Add(lott);
                    }   
                }
            }
           
            // Saves are awaited one at a time, and archive stocks are written before pass two
            // starts on current stock.
            foreach(var totupdate in storici)
            {
                await Storico.DataStore.UpdateItemAsync(totupdate);
            }
            // Pass two repeats the same remove-then-add steps on current stock, reusing the
            // storici variable.
            storici = Items.Where(o => o.Scarichi.FirstOrDefault(a => a.IdPesata == pesata.Id) != null).ToList();
            foreach (var item in storici)
            {
                // Before removing, the stored copy's Scarichi and Lotto replace the in-memory
                // ones. If the store has no copy, the in-memory values are kept.
                var toupdate = await DataStore.GetItemAsync(item.Id);


                if(toupdate != null)
                {
                    item.Scarichi = toupdate.Scarichi;
                    item.Lotto = toupdate.Lotto;
                }
                var coll = item.Scarichi.Where(o => o.IdPesata == pesata.Id).ToList();
                foreach (var old in coll)
                    item.Scarichi.Remove(old);
            }

            if (pesata.Causale != CausalePesata.NonSpecificato)
            {
                foreach (var lotto in pesata.Lotti)
                {
                    var lott = Items.FirstOrDefault(o => o.Lotto.Id == lotto.Lotto.Id);
                    if (lott != null)
                    {
                        lott.Scarichi.Add(new Scarico()
                        {
                            Causale = pesata.Causale,
                            Data = pesata.Data,
                            IdLotto = lotto.Lotto.Id,
                            IdLottoOrdinato = lotto.Id,
                            IdPesata = pesata.Id,
                            IdCliente = pesata.IdCliente,
                            PesoNetto = lotto.Netto,
                            Prezzo = lotto.Prezzo,
                            Pezzi = lotto.NumeroColli
                        });

                        if (!storici.Contains(lott))
                            storici.Add(lott);
                    }
                }
            }

            foreach (var totupdate in storici)
            {
                await DataStore.UpdateItemAsync(totupdate);
            }
        }
        /// <summary>
        /// async void, so message handlers cannot await it and its exceptions don't reach them. The
        /// affected stocks are gathered first: current stocks already holding a Scarico from this
        /// weighing, plus, for each row, the stock with the same IdLotto. That stock is looked for
        /// in current stock first, then in the archive. Each gathered stock is refreshed from its
        /// store, stripped of this weighing's Scarichi, given new ones unless the causale is
        /// NonSpecificato, and saved back.
        /// </summary>
        public async void AggiornaMagazzino(Pesata pesata)
        {
            var causale = pesata.Causale;
            var storici = Items.Where(o => o.Scarichi.FirstOrDefault(a => a.IdPesata == pesata.Id) != null).ToList();

            foreach (var lotto in pesata.Lotti)
            {
                // Rows whose lot is already gathered are skipped, so no stock enters the list
                // twice.
                var lott = storici.Find(o => o.IdLotto == lotto.IdLotto);
                if (lott == null)
                {
                    var magaz = Items.FirstOrDefault(o => o.IdLotto == lotto.IdLotto);
                    if (magaz == null)
                        magaz = Storico.Items.FirstOrDefault(o => o.IdLotto == lotto.IdLotto);
                    if (magaz != null)
                        storici.Add(magaz);
                } 
            }
            foreach (var item in storici)
            {
                Stock toupdate = null;
                // IsEsaurito decides which store the fresh copy comes from, and later which store
                // it is saved to.
                if (item.IsEsaurito)
                    toupdate = await Storico.DataStore.GetItemAsync(item.Id);
                else
                    toupdate = await DataStore.GetItemAsync(item.Id);

                if (toupdate != null)
                {
                    item.Scarichi = toupdate.Scarichi;
                    item.Lotto = toupdate.Lotto;
                }
                // Any Scarichi from this weighing are removed even when the causale is
                // NonSpecificato. This is what makes the delete handler work.
                var coll = item.Scarichi.Where(o => o.IdPesata == pesata.Id).ToList();
                foreach (var old in coll)
                    item.Scarichi.Remove(old);
            }

            if (causale != CausalePesata.NonSpecificato)
            {
                foreach (var lotto in pesata.Lotti)
                {
                    var lott = storici.FirstOrDefault(o => o.IdLotto == lotto.IdLotto);
                    if (lott != null)
                    {
                        // A return to the supplier is stored with a negated net weight. For
                        // example, a row of 12.5 becomes -12.5. Prezzo and Pezzi are copied
                        // unchanged.
                        if(pesata.Causale == CausalePesata.ResoAlFornitore)
                        {
                            lott.Scarichi.Add(new Scarico()
                            {
                                Causale = pesata.Causale,
                                Data = pesata.Data,
                                IdLotto = lotto.Lotto.Id,
                                IdLottoOrdinato = lotto.Id,
                                IdPesata = pesata.Id,
                                IdCliente = pesata.IdCliente,
                                PesoNetto = -lotto.Netto,
                                Prezzo = lotto.Prezzo,
                                Pezzi = lotto.NumeroColli
                            });
                        }
                        else
                        {
                            lott.Scarichi.Add(new Scarico()
                            {
                                Causale = pesata.Causale,
                                Data = pesata.Data,
                                IdLotto = lotto.Lotto.Id,
                                IdLottoOrdinato = lotto.Id,
                                IdPesata = pesata.Id,
                                IdCliente = pesata.IdCliente,
                                PesoNetto = lotto.Netto,
                                Prezzo = lotto.Prezzo,
                                Pezzi = lotto.NumeroColli
                            });
                        }
                       
                    }
                    else
                    {
                        // No gathered stock matches this row's lot, so the row is only logged and
                        // gets no Scarico.
                        Console.WriteLine("Ci siamo persi un lotto");
                    }
                }
            }

            foreach (var totupdate in storici)
            {
                // The stock goes back to the same store it was read from, chosen by IsEsaurito.
                if (totupdate.IsEsaurito)
                    await Storico.DataStore.UpdateItemAsync(totupdate);
                else
                    await DataStore.UpdateItemAsync(totupdate);
            }
        }

        internal void AggiornaInterno(Lotto lotto)
        {
            // Only archived stock is refreshed. A lot that is not in the archive is ignored.
            var arc = GetFromArchivio(lotto.Id);
            if(arc != null)
            {
                arc.Lotto = lotto;
                MessagingCenter.Send(arc, "EditArchivioStock");
            }
            
        }

        public async void Archivia(Stock stock)
        {
            // Both copies are read by Stock Id. When the current store has no copy, the instance
            // passed in is used instead.
            var on = await DataStore.GetItemAsync(stock.Id);
            var ar = await Storico.DataStore.GetItemAsync(stock.Id);
            if (on == null)
                on = stock;
            // The archived result must be flagged exhausted in both IsEsaurito and SwitchEsaurito,
            // on both copies, so either copy ends up archived in that state.
            on.IsEsaurito = true;
            if (!on.SwitchEsaurito)
                on.SwitchEsaurito = true;

            if (ar != null)
            {
                ar.IsEsaurito = true;
                ar.SwitchEsaurito = true;
            }
            // The archive write is sent first and the removal from current stock second, both
            // between BeginTransaction and CommitTransaction. The archive write is an add when no
            // archived copy exists, otherwise an edit of the archived copy.
            AppManager.BeginTransaction();
            if (ar == null)
                MessagingCenter.Send(on, "AddArchivioStock");
            else
                MessagingCenter.Send(ar, "EditArchivioStock");

            if (on != null)
                MessagingCenter.Send(on, "DeleteStock");
            AppManager.CommitTransaction();
        }

        /// <summary>
        /// Mirror of Archivia. When the archive has no copy the instance passed in is used, both
        /// flags are cleared, and the stock is added to or edited in current stock before
        /// DeleteArchivioStock is sent.
        /// </summary>
        public async void UnArchivia(Stock stock)
        {
            var on = await DataStore.GetItemAsync(stock.Id);

            var ar = await Storico.DataStore.GetItemAsync(stock.Id);

            if (ar == null)
                ar = stock;
            ar.IsEsaurito = false;
            if (ar.SwitchEsaurito)
                ar.SwitchEsaurito = false;

            if (on != null)
            {
                on.IsEsaurito = false;
                on.SwitchEsaurito = false;
            }
            AppManager.BeginTransaction();
            if (on == null)
                MessagingCenter.Send(ar, "AddStock");
            else
                MessagingCenter.Send(on, "EditStock");

            if (ar != null)
                MessagingCenter.Send(ar, "DeleteArchivioStock");
            AppManager.CommitTransaction();
        }

        //Lo stock con quell'Id è esaurito: segnato tale o già in archivio
        internal bool IsEsaurito(string idstock)
        {
            // Current stock is checked first, and its IsEsaurito flag decides the result.
            // Otherwise the result is true only for a non-empty id found in the archive, so a null
            // or empty id returns false.
            var stock = GetItem2(idstock);
            if (stock != null)
                return stock.IsEsaurito;
            return !string.IsNullOrEmpty(idstock) && _storico.GetItem(idstock) != null;
        }

        private Stock GetFromArchivio(string id)
        {
            // Matches on Lotto.Id, not on the Stock's own Id.
            return _storico.Items.FirstOrDefault(o => o.Lotto.Id == id);
        }

        /// <summary>
        /// Rebuilt from current Items on every read. The setter ignores its value and only raises
        /// the change notification.
        /// </summary>
        public List<GruppoLotti> Gruppi { get => GetGruppi(); set { OnPropertyChanged(nameof(Gruppi)); } }

        public List<StatFornitore> GetStatisticheFornitori(DateTime dataIni, DateTime dataFin,bool tutti = false)
        {
            // The range covers whole days. Times are dropped and the end moves to midnight after
            // dataFin. For example, dataIni day 3 at 15:00 and dataFin day 5 at 09:00 include lots
            // created from day 3 00:00 up to, but not including, day 6 00:00.
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;

            List<StatFornitore> list = new List<StatFornitore>();

            // Unless tutti is set, only lots with QuantoDisponibile above zero count. The same
            // filter is then applied to the archive.
            var all = Items.Where(o => o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini && (tutti || o.Lotto.QuantoDisponibile > 0)).ToList();
            
            all.AddRange(_storico.Items.Where(o => o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini && (tutti || o.Lotto.QuantoDisponibile > 0)));

            // One StatFornitore per supplier, each holding that supplier's lots grouped by
            // article. The list is ordered by UltimoCarico, most recent first.
            var fornitori = all.GroupBy(o => o.Lotto.IdFornitore).ToList();

            StatFornitore stfor;
            foreach(var item in fornitori)
            {
                stfor = new StatFornitore { IdFornitore = item.Key };
                stfor.Gruppi = GetStatisticheFornitori(stfor.IdFornitore, item.ToList());
                list.Add(stfor);
            }
            var sucesso = list.OrderByDescending(o => o.UltimoCarico).ToList();

            return sucesso;
        }

        public List<GruppoLotti> GetStatisticheFornitori(string idfornitore, List<Stock> lista = null)
        {
            List<GruppoLotti> output = new List<GruppoLotti>();
            // With no list given, the supplier's current and archived stock is gathered and sorted
            // by article. A list that is passed in is grouped in its own order, since GroupBy
            // orders groups by each key's first appearance.
            if (lista == null)
            {
                var all = Items.Where(o => o.Lotto.IdFornitore == idfornitore).ToList();
                all.AddRange(_storico.Items.Where(o => o.Lotto.IdFornitore == idfornitore));
                lista = all.OrderBy(o => o.CodiceArticolo).ToList();
            }
                

            var gruppi = lista.GroupBy(o => o.CodiceArticolo);

            GruppoLotti gr;
            foreach (var item in gruppi)
            {
                gr = new GruppoLotti();
                gr.AddRange(item);
                output.Add(gr);
            }
            return output;
        }

        public List<GruppoLotti> GetGruppi()
        {
            List<GruppoLotti> output = new List<GruppoLotti>();
            // Only current stock not flagged exhausted is included. There is one GruppoLotti per
            // CodiceArticolo, in article order.
            var lista = Items.Where(o => !o.IsEsaurito).OrderBy(o => o.CodiceArticolo);
            var gruppi = lista.GroupBy(o => o.CodiceArticolo);

            GruppoLotti gr;
            foreach (var item in gruppi)
            {
                gr = new GruppoLotti();
                gr.AddRange(item);
                output.Add(gr);
            }
            return output;
        }

        public List<GruppoLotti> GetGruppi(string idfornitore ,DateTime dataIni,DateTime dataFin, bool cliente = false)
        {
            List<GruppoLotti> output = new List<GruppoLotti>();
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;

            List<Stock> lista = null;
            // An empty or null id means no supplier or customer filter, only the creation-date
            // range, which uses the same whole-day rule as the statistics.
            if (string.IsNullOrEmpty(idfornitore))
                lista = Items.Where(o => !o.IsEsaurito && o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini).OrderBy(o => o.CodiceArticolo).ToList();
            else
            {
                if(!cliente)
                    lista = Items.Where(o => !o.IsEsaurito && o.Lotto.IdFornitore == idfornitore && o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini).OrderBy(o => o.CodiceArticolo).ToList();
                else
                    lista = Items.Where(o => !o.IsEsaurito && o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini && o.Scarichi.FirstOrDefault(a=>a.IdCliente == idfornitore) != null).OrderBy(o => o.CodiceArticolo).ToList();
            }
                

            var gruppi = lista.GroupBy(o => o.CodiceArticolo);

            GruppoLotti gr;
            foreach (var item in gruppi)
            {
                gr = new GruppoLotti();
                gr.AddRange(item);
                output.Add(gr);
            }
            return output;
        }

        public List<GruppoLotti> GetGruppi(IEnumerable<Stock> lista, List<string > idfornitore, List<string> idcliente, DateTime dataIni, DateTime dataFin)
        {
            List<GruppoLotti> output = new List<GruppoLotti>();
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;

            List<Stock> lis = null;
            // An empty supplier list means no supplier filter. The lists themselves must not be
            // null, since Count is read.
            if (idfornitore.Count > 0)
                lis = lista.Where(o => !o.IsEsaurito && idfornitore.Contains( o.Lotto.IdFornitore) && o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini).ToList();
            else
                lis = lista.Where(o => !o.IsEsaurito && o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini).ToList() ;

            if (idcliente.Count > 0)
            {
                // Keeps stock with at least one Scarico to any listed customer.
                lis = lis.Where(o => o.Scarichi.Where(a => idcliente.Contains(a.IdCliente)).ToList().Count > 0).ToList();

                // The filtered list is cloned with Serializzatore before Scarichi are replaced, so
                // each item's Scarichi are narrowed to the listed customers on the clones.
                lis = Serializzatore<List<Stock>>.BinaryClone(lis);
                
                foreach(var item in lis)
                {
                    item.Scarichi = new System.Collections.ObjectModel.ObservableCollection<Scarico>(item.Scarichi.Where(o => idcliente.Contains(o.IdCliente)));
                }
            }

            var gruppi = lis.GroupBy(o => o.CodiceArticolo);

            GruppoLotti gr;
            foreach (var item in gruppi)
            {
                gr = new GruppoLotti();
                gr.AddRange(item);
                output.Add(gr);
            }
            return output;
        }

        /// <summary>
        /// Unlike the other overloads, this one has no IsEsaurito filter and does not sort, and the
        /// customer filter keeps every Scarico of the matching stock.
        /// </summary>
        public List<GruppoLotti> GetGruppi(IEnumerable<Stock> lista, string idfornitore, string idcliente, DateTime dataIni, DateTime dataFin)
        {
            List<GruppoLotti> output = new List<GruppoLotti>();
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;

            List<Stock> lis = null;
            if (string.IsNullOrEmpty(idfornitore))
                lis = lista.Where(o=>o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini).ToList();
            else
            {
                lis = lista.Where(o => o.Lotto.IdFornitore == idfornitore && o.Lotto.DataCreazione < fin && o.Lotto.DataCreazione >= ini).ToList();
            }

            if (!string.IsNullOrEmpty(idcliente))
            {
                lis = lis.Where(o => o.Scarichi.FirstOrDefault(a => a.IdCliente == idcliente) != null).ToList();
            }


            var gruppi = lis.GroupBy(o => o.CodiceArticolo);

            GruppoLotti gr;
            foreach (var item in gruppi)
            {
                gr = new GruppoLotti();
                gr.AddRange(item);
                output.Add(gr);
            }
            return output;
        }

        public List<GruppoLotti> GetGruppi(IEnumerable<Stock> lista)
        {
            List<GruppoLotti> output = new List<GruppoLotti>();
            // Drops exhausted stock from the given sequence and groups the rest by article, in
            // article order.
            var lis = lista.Where(o => !o.IsEsaurito).OrderBy(o => o.CodiceArticolo);
            var gruppi = lis.GroupBy(o => o.CodiceArticolo);

            GruppoLotti gr;
            foreach (var item in gruppi)
            {
                gr = new GruppoLotti();
                gr.AddRange(item);
                output.Add(gr);
            }
            return output;
        }

        internal List<Stock> Filtered(string testo)
        {
            // BarCode is matched as given. The other three fields are lowercased, with null read
            // as "", but testo is used as passed, so those three only match lowercase text.
            return Items.Where(o => o.Lotto.BarCode.Contains(testo) ||  (o.Lotto.CodiceArticolo??"").ToLower().Contains(testo) || (o.Lotto.Descrizione??"").ToLower().Contains(testo) || (o.Lotto.DescArticolo??"").ToLower().Contains(testo)).ToList();
        }

        internal async Task<int> GetNextInterno()
        {
            int year = DateTime.Today.Year; 

            if (year == 0)
                year = DateTime.Now.Year;


            // Opens a per-year store named "UWP_<year>_interni" and adds a new Item with a fresh
            // Guid. It returns the NumCode that item carries after AddItemAsync.
            var ds =  new MockDataStore<Item>();
            await ds.InitAsync($"UWP_{year}_interni");
            var it = new Item { Id = Guid.NewGuid().ToString() };
            await ds.AddItemAsync(it);
            return it.NumCode;
        }

        internal List<Stock> GetLottiInterni()
        {
            // Internal lots are those whose barcode contains "i-" (case-sensitive), searched in
            // current stock only.
            return Items.Where(o => o.Lotto.BarCode.Contains("i-")).ToList();
        }
    }
}
