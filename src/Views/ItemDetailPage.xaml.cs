/*
 * Shows one item's details; the given ItemDetailViewModel<Item> is the binding context for the
 * XAML.
 */
using MelleZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage(ItemDetailViewModel<Item> viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
