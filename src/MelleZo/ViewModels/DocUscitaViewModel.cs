using MelleZo.Models.Documenti;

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
    }
}
