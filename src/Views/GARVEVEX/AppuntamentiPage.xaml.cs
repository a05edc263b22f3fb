/*
 * Lists the appointments whose start day falls between two date pickers, which default to the
 * current month, and lets the user open, add or delete them. The page is its own binding context
 * and exposes Items, which ReloadItems rebuilds from AppManager.Appuntamenti at construction and
 * whenever either date is picked. Deletion is only requested with a "DeleteAppuntamento" message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using MelleZo.Models;

namespace MelleZo.Views.GARVEVEX
{
    public partial class AppuntamentiPage : ContentPage
    {
        public ObservableCollection<Appuntamento> Items { get; set; }

        public AppuntamentiPage()
        {
            InitializeComponent();
            var data = DateTime.Today;
            // In a 30-day month, datadal becomes the 1st and datala the 30th, which is the 1st of
            // next month minus one day.
            datadal.Date = new DateTime(data.Year, data.Month, 1);
            datala.Date = datadal.Date.AddMonths(1).AddDays(-1);

            Items = new ObservableCollection<Appuntamento>();
            ReloadItems();
            
            Title = "Riepilogo appuntamenti";

            // Handlers are attached only after the initial dates are set, so setting those dates
            // does not trigger an early reload.
            datadal.DateSelected += Data_DateSelected;
            datala.DateSelected += Data_DateSelected;

            BindingContext = this;
        }

        private void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            ReloadItems();
        }

    private void ReloadItems()
        {
            // The same collection is cleared and refilled, so the bound list keeps its instance.
            Items.Clear();
            // Both bounds are inclusive and compared by day only; entries on the same day keep
            // their source order.
            foreach (var grp in AppManager.Appuntamenti.Items.Where(o => o.ScheduleAppointment.StartTime.Date >= datadal.Date && o.ScheduleAppointment.StartTime.Date <= datala.Date).OrderBy(o=> o.ScheduleAppointment.StartTime.Date))
            {
                Items.Add(grp);
            }
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Appuntamento oggetto)
            {
                await Navigation.PushAsync(new NewAppuntamentoPage(oggetto));
                // Clearing the selection lets the same row be tapped again.
                ItemsListView.SelectedItem = null;
            }
        }

       
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            // The row's binding context supplies the appointment to delete.
            if (sender is Button b && b.BindingContext is Appuntamento bySel)  
            {
                bool risp = await this.DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
                if(risp)
                {
                  MessagingCenter.Send(bySel, "DeleteAppuntamento");
                }
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is Button b && b.BindingContext is Appuntamento oggetto)
            {

                await Navigation.PushAsync(new NewAppuntamentoPage(oggetto));
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewAppuntamentoPage());
            }
        }
    }
}
