using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelleZo.ViewModels
{
    public class DocIngressoModelView : ItemsViewModel<DocumentoIngresso>
    {
        public DocIngressoModelView()
        {
            Title = "Documenti in entrata";
            SubscribeString = "DocIngresso";
            DataStoreName = "UWP_DocIngresso";
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) },
                new PersistFieldInfo { Name = "Causale", Tipo = typeof(string) },
                new PersistFieldInfo { Name = "IdFornitore", Tipo = typeof(string) }
            };
        }

        protected override Hashtable FillFields(DocumentoIngresso item, List<PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            res.Add("Data", item.Data);
            res.Add("Causale", item.Causale.ToString());
            res.Add("IdFornitore", item.Fornitore?.Id);
            return res;
        }

        public Task<List<DocumentoIngresso>> GetDirectList(DateTime ini, DateTime fin, string idFornitore, string[] altri = null)
        {
            return GetDirectList(ini, fin, new[] { $"IdFornitore = '{idFornitore}'" }.Concat(altri ?? new string[0]).ToArray());
        }

        public ILookup<int, DocumentoIngresso> ItemsFiltered => Items.ToLookup(o => (int)o.Causale);
    }
}
