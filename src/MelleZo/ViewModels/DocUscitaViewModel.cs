using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelleZo.ViewModels
{
    public class DocUscitaViewModel : ItemsViewModel<DocumentoUscita>
    {
        public DocUscitaViewModel()
        {
            Title = "Documenti in uscita";
            SubscribeString = "DocUscita";
            DataStoreName = "UWP_DocUscita";
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) },
                new PersistFieldInfo { Name = "Causale", Tipo = typeof(string) },
                new PersistFieldInfo { Name = "IdCliente", Tipo = typeof(string) }
            };
        }

        protected override Hashtable FillFields(DocumentoUscita item, List<PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            res.Add("Data", item.Data);
            res.Add("Causale", item.Causale.ToString());
            res.Add("IdCliente", item.Cliente?.Id);
            return res;
        }

        public Task<List<DocumentoUscita>> GetDirectList(DateTime ini, DateTime fin, string idCliente, string[] altri = null)
        {
            return GetDirectList(ini, fin, new[] { $"IdCliente = '{idCliente}'" }.Concat(altri ?? new string[0]).ToArray());
        }

        public ILookup<int, DocumentoUscita> ItemsFiltered => Items.ToLookup(o => (int)o.Causale);
    }
}
