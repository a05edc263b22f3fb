/*
 * Shows a given list of Pesata records; the toolbar button broadcasts a "ChangeCLD" message
 * carrying a new Item, then pops this page off the navigation stack.
 */
using MelleZo.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CLDPesatePage : ContentPage
    {
        public CLDPesatePage(ObservableCollection<Pesata> list)
        {
            InitializeComponent();
            // The collection is bound as is, so later changes to it show up in the list.
            ItemsListView.ItemsSource = list;
        }

        async private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(new Item(), "ChangeCLD");
            await Navigation.PopAsync();
        }
    }
}
