/*
 * Shows the returned packaging items (ImballoReso) of one supplier, taken from the shared
 * AppManager.MagazzinoImballi store, and lets the user open, add, refresh and delete them. Adding
 * and deleting go through MessagingCenter. The page subscribes to a message, then either opens
 * NewResoImballoPage or sends the message itself. The handler unsubscribes on its first call and
 * updates the local Items list. CleanUp removes both subscriptions if they are still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelleZo.Models;
using MelleZo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImballiResiPage : ContentPage, ICleanUp
    {
        private MagazzinoImballi viewModel;
        private Fornitore fornitore { get; set; }

        public ObservableCollection<ImballoReso> Items { get; set; }

        /// <summary>
        /// Sets no supplier and no Items, so only the other constructor loads data.
        /// </summary>
        public ImballiResiPage()
        {
            InitializeComponent();

            BindingContext = this;
        }

        public ImballiResiPage(Fornitore forni)
        {
            InitializeComponent();

            fornitore = forni;
            viewModel = AppManager.MagazzinoImballi;
            // Items is a separate filtered collection, so later changes to the shared store show
            // up only after the refresh button.
            Items = new ObservableCollection<ImballoReso>(AppManager.MagazzinoImballi.Items.Where(o => o.IdFornitore == fornitore.Id).ToList());

            BindingContext = this;

            Title = forni.Nome + " - Imballi Resi";
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var select = args.SelectedItem as ImballoReso;
            if (select != null)
            {
                await Navigation.PushAsync(new NewResoImballoPage(fornitore, select));

                // Clearing the selection lets the same row be tapped again; the null selection
                // this raises is skipped by the check above.
                ItemListView.SelectedItem = null;
            }
        }

        async void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            if(sender == add)
            {
                //subscribe the event
                MessagingCenter.Subscribe<ImballoReso>(this, "AddImballoReso", (select) =>
                {
                    MessagingCenter.Unsubscribe<ImballoReso>(this, "AddImballoReso");
                    Items.Add(select);
                    OnPropertyChanged("Items");
                });

                await Navigation.PushAsync(new NewResoImballoPage(fornitore));
            }
            else if(sender == aggiorna)
            {
                // Refresh rebuilds Items from the shared store for this supplier's Id.
                Items.Clear();
                List<ImballoReso> segs = AppManager.MagazzinoImballi.Items.Where(o => o.IdFornitore == fornitore.Id).ToList();
                foreach (var item in segs)
                {
                    Items.Add(item);
                }

                OnPropertyChanged("Items");
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            var select = button.BindingContext as ImballoReso;

            if (select != null)
            {
                bool answer = await this.DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
                if (answer)
                {
                    //subscribe the event
                    MessagingCenter.Subscribe<ImballoReso>(this, "DeleteImballoReso", (select) =>
                    {
                        MessagingCenter.Unsubscribe<ImballoReso>(this, "DeleteImballoReso");
                        if (Items.Contains(select))
                            Items.Remove(select);
                        OnPropertyChanged("Items");
                    });

                    //aggiorno il server
                    MessagingCenter.Send(select, "DeleteImballoReso");
                }
            }
        }

        /// <summary>
        /// Removes any pending add or delete subscription left by this page.
        /// </summary>
        public void CleanUp()
        {
            //in caso nella pagina del nuovo inserimento di imballi cancello gli eventi
            MessagingCenter.Unsubscribe<ImballoReso>(this, "AddImballoReso");
            MessagingCenter.Unsubscribe<ImballoReso>(this, "DeleteImballoReso");
        }
    }
}
