/*
 * Shows a searchable list of incoming documents taken from the shared AppManager.DDTIngresso view
 * model. The list is either the full Items collection or the ItemsFiltered list for one causale,
 * optionally limited to service documents. Tapping a row in selection mode sends that document
 * back to the caller through MessagingCenter. Otherwise tapping a row, or its first button, opens
 * an editor on a copy made by Duplica. Toolbar items reload the list or create a new document, and
 * a row button deletes a document after confirmation.
 */
using System;
using System.ComponentModel;
using System.Data;
using MelleZo.Models;
using MelleZo.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models.Documenti;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocIngressoPage : ContentPage
	{
		/// <summary>
		/// Taken from AppManager.DDTIngresso, so every instance of this page reads the same item
		/// lists.
		/// </summary>
		DocIngressoModelView viewModel;
		/// <summary>
		/// When true, a tap hands the document back to the caller instead of opening it.
		/// </summary>
		bool _selection;
		/// <summary>
		/// Its integer value indexes viewModel.ItemsFiltered.
		/// </summary>
		CausaleDocumentoIngresso _causale;
		bool _isservizio;

		public DocIngressoPage()
		{
			InitializeComponent();

			viewModel = AppManager.DDTIngresso;
			Title = viewModel.Title;
			ItemsListView.ItemsSource = viewModel.Items;
			this.AddCommonToolbar();
			_selection = false;
		}

		public DocIngressoPage(bool selection = false)
		{
			InitializeComponent();

			viewModel = AppManager.DDTIngresso;
			Title = viewModel.Title;
			ItemsListView.ItemsSource = viewModel.Items;
			this.AddCommonToolbar();
			_selection = selection;
		}

		/// <summary>
		/// Shows only the list for this causale, further limited to IsServizio documents when
		/// isServizio is true.
		/// </summary>
		public DocIngressoPage(CausaleDocumentoIngresso causale, bool isServizio = false)
		{
			InitializeComponent();

			viewModel = AppManager.DDTIngresso;
			Title = viewModel.Title;
			_causale = causale;
			_isservizio = isServizio;
			if (isServizio)
				ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio);
			else
				ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale];
			this.AddCommonToolbar();
			_selection = false;
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			DocumentoIngresso tipo = args.SelectedItem as DocumentoIngresso;
			if (tipo != null)
				if (_selection)
				{
					// Published under the key "SelectDocIngresso", then the page pops itself so
					// the subscriber can take over.
					MessagingCenter.Send(tipo, "SelectDocIngresso");
					await Navigation.PopAsync();
				}
				else if (tipo.IsServizio)
				{
					// The editor works on the copy returned by Duplica, not on the listed item;
					// clearing SelectedItem lets the same row fire again on a later tap.
					await Navigation.PushAsync(new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(tipo)));
					ItemsListView.SelectedItem = null;
				}
				else
				{
					await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(tipo)));
					ItemsListView.SelectedItem = null;
				}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Loads only when nothing is listed yet, no load has completed and none is running.
			if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
				viewModel.LoadItemsCommand.Execute(null);
			// Reapplies the current search, so returning from an editor rebuilds the shown source.
			SearchBar_TextChanged(null, null);
		}

		void Filter()
		{
			// Matching is by lowercase substring on Text or Description, with null treated as
			// empty; for example "ddt" matches "DDT 12".
			var txt = searchbar1.Text.ToLower();
			if (_causale != CausaleDocumentoIngresso.NonSpecificato)
				if (_isservizio)
				{
					ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio && ((o.Text ?? "").ToLower().Contains(txt) || (o.Description ?? "").ToLower().Contains(txt)));
				}
				else
				{
					ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale].Where(o => (o.Text ?? "").ToLower().Contains(txt) || (o.Description ?? "").ToLower().Contains(txt));
				}
			else
			{
				ItemsListView.ItemsSource = viewModel.Items.Where(o => (o.Text ?? "").ToLower().Contains(txt) || (o.Description ?? "").ToLower().Contains(txt));
			}
		}

		async void Button_Clicked(object sender, EventArgs e)
		{
			var btn = sender as Button;
			// The button sits inside a list row, so its BindingContext is that row's document.
			var documento = btn.BindingContext as DocumentoIngresso;
			if (documento != null)
			{
				if (documento.IsServizio)
					await Navigation.PushAsync(new NewDocServiziIngressoPage(AppManager.DDTIngresso.Duplica(documento)));
				else
					await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(documento)));
				ItemsListView.SelectedItem = null;
			}
		}

		async void Button_Clicked_1(object sender, EventArgs e)
		{
			var btn = sender as Button;
			var documento = btn.BindingContext as DocumentoIngresso;
			if (documento != null)
			{
				// Deletes only if the user confirms.
				bool res = await this.DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
				if (res)
					AppManager.DDTIngresso.EliminaDocumento(documento);
			}
		}

		async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (aggiorna == sender)
			{
				viewModel.LoadItemsCommand.Execute(null);
				return;
			}

			// A new document uses this page's causale, or DDTAcquisto when none is set.
			if (aggiungi == sender)
				if (_causale != CausaleDocumentoIngresso.NonSpecificato)
					await Navigation.PushAsync(new NewDocIngressoTabbedPage(_causale));
				else
					await Navigation.PushAsync(new NewDocIngressoTabbedPage(CausaleDocumentoIngresso.DDTAcquisto));
		}

		void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			// An empty search shows the unfiltered list for this page's mode.
			if (string.IsNullOrEmpty(searchbar1.Text))
			{
				if (_causale != CausaleDocumentoIngresso.NonSpecificato)
					ItemsListView.ItemsSource = _isservizio ? viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio) : viewModel.ItemsFiltered[(int)_causale];
				else
					ItemsListView.ItemsSource = viewModel.Items;
			}
			else
			{
				Filter();
			}
		}
	}
}
