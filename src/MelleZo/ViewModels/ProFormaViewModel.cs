using MelleZo.Models.Documenti;

namespace MelleZo.ViewModels
{
    public class ProFormaViewModel : DocumentiViewModel<DocumentoUscita>
    {
        public ProFormaViewModel() : base("IdCliente", o => o.Cliente?.Id, o => o.Causale)
        {
            Title = "Pro forma";
            SubscribeString = "ProForma";
            DataStoreName = "UWP_ProForma";
        }
    }
}
