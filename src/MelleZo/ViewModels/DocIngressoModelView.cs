using MelleZo.Models.Documenti;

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
    }
}
