/*
 * Generic item list for archived stock: sets title, message suffix and data store name.
 */
using MelleZo.Models;

namespace MelleZo.ViewModels
{
    public class StoricoModelView : ItemsViewModel<Stock>
    {
        public StoricoModelView()
        {
            Title = "Archivio magazzino";
            SubscribeString = "ArchivioStock";
            DataStoreName = "UWP_ArchivioStock";
        }
    }
}
