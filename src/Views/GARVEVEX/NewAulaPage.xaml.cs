/*
 * Edits one Aula of a course: it lists the Aula's Corsista items and lets the user add one from a
 * picker page, remove one and optionally re-queue it as a Preiscrizione, save, print, and close
 * the Aula. Adding works through a "SelectCorsista" MessagingCenter subscription made just before
 * the picker page is pushed; it is dropped when a Corsista arrives or when CleanUp runs. Closing
 * sets the Aula's expiry and adds a Certificazione to each matching Corsista in
 * AppManager.Corsisti.
 */
using MelleZo.Models;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewAulaPage : ContentPage, ICleanUp
	{
		public Aula Item { get; set; }

		public NewAulaPage(Aula aula)
		{
			InitializeComponent();
			Item = aula;
			
			var desc = aula.Corso?.Descrizione;
			// Descriptions over 80 characters are cut to their first 80 plus " ... "; a null Corso
			// or description leaves Title null, because a null Length never compares greater than
			// 80.
			if (desc?.Length > 80)
				Title = desc.Substring(0, 80) + " ... ";
			else
				Title = desc;

			this.AddCommonToolbar();
			this.BindingContext = this;
		}

		private async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (aggiungi == sender)
			{
				if (Item.Chiusa)
				{
					await DisplayAlert("Aula chiusa", "Non è possibile modificare un'aula chiusa", "OK");
				}
				else
				{
					// Subscribing before the push lets the picker's "SelectCorsista" message reach
					// OnCorsistaSelected.
					MessagingCenter.Subscribe<Corsista>(this, "SelectCorsista", OnCorsistaSelected, null);
					var page = new CorsistiPage(true, Item.Corso.Id);
					
					await Navigation.PushAsync(page);
				}
			}

			if (salva == sender)
			{
				if (Item.Chiusa)
				{
					await DisplayAlert("Aula chiusa", "Non è possibile modificare un'aula chiusa", "OK");
				}
				else
				{
					AppManager.Aule.EditItem(Item);
					await Navigation.PopAsync();
				}
			}

			if (stampa == sender)
            {
				Contatto contatto = null;
				// The print call always receives a null Contatto here.
				bool v = await DependencyService.Get<IStampa>().Stampa(Item, contatto, Parent as Page);
				contatto = null;

			}
		}

		private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
		   	var item = args.SelectedItem as Corsista;
			if (item == null)
				return;

			var page = new NewCorsistaPage(AppManager.Corsisti.Duplica(item));
			await Navigation.PushAsync(page);

			// Manually deselect item.
			ItemsListView.SelectedItem = null;
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			var button = sender as Button;
			var item = button.BindingContext as Corsista;
			if (item is null) return;
			var page = new NewCorsistaPage(AppManager.Corsisti.Duplica(item));

			await Navigation.PushAsync(page);

			// Manually deselect item.
			ItemsListView.SelectedItem = null;
		}

		private async void Button_Clicked_1(object sender, EventArgs e)
		{
			var button = sender as Button;
			var item = button.BindingContext as Corsista;
			if (item is null) return;

			var answer = await DisplayAlert("Rimozione", "Rimuovere dall'aula il corsista selezionato?", "Elimina", "Annulla");
			if (answer)
			{
				Item.Corsisti.Remove(item);
				// Clearing and reassigning ItemsSource makes the ListView show the changed
				// collection.
				ItemsListView.ItemsSource = null;
				ItemsListView.ItemsSource = Item.Corsisti;

				var answerIscr = await DisplayAlert("Reinserimento preiscrizione", "Desidera reinserire il corsista in preiscrizione all'aula?", "Si", "No");
				if (answerIscr)
                {
					AppManager.Iscrizioni.AddItem(new Preiscrizione
					{
						Corsista = item,
						Corso = Item.Corso,
						Partecipanti = 1,
						Id = Guid.NewGuid().ToString()
					});
					// The Aula is saved here only when the Preiscrizione is re-added; otherwise
					// the removal is saved only by the save button.
					AppManager.Aule.EditItem(Item);
				}
			}
		}

		public void CleanUp()
		{
			MessagingCenter.Unsubscribe<Corsista>(this, "SelectCorsista");
		}

		private async void Button_Clicked_2(object sender, EventArgs e)
		{
			var answer = await DisplayAlert("Chiusura Aula", "L'aula verrà chiusa e non potrà essere più modificata. Inoltre saranno aggiornate le scadenze per ogni partecipante al corso. Continuare?", "SI", "NO");
			if (answer)
			{
				Item.Completata = true;
				Item.Chiusa = true;
				// For example, with AnniDurata 3 the expiry falls three years after DataFine.
				Item.DataScadenza = Item.DataFine.AddYears(Item.Corso.AnniDurata);
				AppManager.Aule.EditItem(Item);

				foreach (var cori in Item.Corsisti)
				{
					// Participants are matched by Id in the global list; any without a match get
					// no Certificazione.
					var item = AppManager.Corsisti.Items.FirstOrDefault(o => o.Id == cori.Id);
					if (item != null)
					{
						item.Certificazioni.Add(new Certificazione
						{
							IdCorso = Item.Corso.Id,
							Descrizione = Item.Corso.Descrizione,
							Scadenza = Item.DataScadenza,
							Id = Guid.NewGuid().ToString(),
							Gruppo = Item.Corso.Tipologia,
							Conseguimento = Item.DataFine
						});
						AppManager.Corsisti.EditItem(item);
					}
				}
			}
		}

		private void OnCorsistaSelected(Corsista selected)
		{
			// Unsubscribing first means only the first selection after each push is handled.
			MessagingCenter.Unsubscribe<Corsista>(this, "SelectCorsista");
			var corsista = Item.Corsisti.FirstOrDefault(o => o.Id == selected.Id);
			// A Corsista already in the Aula (same Id) is ignored, so no duplicates are added.
			if (corsista == null)
			{
				Item.Corsisti.Add(AppManager.Corsisti.Duplica(selected));
				ItemsListView.ItemsSource = null;
				// The list is sorted by Nome before being rebound, so new entries appear in name
				// order.
				Item.Corsisti.Sort((a, b) => a.Nome.CompareTo(b.Nome));
				ItemsListView.ItemsSource = Item.Corsisti;
			}
		}
	}
}
