/*
 * Lists outgoing documents from the shared AppManager.DDTUscita view model, optionally narrowed to
 * one causale and to service documents, and filtered by search text matched against each item's
 * Text and Description. Tapping an item either sends it back through MessagingCenter in selection
 * mode or opens an editor on a copy made by Duplica. Row buttons edit, delete or print a document.
 * OnAppearing starts the first load and reapplies the current search, so ItemsSource is rebuilt
 * each time the page shows.
 */
using System;
using System.Linq;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocUscitaPage : ContentPage
    {
		private DocUscitaViewModel viewModel;
		/// <summary>
		/// When true, tapping an item returns it to the previous page instead of opening an editor.
		/// </summary>
		bool _selection;
		/// <summary>
		/// Only the causale constructor sets this; Filter and the search handler compare it with
		/// NonSpecificato to choose between ItemsFiltered and the full Items list.
		/// </summary>
		CausaleDocumentoUscita _causale;
		bool _isservizio;
        public DocUscitaPage()
        {
       	 	InitializeComponent();
        	BindingContext =  viewModel = AppManager.DDTUscita;
         	Title = viewModel.Title;
         	this.AddCommonToolbar();
         	_selection = false;
        }
		public DocUscitaPage(bool selection = false)
        {
       	 	InitializeComponent();
        	BindingContext =  viewModel = AppManager.DDTUscita;
         	Title = viewModel.Title;
         	this.AddCommonToolbar();
         	_selection = selection;
        }

		public DocUscitaPage(CausaleDocumentoUscita causale, bool IsServizio = false)
		{
			InitializeComponent();
			viewModel = AppManager.DDTUscita;
			Title = viewModel.Title;

			_causale = causale;
			_isservizio = IsServizio;

			// ItemsFiltered is indexed by the causale's integer value.
			if (IsServizio)
				ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio);
			else
				ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale];

			this.AddCommonToolbar();
			_selection = false;
        }


		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var item = args.SelectedItem as DocumentoUscita;

			if (item == null)
				return;

			if (_selection)
			{
				MessagingCenter.Send<DocumentoUscita>(item, "SelectDocUscita");
				await Navigation.PopAsync();
				return;
			}
			else if (item.IsServizio)
			{
				await Navigation.PushAsync(new NewDocServiziUscitaPage(AppManager.DDTUscita.Duplica(item),false));
				// Clearing the selection lets the same row raise ItemSelected again on the next
				// tap.
				ItemsListView.SelectedItem = null;
				return;
			}
			else if (item.Causale == CausaleDocumentoUscita.DDT)
			{
				// A DDT counts as invoiced when some deferred invoice lists its Id in Riferiti,
				// and only the Amministrativa workstation may still edit it.
				var fatturato = AppManager.DDTUscita.ItemsFiltered[(int)CausaleDocumentoUscita.FatturaDifferita].FirstOrDefault(o => o.Riferiti.Contains(item.Id));

				if (fatturato != null && AppManager.Postazione != TipoPostazione.Amministrativa)
				{
					ItemsListView.SelectedItem = null;
					await DisplayAlert("Modifica non supportata", "Non è possibile modificare un DDT già fatturato!","OK");
					return;
				}

				fatturato = null;
			}


			// Non-service documents, including DDTs that pass the check above, open in the tabbed
			// editor.
			await Navigation.PushAsync(new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(item)));
	
			ItemsListView.SelectedItem = null;
		}
		
        // Load items when the page is shown
        protected override void OnAppearing()
        {
            base.OnAppearing();
			// Loads only if nothing is loaded yet, loading is not complete and no load is running,
			// so returning to the page does not reload.
			if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
				viewModel.LoadItemsCommand.Execute(null);

			// Called with nulls only to rebuild ItemsSource for whatever text the search bar
			// holds.
			SearchBar_TextChanged(null, null);
        }

        private void Filter()
		{
			// Both sides are lowercased, and a null Text or Description counts as empty, so "ddt"
			// matches Text "DDT 12".
			String fi = searchbar1.Text.ToLower();

			if (_causale != CausaleDocumentoUscita.NonSpecificato)
			{
				if (_isservizio)
				{
				var data = viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio && ((o.Text??"").ToLower().Contains(fi) || (o.Description??"").ToLower().Contains(fi)));
				ItemsListView.ItemsSource = data;
				}
				else
				{
				var data = viewModel.ItemsFiltered[(int)_causale].Where(o => (o.Text??"").ToLower().Contains(fi) || (o.Description??"").ToLower().Contains(fi));
				ItemsListView.ItemsSource = data;
				}
			}
			else
			{
				var data = viewModel.Items.Where(o => (o.Text??"").ToLower().Contains(fi) || (o.Description??"").ToLower().Contains(fi));
				ItemsListView.ItemsSource = data;				
			}
		}

		/// <summary>
		/// The edit button opens the same editors as a tap, without the selection-mode or invoiced
		/// checks.
		/// </summary>
		async void Button_Clicked(System.Object sender, System.EventArgs e)
		{
			var b = sender as Button;
			var item = b.BindingContext as DocumentoUscita;

			if (item != null)
			{
				if (item.IsServizio)
				{
					await Navigation.PushAsync(new NewDocServiziUscitaPage(AppManager.DDTUscita.Duplica(item),false));
				}
				else
				{
					await Navigation.PushAsync(new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(item)));
				}
			}

			ItemsListView.SelectedItem = null;
		}

		async void Button_Clicked_1(System.Object sender, System.EventArgs e)
		{			
			var b = sender as Button;
			var item = b.BindingContext as DocumentoUscita;
			if (item != null)
			{
				// The document is deleted only if the user picks "Elimina".
				if (await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla"))
				{
					AppManager.DDTUscita.EliminaDocumento(item);
				}
					
			}

		}

		async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
		{
			// Toolbar items are told apart by reference to the named controls.
			if (aggiorna == sender) 
			{
				viewModel.LoadItemsCommand.Execute(null);
			}
			else if (aggiungi == sender)
			{
				// Without a causale, new documents default to DDT.
				if (_causale != CausaleDocumentoUscita.NonSpecificato)
					await Navigation.PushAsync(new NewDocUscitaTabbedPage(_causale));
				else
					await Navigation.PushAsync(new NewDocUscitaTabbedPage(CausaleDocumentoUscita.DDT));
			}
		}

		void SearchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Empty text shows the same unfiltered source the constructors chose for this page's
			// mode.
			if (string.IsNullOrEmpty(searchbar1.Text)) 
			{
				if (_causale != CausaleDocumentoUscita.NonSpecificato)
					ItemsListView.ItemsSource = _isservizio ? viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio) : viewModel.ItemsFiltered[(int)_causale];
				else
					ItemsListView.ItemsSource = viewModel.Items;	
			}
			else
			{
				Filter();
			}
		}

		async void Button_Clicked_2(System.Object sender, System.EventArgs e)
		{
			var b = sender as Button;
			var item = b.BindingContext as DocumentoUscita;

			if (item != null)
			{
				var cliente = item.Cliente;

				Contatto dest = null;

				// The first contact of the client is the print destination; with no contacts, null
				// is passed to the IStampa service.
				if (cliente.Contatti.Count > 0)
					dest = cliente.Contatti[0];

				await DependencyService.Get<IStampa>().Stampa(item, dest, this);
			}
		}
	}
}
