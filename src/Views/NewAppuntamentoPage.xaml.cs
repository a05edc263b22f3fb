/*
 * Edits one appointment, either a new one or an existing one passed in, with the page itself as
 * binding context so the markup binds to Item. Saving copies the date and time pickers into the
 * appointment, broadcasts it through MessagingCenter as an add or an edit, then closes the page.
 * Each pick button subscribes to a selection message before opening a list page and stores the
 * chosen Id. CleanUp removes those subscriptions.
 */
using Newtonsoft.Json;
using MelleZo.Models;
using MelleZo.Views.BW;
using Plugin.Settings;
using Syncfusion.SfSchedule.XForms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewAppuntamentoPage : ContentPage, ICleanUp
	{
		public Appuntamento Item { get; set; }
		
		bool nuovo = true;

		public NewAppuntamentoPage()
		{
			// Truncates the current time to the whole hour, e.g. 14:37 gives a 14:00 start and a
			// 15:00 end.
			var now=DateTime.Now.Date;
			now = now.AddHours(DateTime.Now.Hour);
			Item = new Appuntamento()
			{
				Id = Guid.NewGuid().ToString(),
				ScheduleAppointment = new ScheduleAppointment
				{
					StartTime = now,
					EndTime = now.AddHours(1),
				}
			};
			InitializeComponent();
			BindingContext = this;
		}
		public NewAppuntamentoPage(DateTime start)
		{
			
			Item = new Appuntamento()
			{
				Id = Guid.NewGuid().ToString(),
				ScheduleAppointment = new ScheduleAppointment
				{
					StartTime = start,
					EndTime = start.AddHours(1),
				}
			};
			InitializeComponent();
			BindingContext = this;
		}
		public NewAppuntamentoPage(Appuntamento appunto)
		{
			Item = appunto;
			// Marks the appointment as existing, so saving sends "EditAppuntamento" instead of
			// "AddAppuntamento".
			nuovo = false;
			InitializeComponent();
			BindingContext = this;
			
		}

		private async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (sender == save)
			{
				// Adds the time picker's TimeSpan to the date picker's midnight, e.g. the 3rd plus
				// 09:30 gives the 3rd at 09:30.
				Item.ScheduleAppointment.StartTime = startdata.Date.Add(starttime.Time);
				Item.ScheduleAppointment.EndTime = enddata.Date.Add(endtime.Time);
				if (nuovo)
					MessagingCenter.Send(Item, "AddAppuntamento");
				else
					MessagingCenter.Send(Item, "EditAppuntamento");
				await Navigation.PopAsync();
			}
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			// The subscription is made before the list page opens so its selection message is
			// received.
			MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) =>
			{
				Item.Cliente=select.Id;
				// Raises a change on Item so the bindings that read its members are evaluated
				// again.
				OnPropertyChanged("Item");
			}, null);
			await Navigation.PushAsync(new ClientiPage(true));
		}

		private async void Button_Clicked_1(object sender, EventArgs e)
		{
			MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) =>
			{
				Item.Fornitore = select.Id;
				OnPropertyChanged("Item");
			}, null);
			await Navigation.PushAsync(new FornitoriPage(true));
		}

		private async void Button_Clicked_2(object sender, EventArgs e)
		{
			MessagingCenter.Subscribe<Partner>(this, "SelectPartner", (select) =>
			{
				Item.Partner = select.Id;
				OnPropertyChanged("Item");
			}, null);
			await Navigation.PushAsync(new PartnersPage(true));
		}

		private void Button_Clicked_Del(object sender, EventArgs e)
		{
			Item.Cliente = null;
			OnPropertyChanged("Item");
		}

		private void Button_Clicked_1_Del(object sender, EventArgs e)
		{
			Item.Fornitore = null;
			OnPropertyChanged("Item");
		}

		private void Button_Clicked_2_Del(object sender, EventArgs e)
		{
			Item.Partner = null;
			OnPropertyChanged("Item");
		}

		public void CleanUp()
		{
			MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
			MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
			MessagingCenter.Unsubscribe<Partner>(this, "SelectPartner");
		}

		private void Switch_Toggled(object sender, ToggledEventArgs e)
		{
			// While the switch is on, the four pickers are disabled, but saving still reads their
			// values.
			startdata.IsEnabled=!e.Value;
			starttime.IsEnabled = !e.Value;
			enddata.IsEnabled = !e.Value;
			endtime.IsEnabled = !e.Value;
		}
	}
}
