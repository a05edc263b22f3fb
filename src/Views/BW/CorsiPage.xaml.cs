/*
 * Xamarin.Forms page that lists Corso items from the shared AppManager.Corsi view model and
 * filters them by Descrizione as the search text changes. In selection mode a tap sends the item
 * through MessagingCenter as "SelectCorso" and pops the page. Otherwise a tap or an edit button
 * opens NewCorsoTabbedPage on a duplicate of the item. Deletion is confirmed, then sent as
 * "DeleteCorso".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelleZo.Models;
using MelleZo.Views.BW;
using MelleZo.ViewModels;
using MelleZo.Views.GARVEVEX;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CorsiPage : ContentPage {
		CorsiModelView viewModel;
		bool _selection = false;

		public CorsiPage() : this(false) { }

		/// <summary>
		/// When selection is true, a tap hands the item back to the previous page instead of
		/// opening the editor.
		/// </summary>
		public CorsiPage(bool selection = false) {
			InitializeComponent();

			BindingContext = viewModel = AppManager.Corsi;
			this.Title = viewModel.Title;


			this.AddCommonToolbar();

			_selection = selection;
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args) {
			var item = args.SelectedItem as MelleZo.Models.Corso;
			if (item == null)
				return;

			if (_selection) {
				MessagingCenter.Send(item, "SelectCorso");
				await Navigation.PopAsync();
			} else {
		
				var nI = new NewCorsoTabbedPage(AppManager.Corsi.Duplica(item));
				nI.Salva += (ss, ee) => {
					// Clearing and restoring the BindingContext makes the bindings re-read the
					// view model after the editor saves.
					this.BindingContext = null;
					this.BindingContext = viewModel;

				};

				await Navigation.PushAsync(nI);

				// Manually deselect item
				ItemsListView.SelectedItem = null;
			}
		}

		protected override void OnAppearing() {
			base.OnAppearing();

			// Starts a load only when the list is empty, no load has completed and none is
			// running.
			if (viewModel.Items.Count == 0)
				if (viewModel.LoadComplete == false)
					if (viewModel.IsBusy == false)
						viewModel.LoadItemsCommand.Execute(null);

			// Reapplies the current filter, or the full list, each time the page appears.
			SearchBar_TextChanged(null, null);
		}

		async void Button_Clicked(object sender, EventArgs e) {
			var button = sender as Button;
			var context = button.BindingContext as Corso;
			if (context == null)
				return;

			var nI = new NewCorsoTabbedPage(AppManager.Corsi.Duplica(context));
			nI.Salva += (ss, ee) => {
				this.BindingContext = null;
				this.BindingContext = viewModel;

			};
			await Navigation.PushAsync(nI);
		}


		async void Button_Clicked_1(object sender, EventArgs e) {
			var button = sender as Button;
			var context = button.BindingContext as Corso;
			if (context == null)
				return;

			var rsp = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
			if (rsp == true) {
				MessagingCenter.Send(context, "DeleteCorso");
				SearchBar_TextChanged(null, null);
			}
		}

		async void ToolbarItem_Clicked(object sender, EventArgs e) {
			// Compares the sender with the toolbar items to choose between reloading and adding a
			// new entry.
			if (aggiorna == sender) {
				viewModel.LoadItemsCommand.Execute(null);
			} else if (aggiungi == sender) {
				var nI = new NewCorsoTabbedPage(null);
				await Navigation.PushAsync(nI);
				nI = null;
			}
		}

		void SearchBar_TextChanged(object sender, TextChangedEventArgs e) {


			if (string.IsNullOrEmpty(searchbar1.Text))
				ItemsListView.ItemsSource = viewModel.Items;
			else {
				Filter();
			}

		}
		void Filter() {
			string fi = searchbar1.Text.ToLower();
			// Case-insensitive substring match. For example, "ita" matches "Italiano", and a null
			// Descrizione is treated as empty, so it never matches.
			IEnumerable<Corso> ieCor = viewModel.Items.Where(o => (o.Descrizione ?? "").ToLower().Contains(fi));
			ItemsListView.ItemsSource = ieCor;
		}

	}
}
