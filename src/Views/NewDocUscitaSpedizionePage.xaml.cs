/*
 * Runs a page for editing the shipping details of an outgoing document, and binds the page to
 * itself so its XAML reads Item and the derived flags. A new document gets a fresh id, the current
 * date, the DDT reason and the next number. An existing document has its zero shipping totals
 * filled from its ordered lots. The address and carrier buttons push a selection page and wait for
 * a one-shot MessagingCenter message, and CleanUp drops any subscription still pending. Saving and
 * printing both require a client, rematch weighings to ordered lots, then store the document.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewDocUscitaSpedizionePage : ContentPage, ICleanUp
	{
		public DocumentoUscita Item { get; set; }

		public NewDocUscitaSpedizionePage()
		{
			InitializeComponent();
			Item = new DocumentoUscita() { Id = Guid.NewGuid().ToString(), Data = DateTime.Now, Causale = CausaleDocumentoUscita.DDT, Nuovo = true, DataCreazione = DateTime.Now };
			// The number depends on reason and year, so this must follow setting Causale and Data.
			Item.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(Item.Causale, Item.Data.Year);

			BindingContext = this;

			this.AddCommonToolbar();

			this.Title = "Spedizione";
		}

		public NewDocUscitaSpedizionePage(DocumentoUscita doc)
		{
			InitializeComponent();

			Item = doc;

			if (Item.DatiSpedizione.Trasporto == Trasporto.Nessuno)
				Item.DatiSpedizione.Trasporto = Trasporto.Cedente;

			// Only zero fields are overwritten, so values the user entered survive reopening; for
			// example, lots with 3 and 5 colli give 8.
			if (Item.DatiSpedizione.NumeroColli == 0)
				Item.DatiSpedizione.NumeroColli = Item.LottiOrdinati.Sum(o => o.NumeroColli);

			if (Item.DatiSpedizione.PesoLordo == 0)
				Item.DatiSpedizione.PesoLordo = Item.LottiOrdinati.Sum(o => o.Lordo);

			if (Item.DatiSpedizione.PesoNetto == 0)
				Item.DatiSpedizione.PesoNetto = Item.LottiOrdinati.Sum(o => o.Netto);

			BindingContext = this;

			this.AddCommonToolbar();

			this.Title = "Spedizione";
		}

		public bool IsVettore => Item.DatiSpedizione.Trasporto == Trasporto.Vettore;
		/// <summary>
		/// This is true for any transport whose underlying enum value is above zero.
		/// </summary>
		public bool IsSpedibile => Item.DatiSpedizione.Trasporto > 0;


		/// <summary>
		/// Lists enum names in declaration order, split at capital letters.
		/// </summary>
		public List<string> CausaleNomi => Enum.GetNames(typeof(Trasporto)).Select(b => b.SplitCamelCase()).ToList();

		/// <summary>
		/// For deferred invoices, returns without changing anything. Otherwise it swaps each
		/// weighed lot for the ordered lot with the same Lotto id and Netto. Each match is removed
		/// from the working copy, so every ordered lot is used at most once.
		/// </summary>
		private void PreparaPesate()
		{
			if (Item.Causale == CausaleDocumentoUscita.FatturaDifferita)
				return;

			var lotti = Item.LottiOrdinati.ToList();

			foreach (var pesata in Item.Pesate)
			{
				// Iterates a copy because the loop removes from and adds to pesata.Lotti.
				foreach (var loto in pesata.Lotti.ToList())
				{
					var lo = lotti.FirstOrDefault(o => o.Lotto.Id == loto.Lotto.Id && o.Netto == loto.Netto);

					if (lo != null)
					{
						lotti.Remove(lo);
						pesata.Lotti.Remove(loto);
						pesata.Lotti.Add(lo);
					}
				}
			}
		}

		/// <summary>
		/// Picks the branch by the item's text, so renaming "Salva" or "Stampa" disables it.
		/// </summary>
		private async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			var toolbar = sender as ToolbarItem;

			if (toolbar.Text == "Salva")
			{
				string error = "";
				if (Item.Cliente == null)
					error = "Inserire il cliente";

				if (error != "")
				{
					await DisplayAlert(" Inserimento dati", error, "Ok");
				}
				else
				{
					PreparaPesate();
					AppManager.DDTUscita.SalvaDocumento(Item);
					await Navigation.PopAsync();
				}
			}
			else if (toolbar.Text == "Stampa")
			{
				string error = "";
				if (Item.Cliente == null)
					error = "Inserire il cliente";

				if (error != "")
				{
					await DisplayAlert(" Inserimento dati", error, "Ok");
				}
				else
				{
					PreparaPesate();
					AppManager.DDTUscita.SalvaDocumento(Item);

					Contatto contatto = null;

					// Uses the client's first contact if there is one; otherwise it passes null.
					if (Item.Cliente.Contatti.Count > 0)
						contatto = Item.Cliente.Contatti[0];

					await DependencyService.Get<IStampa>().Stampa(Item, contatto, this.Parent as Page);
				}
			}
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			if (Item.Cliente == null)
			{
				await DisplayAlert(" Inserimento dati", "Inserire il cliente", "Ok");
				return;
			}

			// Subscribes before pushing so the reply is caught. The handler unsubscribes first so
			// it runs once, and it ignores replies once this page's parent has left the stack.
			MessagingCenter.Subscribe<IndirizzoSpedizione>(this, "SelectIndirizzo", (select) =>
			{
				MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "SelectIndirizzo");

				if (Navigation.NavigationStack.Contains(this.Parent) == false)
					return;

				if (select != null)
					Item.DatiSpedizione.Spedizione = select;
				OnPropertyChanged("Item");
			});

			await Navigation.PushAsync(new IndirizziPage(AppManager.Clienti.GetItem(Item.Cliente.Id), true));
		}

		private async void Button_Clicked_1(object sender, EventArgs e)
		{
			MessagingCenter.Subscribe<Vettore>(this, "SelectVettore", (select) =>
			{
				MessagingCenter.Unsubscribe<Vettore>(this, "SelectVettore");

				if (Navigation.NavigationStack.Contains(this.Parent) == false)
					return;

				if (select != null)
					Item.DatiSpedizione.Vettore = select;
				OnPropertyChanged("Item");
			});

			await Navigation.PushAsync(new VettoriPage(true));
		}

		/// <summary>
		/// IsSpedibile and IsVettore are computed, so their changes must be raised by hand.
		/// </summary>
		private void Picker_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("IsSpedibile");
			OnPropertyChanged("IsVettore");
		}

		/// <summary>
		/// Removes subscriptions left behind when the user leaves a selection page without
		/// choosing.
		/// </summary>
		public void CleanUp()
		{
			MessagingCenter.Unsubscribe<IndirizzoSpedizione>(this, "SelectIndirizzo");
			MessagingCenter.Unsubscribe<Vettore>(this, "SelectVettore");
		}
	}
}
