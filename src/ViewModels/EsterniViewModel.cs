/*
 * Paged view model over Pesata records from one data store, loaded in descending order. Pesate
 * with causale CLD are kept out of Items unless AppManager.InCLoud, both while loading and after
 * add or edit messages. It also finds lots per client, filters active Vendita pesate without a
 * document, queries the store directly by date range, and fills year-closing data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class EsterniViewModel : PagerViewModel<Pesata>
    {
        public EsterniViewModel() : base()
        {
            SubscribeString = "PesataEsterni";
            Title = "Pesate Esterni";
            DataStoreName = "uwp_wf_pesate_esterni";
            LoadDescending = true;
            // These persisted field names must match the keys that FillFields adds for each item.
            List<Persist.PersistFieldInfo> col = new List<Persist.PersistFieldInfo>();
            col.Add(new Persist.PersistFieldInfo() { Name = "Anno", Tipo = typeof(int) });
            col.Add(new Persist.PersistFieldInfo() { Name = "Esterno", Tipo = typeof(string) });
            col.Add(new Persist.PersistFieldInfo() { Name = "Data", Tipo = typeof(DateTime) });
            _info = col;
            if (AppManager.CaricaSoloAnnoCorrente)
                AnnoRegolato = true;

            AddHandler();
        }

        protected override Hashtable FillFields(Pesata item, List<Persist.PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            // Anno is derived from Data, and Esterno stores the client id. Hashtable.Add throws on
            // a duplicate key, so the base must not already add any of these three keys.
            res.Add("Anno", item.Data.Year);
            res.Add("Esterno", item.IdCliente);
            res.Add("Data", item.Data);
            return res;
        }

        private void AddHandler()
        {
            // The message names get SubscribeString appended, so only PostEditPesataEsterni and
            // PostAddPesataEsterni reach these handlers.
            MessagingCenter.Subscribe<Pesata>(this, "PostEdit" + SubscribeString, item =>
            {
                if (item.Causale == CausalePesata.CLD && !AppManager.InCLoud)
                    Items.Remove(item);
            });
            MessagingCenter.Subscribe<Pesata>(this, "PostAdd" + SubscribeString, item =>
            {
                if (item.Causale == CausalePesata.CLD && !AppManager.InCLoud)
                    Items.Remove(item);
            });
        }

        internal LottoOrdinato GetLast(string idcliente, string codice)
        {
            // This returns the matching lot from the first pesata in Items order for that client
            // that contains the article code, or null if none matches.
            var test = this.Items.FirstOrDefault(o => o.IdCliente == idcliente &&
            o.Lotti.FirstOrDefault(a => a.Lotto.CodiceArticolo == codice) != null);
            if (test == null)
                return null;
            return test.Lotti.FirstOrDefault(a => a.Lotto.CodiceArticolo == codice);
        }

        internal LottoOrdinato GetLastByLotto(string idcliente, string barcode)
        {
            // Same lookup as GetLast, but it matches on the lot barcode instead of the article
            // code.
            var test = this.Items.FirstOrDefault(o => o.IdCliente == idcliente &&
            o.Lotti.FirstOrDefault(a => a.Lotto.BarCode == barcode) != null);
            if (test == null)
                return null;
            return test.Lotti.FirstOrDefault(a => a.Lotto.BarCode == barcode);
        }

        protected override void Caricamento(Item item)
        {
            // Items that are not Pesata go straight to the base, so the loading marker with a null
            // Id and Text "COMPLETED" still reaches PagerViewModel and triggers SyncPage.
            Pesata c = item as Pesata;
            if (c == null)
            {
                base.Caricamento(item);
                return;
            }

            // CLD pesate are dropped here unless running in cloud, which matches the removal done
            // by the message handlers.
            if ((c.Causale != CausalePesata.CLD) || AppManager.InCLoud)
                base.Caricamento(item);
        }

        public List<Pesata> GetPesateNonRegistrati(string includedoc = null)
        {
            // With includedoc, pesate already linked to that document id are kept alongside the
            // unlinked ones.
            if (string.IsNullOrEmpty(includedoc))
                return Items.Where(o => o.Attivo && string.IsNullOrEmpty(o.IdDocumento) && o.Causale == CausalePesata.Vendita).ToList();
            else
                return Items.Where(o => o.Attivo && (string.IsNullOrEmpty(o.IdDocumento) || o.IdDocumento == includedoc) && o.Causale == CausalePesata.Vendita).ToList();
        }

        public override Pesata Duplica(Pesata item)
        {
            var res = base.Duplica(item);
            return res;
        }

        internal List<Pesata> GetPesateNonRegistrati(DateTime dataIni, DateTime dataFin, bool fatture = true, bool ricevute = false)
        {
            // The upper bound is midnight after dataFin, so the whole last day is included. Dates
            // on the same day at any times cover that day from midnight up to, but not including,
            // the next midnight.
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;
            return Items.Where(o => o.Data < fin && o.Data >= ini && o.Attivo && string.IsNullOrEmpty(o.IdDocumento) && o.Causale == CausalePesata.Vendita).ToList();
        }

        internal async Task<List<Pesata>> GetDirectList(DateTime ini, DateTime fin, string[] otherparams = null)
        {
            fin = fin.Date.AddDays(1);
            ini = ini.Date;
            // This query goes straight to the store and bypasses Items. Any extra string
            // conditions are appended after the two date bounds.
            var DateCond = new string[] { "Data >= " + DataStore.Date(ini), "Data < " + DataStore.Date(fin) };
            List<string> Cond = new List<string>(DateCond);
            if (otherparams != null && otherparams.Length > 0)
                Cond.AddRange(otherparams);
            var list = await DataStore.GetItemsAsyncDirect(Cond.ToArray());
            return list;
        }

        public override RegolazioneAnno GetChiusuraAnno(int anno, string newstore = null)
        {
            var res = base.GetChiusuraAnno(anno, newstore);
            DateTime maxdata = new DateTime(anno + 1, 1, 1);
            DateTime mindata = new DateTime(anno, 1, 1);
            // After sorting descending by NumCode, index 0 holds the highest code and the last
            // entry the lowest. If the year has no pesate, the base result is returned unchanged.
            var LsOrdinatoDate = Items.Where(o => o.Data < maxdata && o.Data >= mindata)
                                    .OrderByDescending(a => a.NumCode)
                                    .ToList();
            if (LsOrdinatoDate.Count > 0)
            {
                res.NumCodeFinale = LsOrdinatoDate[0].NumCode;
                res.NumCodeIniziale = LsOrdinatoDate[LsOrdinatoDate.Count - 1].NumCode;
                var aprti = LsOrdinatoDate.FindAll(o => string.IsNullOrEmpty(o.IdDocumento) && o.Causale == CausalePesata.Vendita);
                foreach (var item in aprti)
                    res.Aperti.Add(item.Id);
            }
            return res;
        }
    }
}
