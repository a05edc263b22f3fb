/*
 * Lists partners from AppManager.Partners with a search filter, and a tapped partner is either
 * sent back to a caller through MessagingCenter or opened in the edit page as a copy. Row buttons
 * edit, delete after confirmation, or start navigation to the partner's address, while toolbar
 * items reload or create. The list's ItemsSource is either viewModel.Items itself or a filtered
 * query over it, chosen by SearchBar_TextChanged, which appearing and deleting also call.
 */
using MelleZo.Models;
using MelleZo.Services;

using Syncfusion.SfSchedule.XForms;

using System;
using System.ComponentModel;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartnersPage : ContentPage
    {
        private ViewModels.PartnerViewModel viewModel;
        /// <summary>
        /// In selection mode a tap sends the partner and pops the page instead of opening the
        /// editor.
        /// </summary>
        private bool _selection;
        public PartnersPage(bool selection = false)
        {
            InitializeComponent();
            // The same reference is kept in viewModel for the rebinding and filtering done later.
            BindingContext = viewModel = AppManager.Partners;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Partner;
            if (item == null)
                return;
            if (_selection)
            {
                MessagingCenter.Send(item, "SelectPartner");
                await Navigation.PopAsync();
            }
            else
            {
                // The editor receives a copy made by Duplica, not the listed instance.
                var p = new NewPartnerPage(AppManager.Partners.Duplica(item));
                p.Salva += (ss, ee) =>
                {
                    // Setting null and then the same object again makes every binding re-evaluate
                    // after a save; reassigning the same context alone would not change it.
                    BindingContext = null;
                    BindingContext = viewModel;
                };
                await Navigation.PushAsync(p);

                // Manually deselect item.
                ((ListView)sender).SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Triggers a load only when the list is empty, no load has completed and none is
            // running.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Reapplies the current search text so the list source is rebuilt whenever the page
            // shows.
            SearchBar_TextChanged(null, null);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if ((sender as Button).BindingContext is Partner item)
            {
                var p = new NewPartnerPage(AppManager.Partners.Duplica(item));
                p.Salva += (ss, ee) =>
                {
                    BindingContext = null;
                    BindingContext = viewModel;
                };
                await Navigation.PushAsync(p);
                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            if ((sender as Button).BindingContext is Partner item)
            {
                bool b = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if (b)
                {
                    MessagingCenter.Send(item, "DeletePartner");
                    // The deletion is left to subscribers of "DeletePartner"; re-filtering
                    // afterwards refreshes the shown list.
                    SearchBar_TextChanged(null, null);
                }
            }
        }

        async void Button_Clicked_3(object sender, EventArgs e)
        {
            if ((sender as Button).BindingContext is Partner item)
            {
                // The partner's own address fields become the navigation destination.
                var i = new IndirizzoSpedizione
                {
                    CAP = item.CAP,
                    Citta = item.Citta,
                    Indirizzo = item.Indirizzo,
                    Posizione = item.Posizione,
                    Provincia = item.Provincia,
                    Paese = item.Paese
                };
                var s = await DependencyService.Get<IGetLocation>().NavigaVerso(i, Parent as Page);
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Both toolbar items share this handler and are told apart by reference.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            else if (aggiungi == sender)
            {
                var page = new NewPartnerPage();
                await Navigation.PushAsync(page);
            }
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
            {
                ItemsListView.ItemsSource = viewModel.Items;
            }
            else
            {
                Filter();
            }
        }
        private void Filter()
        {
            // Matching ignores case and treats null Nome or Description as empty, so "ros" matches
            // Nome "Rossi".
            var fi = searchbar1.Text.ToLower();
            var arr = viewModel.Items.Where(o =>
                (o.Nome ?? "").ToLower().Contains(fi)
                || (o.Description ?? "").ToLower().Contains(fi));
            ItemsListView.ItemsSource = arr;
        }
    }
}
