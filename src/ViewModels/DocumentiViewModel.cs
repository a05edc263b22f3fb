using MelleZo.Models.Documenti;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    //Archivio di documenti: data, causale e soggetto sono campi del contenitore, per le letture dirette filtrate
    public class DocumentiViewModel<T> : ItemsViewModel<T> where T : DocumentoBase
    {
        readonly string _soggetto;
        readonly Func<T, string> _idSoggetto;
        readonly Func<T, Enum> _causale;

        public DocumentiViewModel(string soggetto, Func<T, string> idSoggetto, Func<T, Enum> causale)
        {
            _soggetto = soggetto;
            _idSoggetto = idSoggetto;
            _causale = causale;
            // Each name here is an archive column. FillFields must add a value under every one of
            // them.
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) },
                new PersistFieldInfo { Name = "Causale", Tipo = typeof(string) },
                new PersistFieldInfo { Name = soggetto, Tipo = typeof(string) }
            };
        }

        protected override Hashtable FillFields(T item, List<PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            res.Add("Data", item.Data);
            res.Add("Causale", _causale(item).ToString());
            res.Add(_soggetto, _idSoggetto(item));
            return res;
        }

        public Task<List<T>> GetDirectList(DateTime ini, DateTime fin, string idSoggetto, string[] altri = null)
        {
            // The subject condition comes first, then any extra conditions. The date range from
            // GetDirectList applies to all of them.
            return GetDirectList(ini, fin, new[] { $"{_soggetto} = '{idSoggetto}'" }.Concat(altri ?? new string[0]).ToArray());
        }

        //Elimina il documento dall'archivio
        public void EliminaDocumento(T documento)
        {
            MessagingCenter.Send(documento, "Delete" + SubscribeString);
        }

        //Salva un documento del back office: una fattura o nota al cliente ha la sua fattura elettronica, da inviare
        public virtual void SalvaDocumentoBW(T documento)
        {
            SalvaDocumento(documento);
            // Only causali from Fattura to NotaDebito in enum order qualify. An existing e-invoice
            // for the document blocks a new one, so each document gets at most one.
            if (documento is DocumentoUscita doc && doc.Causale >= CausaleDocumentoUscita.Fattura && doc.Causale <= CausaleDocumentoUscita.NotaDebito
                && AppManager.FattureCModel.Items.All(o => o.IdFatturaAssociata != doc.Id))
                MessagingCenter.Send(new Models.eFatture.eFattura { Id = Guid.NewGuid().ToString(), IdFatturaAssociata = doc.Id, Stato = "Da Inviare", Numero = doc.Numero, Data = doc.Data }, "Add" + AppManager.FattureCModel.SubscribeString);
        }

        //Numero successivo all'ultimo dei documenti con la stessa causale nello stesso anno
        public int GetNextNumeroDocumento(Enum causale, int anno)
        {
            // DefaultIfEmpty makes the first document of a causale in a year get number 1.
            return Items.Where(o => _causale(o).Equals(causale) && o.Data.Year == anno).Select(o => o.Numero).DefaultIfEmpty().Max() + 1;
        }

        /// <summary>
        /// The lookup is rebuilt on every access and is keyed by the integer value of the causale.
        /// </summary>
        public ILookup<int, T> ItemsFiltered => Items.ToLookup(o => Convert.ToInt32(_causale(o)));

        //Documenti del periodo non ancora saldati, esclusi quelli riferiti da un altro documento (i DDT già fatturati)
        public Task<List<T>> GetSospesi(DateTime ini, DateTime fin)
        {
            // A null Riferiti counts as no references.
            var riferiti = new HashSet<string>(Items.SelectMany(o => o.Riferiti ?? new List<string>()));
            // Whole days are covered, from midnight of ini to just before the midnight after fin.
            return Task.FromResult(Items.Where(o => o.Data >= ini.Date && o.Data < fin.Date.AddDays(1) && !riferiti.Contains(o.Id) && o.NonSaldata()).ToList());
        }
    }
}
