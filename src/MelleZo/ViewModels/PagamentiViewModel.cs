using MelleZo.Models;
using MelleZo.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class PagamentiViewModel : ItemsViewModel<Pagamento>
    {
        public PagamentiViewModel()
        {
            Title = "Pagamenti";
            SubscribeString = "Pagamento";
            DataStoreName = "UWP_Pagamenti";
            //Data e soggetto sono campi del contenitore, per le letture dirette filtrate
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) },
                new PersistFieldInfo { Name = "IdFornitore", Tipo = typeof(string) }
            };
        }

        protected override Hashtable FillFields(Pagamento item, List<PersistFieldInfo> info)
        {
            var res = base.FillFields(item, info);
            res.Add("Data", item.Data);
            res.Add("IdFornitore", item.Fornitore?.Id);
            return res;
        }

        public Task<List<Pagamento>> GetDirectList(DateTime ini, DateTime fin, string idFornitore)
        {
            return GetDirectList(ini, fin, new[] { $"IdFornitore = '{idFornitore}'" });
        }

        //Salva il pagamento: l'importo copre i documenti nell'ordine, dopo aver scalato le note di credito
        public void SalvaPagamento(Pagamento pagamento, bool nuovo)
        {
            decimal disponibile = pagamento.Importo;
            foreach (var doc in pagamento.Documenti.Where(o => o.ImportoDovuto < 0))
            {
                doc.ImportoCoperto = -doc.ImportoDovuto;
                disponibile += doc.ImportoCoperto;
            }
            foreach (var doc in pagamento.Documenti.Where(o => o.ImportoDovuto >= 0))
            {
                doc.ImportoCoperto = Math.Max(0, Math.Min(doc.ImportoDovuto, disponibile));
                disponibile -= doc.ImportoCoperto;
            }
            MessagingCenter.Send(pagamento, (nuovo ? "Add" : "Edit") + SubscribeString);
        }
    }
}
