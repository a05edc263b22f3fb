/*
 * Generic item list for partners: sets its title, message suffix and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class PartnerViewModel : ItemsViewModel<Partner>
    {
        public PartnerViewModel()
        {
            Title = "Partners";
            SubscribeString = "Partner";
            DataStoreName = "UWP_Partners";
        }
    }
}
