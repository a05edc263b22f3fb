using MelleZo.Models.Documenti;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class DocUscitaViewModel : DocumentiViewModel<DocumentoUscita>
    {
        public DocUscitaViewModel() : base("IdCliente", o => o.Cliente?.Id, o => o.Causale)
        {
            Title = "Documenti in uscita";
            SubscribeString = "DocUscita";
            DataStoreName = "UWP_DocUscita";
        }

        //DDT non ancora riferiti da una fattura differita
        public List<DocumentoUscita> GetDDTNonRegistrati()
        {
            var riferiti = ItemsFiltered[(int)CausaleDocumentoUscita.FatturaDifferita].SelectMany(o => o.Riferiti).ToList();
            return Items.Where(o => o.Causale == CausaleDocumentoUscita.DDT && !riferiti.Contains(o.Id)).ToList();
        }
    }
}
