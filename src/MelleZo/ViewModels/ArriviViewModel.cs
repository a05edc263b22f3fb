using MelleZo.Models;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class ArriviViewModel : ItemsViewModel<Arrivo>
    {
        public ArriviViewModel()
        {
            Title = "Arrivi";
            SubscribeString = "Arrivo";
            DataStoreName = "UWP_Arrivi";
        }

        // ultimo lotto dell'articolo arrivato dal fornitore (gli arrivi sono in ordine dal più recente)
        internal Lotto GetLastLotto(string idfornitore, string codice)
        {
            var test = Items.FirstOrDefault(o => o.IdFornitore == idfornitore &&
            o.Lotti.FirstOrDefault(a => a.CodiceArticolo == codice) != null);
            if (test == null)
                return null;
            return test.Lotti.FirstOrDefault(a => a.CodiceArticolo == codice);
        }

        // arrivi non ancora registrati in un documento
        public List<Arrivo> GetArriviNonRegistrati()
        {
            return Items.Where(o => string.IsNullOrEmpty(o.IdDocumento)).ToList();
        }
    }
}
