using MelleZo.Models.Listino;

namespace MelleZo.ViewModels
{
    public class CategorieViewModel : ItemsViewModel<Categoria>
    {
        public CategorieViewModel()
        {
            Title = "Categorie";
            SubscribeString = "Categoria";
            DataStoreName = "UWP_Categorie";
        }
    }
}
