using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class EntiViewModel : ItemsViewModel<Ente>
    {
        public EntiViewModel()
        {
            // The Add, Edit and Delete message names are built from SubscribeString, and
            // DataStoreName names the archive.
            Title = "Enti";
            SubscribeString = "Ente";
            DataStoreName = "UWP_Enti";
        }
    }
}
