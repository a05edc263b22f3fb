using MelleZo.Models;
using System.Collections.Generic;

namespace MelleZo.Util
{
    //Pesate di un cliente da scegliere per un documento (SelectPesatePage)
    public class GruppoPesate : List<SelectPesate>
    {
        public string IdCliente { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Null when Clienti has no entry for IdCliente.
        /// </summary>
        public string ClienteName => AppManager.Clienti.GetItem(IdCliente)?.Nome;
    }

    /// <summary>
    /// One weighing and its own tick.
    /// </summary>
    public class SelectPesate
    {
        public Pesata Pesata { get; set; }
        public bool Selected { get; set; }
    }
}
