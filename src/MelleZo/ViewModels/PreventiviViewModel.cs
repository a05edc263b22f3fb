using MelleZo.Models;
using MelleZo.Models.Documenti;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class PreventiviViewModel : ItemsViewModel<PreventivoServizi>
    {
        public PreventiviViewModel()
        {
            Title = "Preventivi";
            SubscribeString = "Preventivo";
            DataStoreName = "UWP_Preventivi";
        }

        //Salva il preventivo: modifica di quello già in archivio (stesso Id), altrimenti nuovo
        public void SalvaDocumento(PreventivoServizi documento)
        {
            if (GetItem2(documento.Id) != null)
                MessagingCenter.Send(documento, "Edit" + SubscribeString);
            else
                MessagingCenter.Send(documento, "Add" + SubscribeString);
        }
    }
}
