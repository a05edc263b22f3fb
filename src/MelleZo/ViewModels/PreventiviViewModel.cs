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
    }
}
