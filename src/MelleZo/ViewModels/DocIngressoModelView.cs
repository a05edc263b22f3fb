using MelleZo.Models.Documenti;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class DocIngressoModelView : DocumentiViewModel<DocumentoIngresso>
    {
        public DocIngressoModelView() : base("IdFornitore", o => o.Fornitore?.Id, o => o.Causale)
        {
            Title = "Documenti in entrata";
            SubscribeString = "DocIngresso";
            DataStoreName = "UWP_DocIngresso";
        }

        //Messaggio se lo stesso documento del fornitore (causale, numero e anno) è già registrato, altrimenti ""
        public string CheckEsistente(DocumentoIngresso documento)
        {
            var esistente = Items.FirstOrDefault(o => o.Id != documento.Id && o.Fornitore?.Id == documento.Fornitore?.Id &&
                o.Causale == documento.Causale && o.NumeroDocumento == documento.NumeroDocumento);
            return esistente == null ? "" : $"Documento già registrato: {esistente.RiferimentoString}";
        }
    }
}
