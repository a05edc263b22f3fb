using MelleZo.Models;
using System;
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

        //Pesate di vendita del periodo non ancora in un documento
        internal List<Pesata> GetPesateNonRegistrati(DateTime dataIni, DateTime dataFin, bool fatture = true, bool ricevute = false)
        {
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;
            return GetPesateNonRegistrati().Where(o => o.Data < fin && o.Data >= ini).ToList();
        }
    }
}
