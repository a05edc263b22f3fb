/*
 * A page for the payment side of an outgoing document, bound to itself so the XAML reads Item and
 * IsPagabile. When built, a payable document with no payment terms gets terms duplicated from the
 * entry coded "contanti" (any case), or else from the first entry, and its instalments are then
 * computed. The toolbar buttons check for a customer, then save through AppManager.FattureProForma
 * and close the page, print, or print a label. Choosing other terms uses a MessagingCenter
 * subscription, which CleanUp also removes.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MelleZo.Models;
using MelleZo.Models.Documenti;

using MelleZo.Services;
using MelleZo.Util;
using MelleZo.ViewModels;

namespace MelleZo.Views.BW
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewDocUscitaPagamentiBWPage : ContentPage, ICleanUp
	{
		public DocumentoUscita Item { get; set; }
		/// <summary>
		/// This compares enum order, so only causali declared after Preventivo are payable.
		/// </summary>
		public bool IsPagabile => Item.Causale > CausaleDocumentoUscita.Preventivo;

		public NewDocUscitaPagamentiBWPage()
		{
			InitializeComponent();
			Title = "Pagamenti";

			Item = new DocumentoUscita()
			{
				Id = Guid.NewGuid().ToString(),
				Nuovo = true,
				DataCreazione = DateTime.Now
			};

			CheckPagamento();

			BindingContext = this;

			this.AddCommonToolbar();
		}

		public NewDocUscitaPagamentiBWPage(DocumentoUscita item)
		{

			InitializeComponent();
			Title = "Pagamenti";
			Item = item;

			CheckPagamento();

			BindingContext = this;

			this.AddCommonToolbar();
		}

		private void CheckPagamento()
		{
			// Runs only when Pagamenti is null, so terms already on a document stay. The count
			// check keeps Items[0] valid when no "contanti" entry exists.
			if (IsPagabile && Item.Pagamenti == null && AppManager.TerminiPagamento.Items.Count > 0)
			{
				var tp = AppManager.TerminiPagamento.Items.FirstOrDefault(o=>o.Codice.ToLower()=="contanti");

				if (tp != null) Item.Pagamenti = AppManager.TerminiPagamento.Duplica(tp);
				else Item.Pagamenti = AppManager.TerminiPagamento.Duplica(AppManager.TerminiPagamento.Items[0]);
				
				UtilPagamenti.CalcolaPagamenti(Item);
			}
		}
		/// <summary>
		/// Swaps each weighing's lot entries for ordered lots with the same lot id and Netto. Each
		/// match leaves the temporary list, so one ordered lot replaces at most one entry.
		/// </summary>
		private void PreparaPesate()
		{
			if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita)
				return;

			var lottiOrdinatiTemp = Item.LottiOrdinati.ToList();

			foreach (var gg in Item.Pesate)
			{
				// The ToList snapshot lets the loop remove from and add to gg.Lotti while it
				// iterates.
				foreach (var o in gg.Lotti.ToList())
				{
					var toF = lottiOrdinatiTemp.FirstOrDefault(k => k.Lotto.Id == o.Lotto.Id && k.Netto == o.Netto);

					if (toF != null)
					{
						lottiOrdinatiTemp.Remove(toF);
						gg.Lotti.Remove(o);
						gg.Lotti.Add(toF);
					}
				}
			}
		}

		private async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (sender == save)
			{

				string errorString = "";
				if (Item.Cliente == null) errorString = "Inserire il cliente";

				if (errorString != "")
				{
					await DisplayAlert(" Inserimento dati", errorString, "Ok");
					return;
				}

				// The save happens before PopAsync, so the document is stored before the page
				// closes.
				AppManager.FattureProForma.SalvaDocumentoBW(Item);

				await Navigation.PopAsync();

			}
			else if (sender == print)
			{
				string errorString = "";
				if (Item.Cliente == null) errorString = "Inserire il cliente";

				if (errorString != "")
				{
					await DisplayAlert(" Inserimento dati", errorString, "Ok");
					return;
				}

				AppManager.FattureProForma.SalvaDocumentoBW(Item);

				// The first contact is passed if there is one, otherwise null.
				var cont = Item.Cliente.Contatti.Count > 0 ? Item.Cliente.Contatti[0] : null;

				await DependencyService.Get<IStampa>().Stampa(Item, cont, Parent as Page);

			}
			else if (sender == etichetta)
			{
				// A label needs at least one service, and this path prints without saving.
				string errorString = "";
				if (Item.Cliente == null) errorString = "Inserire il cliente";
				else if (Item.Servizi.Count == 0) errorString = "Inserire almeno un servizio";

				if (errorString != "")
				{
					await DisplayAlert(" Inserimento dati", errorString, "Ok");
					return;
				}

				var cont = Item.Cliente?.Contatti.Count > 0 ? Item.Cliente.Contatti[0] : null;

				await DependencyService.Get<IStampa>().StampaEtichetta(Item, Parent as Page, 1);

			}

		}

		private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{

			var item = args.SelectedItem as Lotto;
			if (item != null)
			{
				await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel<Item>(item)));
				// Clearing the selection lets the same row be tapped again.
				PagamentiListView.SelectedItem = null;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// These notifications refresh the bindings when returning from pushed pages that may
			// have changed the document.
			OnPropertyChanged(nameof(IsPagabile));
			OnPropertyChanged(nameof(Item));
		}
		private async void Pagamenti_Clicked(object sender, EventArgs e)
		{
			// The handler unsubscribes on its first message, so each click applies at most one
			// selection.
			MessagingCenter.Subscribe<TerminiPagamento>(this, "SelectTP", (select) =>
			{
				//backing out from process
				MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");

				// Ignores the message if this page's parent is no longer on the navigation stack.
				if (!Navigation.NavigationStack.Contains(Parent)) return;

				if (select != null)
				{
					Item.Pagamenti = AppManager.TerminiPagamento.Duplica(select);
					UtilPagamenti.CalcolaPagamenti(Item);
					OnPropertyChanged(nameof(Item));
				}
			});

			await Navigation.PushAsync(new TerminiPagamentoPage(true));

		}

		private void Switch_Toggled(object sender, ToggledEventArgs e)
		{

			var ss = sender as Switch;

			var atom = ss.BindingContext as AtomPagamento;

			if (atom == null)
				return;

			// On marks the instalment fully paid and keeps any existing date. Off clears both the
			// amount and the date.
			if (e.Value)
			{
				atom.Importo = atom.ImportoDovuto;
				if (atom.DataPagamento == null) atom.DataPagamento = DateTime.Now;
			}
			else
			{
				atom.Importo = 0;
				atom.DataPagamento = null;
			}


		}


		public void CleanUp()
		{
			// Removes a subscription that was left in place when the selection page closed without
			// sending anything.
			MessagingCenter.Unsubscribe<TerminiPagamento>(this, "SelectTP");
		}

	}
}
