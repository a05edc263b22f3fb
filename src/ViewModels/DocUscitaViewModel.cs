using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelleZo.ViewModels
{
    public class DocUscitaViewModel : DocumentiViewModel<DocumentoUscita>
    {
        public DocUscitaViewModel() : base("IdCliente", o => o.Cliente?.Id, o => o.Causale)
        {
            Title = "Documenti in uscita";
            SubscribeString = "DocUscita";
            DataStoreName = "UWP_DocUscita";
            // NumeroDoc is an extra archive field. FillFields must add a value under exactly this
            // name.
            _info.Add(new PersistFieldInfo { Name = "NumeroDoc", Tipo = typeof(string) });
        }

        //Il numero del documento (con il sezionale) è un campo dell'archivio, per le letture per sezionale
        protected override Hashtable FillFields(DocumentoUscita item, List<PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            res.Add("NumeroDoc", item.NumeroDocumento);
            return res;
        }

        // ultima riga venduta al cliente con quel lotto (i documenti sono in ordine dal più recente)
        internal LottoOrdinato GetLastByLotto(string idcliente, string barcode)
        {
            // The first match is the latest document, given the list order. Documents without a
            // client never match a non-null id.
            var test = Items.FirstOrDefault(o => o.Cliente?.Id == idcliente &&
            o.LottiOrdinati.FirstOrDefault(a => a.Lotto?.BarCode == barcode) != null);
            return test?.LottiOrdinati.FirstOrDefault(a => a.Lotto?.BarCode == barcode);
        }

        // ultima riga venduta al cliente con quell'articolo
        internal LottoOrdinato GetLastLotto(string idcliente, string codice)
        {
            var test = Items.FirstOrDefault(o => o.Cliente?.Id == idcliente &&
            o.LottiOrdinati.FirstOrDefault(a => a.Lotto?.CodiceArticolo == codice) != null);
            return test?.LottiOrdinati.FirstOrDefault(a => a.Lotto?.CodiceArticolo == codice);
        }

        //DDT non ancora riferiti da una fattura differita
        public List<DocumentoUscita> GetDDTNonRegistrati()
        {
            // These are the ids named by deferred invoices. A DDT stays pending while no deferred
            // invoice names it.
            var riferiti = ItemsFiltered[(int)CausaleDocumentoUscita.FatturaDifferita].SelectMany(o => o.Riferiti).ToList();
            return Items.Where(o => o.Causale == CausaleDocumentoUscita.DDT && !riferiti.Contains(o.Id)).ToList();
        }

        //Documenti del periodo, di ogni causale, letti direttamente dall'archivio
        public Task<List<DocumentoUscita>> GetMeseDDT(DateTime ini, DateTime fin)
        {
            return GetDirectList(ini, fin, (string[])null);
        }

        //Vendite del periodo non pagate (note di credito escluse): una riga per documento con il da saldare in Dare
        public async Task<List<PrimaNotaItem>> GetNonPagati(DateTime ini, DateTime fin)
        {
            var sospesi = await GetSospesi(ini, fin);
            // Credit notes are left out and the oldest come first. The client is carried in the
            // Fornitore column.
            return sospesi.Where(o => o.Causale != CausaleDocumentoUscita.NotaCredito).OrderBy(o => o.Data).Select(o => new PrimaNotaItem
            {
                Id = o.Id,
                Data = o.Data,
                Causale = o.Causale.ToString().SplitCamelCase(),
                Documento = o.RiferimentoString,
                Fornitore = o.Cliente,
                Riferimento = new RiferimentoDocumento { IdDocumento = o.Id },
                Dare = o.ASaldare(),
            }).ToList();
        }
    }
}
