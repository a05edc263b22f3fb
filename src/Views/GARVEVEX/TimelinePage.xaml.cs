/*
 * Shows a contract's timeline visits and lets the user open, add or delete them. Opening or adding
 * pushes a NewTimelinePage; a new visit comes back through a one-shot "AddTimelineVisit" message
 * subscribed just before the push. After each add or delete, the second toolbar item is enabled
 * only while fewer than four visits remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;

namespace MelleZo.Views.GARVEVEX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimelinePage : ContentPage, ICleanUp
	{

        public TimeLineContract Timeline { get; set; }

        public TimelinePage (TimeLineContract timeline)
		{
			InitializeComponent ();
            Timeline = timeline;
            BindingContext = this;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the context before setting it again makes the bindings re-read Timeline
            // when returning from the editor page, since assigning the same object would not
            // refresh them.
            BindingContext = null;
            BindingContext = this;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var visita = args.SelectedItem as TimelineVisit;
            if (visita == null)
                return;

            await Navigation.PushAsync(new NewTimelinePage(visita));

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;

            var visita = button.BindingContext as TimelineVisit;
            if (visita == null)
                return;

            bool result = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");

            if (result)
            {
                Timeline.Visite.Remove(visita);
                MessagingCenter.Send(visita, "DeleteTimelineVisit");
                // For example, deleting one of four visits leaves 3, and 3 < 4 re-enables the
                // item.
                ToolbarItems[1].IsEnabled = Timeline.Visite.Count < 4;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;

            var documento = button.BindingContext as TimelineVisit;
            if (documento == null)
                return;

            await Navigation.PushAsync(new NewTimelinePage(documento));
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiungi == sender)
            {
                // The subscription must exist before the editor is pushed. It removes itself on
                // the first message, so each add click accepts one visit.
                MessagingCenter.Subscribe<TimelineVisit>(this, "AddTimelineVisit", (visita) =>
                {
                    MessagingCenter.Unsubscribe<TimelineVisit>(this, "AddTimelineVisit");

                    // A message arriving after this page has left the navigation stack is ignored
                    // rather than added to a timeline that is no longer shown.
                    if (!Navigation.NavigationStack.Contains(this))
                        return;

                    Timeline.Visite.Add(visita);

                    ToolbarItems[1].IsEnabled = Timeline.Visite.Count < 4;
                });

                await Navigation.PushAsync(new NewTimelinePage(new TimelineVisit() { ContractId = Timeline.ContractId, Data = DateTime.Today }));
            }
            else if (salva == sender)
            {
                await Navigation.PopAsync();
            }           
        }

        public void CleanUp()
        {
            // Drops a pending add subscription, for example when the editor was closed without
            // sending a visit.
            MessagingCenter.Unsubscribe<TimelineVisit>(this, "AddTimelineVisit");
        }
    }
}
