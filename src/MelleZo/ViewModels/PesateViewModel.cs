using MelleZo.Models;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class PesateViewModel : ItemsViewModel<Pesata>
    {
        public PesateViewModel()
        {
            Title = "Pesate";
            SubscribeString = "Pesata";
            DataStoreName = "UWP_Pesate";
        }

        //Pesate di vendita non ancora in un documento (o nel documento includedoc)
        public List<Pesata> GetPesateNonRegistrati(string includedoc = null)
        {
            return Items.Where(o => o.Attivo && (string.IsNullOrEmpty(o.IdDocumento) || o.IdDocumento == includedoc) && o.Causale == CausalePesata.Vendita).ToList();
        }
    }
}
