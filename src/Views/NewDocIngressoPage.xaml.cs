/*
 * Drives a page that creates or edits an incoming document, binding itself as context so the XAML
 * reads the document through Item. Saving or printing first checks the supplier, then that there
 * is at least one lot or packaging item, then asks the document service. Supplier, arrivals and
 * referenced delivery notes are picked on pushed pages that report back through MessagingCenter.
 * Each handler subscribes just before pushing, unsubscribes on its first message, and ignores the
 * message once this page's parent has left the navigation stack.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewDocIngressoPage : ContentPage, ICleanUp
	{
		public DocumentoIngresso Item { get; set; }

		public NewDocIngressoPage()
		{
			InitializeComponent();

			// A new document starts with a fresh GUID, the current time and the DDTAcquisto
			// reason; while Nuovo stays true, the Allinea button does nothing.
			Item = new DocumentoIngresso()
			{
				Id = Guid.NewGuid().ToString(),
				Data = DateTime.Now,
				Causale = CausaleDocumentoIngresso.DDTAcquisto,
				Nuovo = true,
				DataCreazione = DateTime.Now
			};

			// The page is its own binding source, so XAML binds to Item, CausaleNomi and the two
			// selectability flags.
			BindingContext = this;

			this.AddCommonToolbar();

			Title = "Generale";

		}

		public NewDocIngressoPage(DocumentoIngresso doc)
		{
			InitializeComponent();

			Item = doc;

			BindingContext = this;

			this.AddCommonToolbar();

			Title = "Generale";
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Re-raising Item on each appearance makes bindings re-read the document after
			// returning from pushed pages such as the lot editor.
			OnPropertyChanged("Item");
		}

		public List<string> CausaleNomi
		{
			get
			{
				// Enum.GetNames orders names by underlying value, so list positions follow the
				// enum values.
				return Enum.GetNames(typeof(CausaleDocumentoIngresso)).Select(b => b.SplitCamelCase()).ToList();
			}
		}

		/// <summary>
		/// This flag and IsArriviSelectable are re-read only when Picker_SelectedIndexChanged
		/// raises their notifications.
		/// </summary>
		public bool IsDDTSelectable
		{
			get
			{
				return Item.Causale == CausaleDocumentoIngresso.FatturaDifferitaAcquisto;
			}
		}

		public bool IsArriviSelectable
		{
			get
			{
				return Item.Causale == CausaleDocumentoIngresso.DDTAcquisto || 
					Item.Causale == CausaleDocumentoIngresso.CLDAcquisto ||
					Item.Causale == CausaleDocumentoIngresso.FatturaAcquisto;
			}
		}

		private async void ToolbarItem_Clicked(object sender, EventArgs e)
		{

			var item = sender as ToolbarItem;

			// Actions are chosen by the toolbar item's text, so renaming a button silently
			// disables its branch.
			if (item.Text == "Salva")
			{
				var msg = "";
				// An empty message means the document passed every check; the checks stop at the
				// first failure.
				if (Item.Fornitore == null) msg = "Inserire il fornitore";
				else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0) msg = "Inserire almeno un lotto o un imballaggio";
				else msg = AppManager.DDTIngresso.CheckEsistente(Item);

				if (msg != "") await DisplayAlert(" Inserimento dati", msg, "Ok");
				else
				{ 
					AppManager.DDTIngresso.SalvaDocumento(Item);
					await Navigation.PopAsync();
				}
			}
			else if (item.Text == "Stampa")
			{
				var msg = "";
				if (Item.Fornitore == null) msg = "Inserire il fornitore";
				else if (Item.Lotti.Count == 0 && Item.Imballi.Count == 0) msg = "Inserire almeno un lotto o un imballaggio";
				else msg = AppManager.DDTIngresso.CheckEsistente(Item);
				if (msg != "") await DisplayAlert(" Inserimento dati", msg, "Ok");
				else
				{
					AppManager.DDTIngresso.SalvaDocumento(Item);

					Contatto contatto = null;
					// Printing gets the supplier's first contact, or null when it has none.
					if(Item.Fornitore.Contatti.Count > 0)	contatto = Item.Fornitore.Contatti[0];

					await DependencyService.Get<IStampa>().Stampa(Item, contatto, Parent as Page);
				}
			}
			else if (item.Text == "Allinea")
			{
				if (!Item.Nuovo)
				{
					var a = await DisplayAlert("Allineamento dati", "Effettuare il riallineamento del documento?", "Allinea", "Annulla");
					if (a)
					{
						// LottiInterni selects the realignment source; payments are recomputed
						// only when a payment list exists.
						if (Item.LottiInterni) Item.AllineaConLottiInterni();
						else Item.AllineaConArrivi();

						if (Item.Pagamenti != null) UtilPagamenti.CalcolaPagamenti(Item);
					}
				}
			}

		}

		private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var select = args.SelectedItem as Lotto;
			if (select != null)
			{
				var lot = new NewLotto(select, Item.Fornitore.Id);
				lot.RefreshLotto += (sende, ex) =>
				{
					// The same collection is reassigned, so clearing ItemsSource first forces the
					// list to redraw edited lots.
					LottiListView.ItemsSource = null;
					LottiListView.ItemsSource = Item.Lotti;
				};
				await Navigation.PushAsync(lot);
				// Clearing the selection lets a tap on the same lot fire this handler again.
				LottiListView.SelectedItem = null;
			}
		}

		private async void Fornitore_Clicked(object sender, EventArgs e)
		{
			// The info button reloads the current supplier by id before opening its accounting
			// page; any other sender opens supplier selection.
			if (sender == infos)
			{
				var f = AppManager.Fornitori.GetItem(Item.Fornitore.Id);
				if (f != null) await Navigation.PushAsync(new SituazioneContabilePage(f));
			}
			else
			{
				MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) =>
				{
					MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");

					if (!Navigation.NavigationStack.Contains(Parent)) return;

					if (select != null) Item.Fornitore = select;
				}, null);
				await Navigation.PushAsync(new FornitoriPage(true));
			}
		}

		private async void Arrivi_Clicked(object sender, EventArgs e)
		{
			MessagingCenter.Subscribe<GruppoArrivi>(this, "NewGruppoArrivi", (gruppo) =>
			{
				MessagingCenter.Unsubscribe<GruppoArrivi>(this, "NewGruppoArrivi");

				if (!Navigation.NavigationStack.Contains(Parent)) return;

				// The chosen group replaces all arrivals before lots are rebuilt from them.
				Item.Arrivi.Clear();
				foreach (var art in gruppo)
				{
					Item.Arrivi.Add(art.Arrivo);
				}
				Item.AllineaConArrivi();

				if (Item.Pagamenti != null) UtilPagamenti.CalcolaPagamenti(Item);

				LottiListView.ItemsSource = Item.Lotti;

				if (gruppo.Count > 0)
				{
					// The supplier comes from the first arrival's IdFornitore and becomes null
					// when no known supplier matches.
					Item.Fornitore = AppManager.Fornitori.Items.Where(o => o.Id == gruppo[0].Arrivo.IdFornitore).FirstOrDefault();
					OnPropertyChanged("Item");
				}
			}, null);

			var page = new SelectArriviPage(Item.Arrivi.ToList(), CausaleArrivo.Acquisto);
			// Unsubscribing when the selection page disappears leaves no handler behind if the
			// user backs out without choosing.
			page.Disappearing += (ss, eee) => MessagingCenter.Unsubscribe<GruppoArrivi>(this, "NewGruppoArrivi");
			await Navigation.PushAsync(page);
		}

		private async void Ddt_Clicked(object sender, EventArgs e)
		{
			MessagingCenter.Subscribe<GruppoDDT>(this, "NewGruppoDDT", (gruppo) =>
			{
				MessagingCenter.Unsubscribe<GruppoDDT>(this, "NewGruppoDDT");

				if (!Navigation.NavigationStack.Contains(Parent)) return;

				// Everything is rebuilt from the chosen delivery notes, e.g. two notes with 2 and
				// 3 lots give 5 lots.
				Item.Arrivi.Clear();
				Item.Riferiti.Clear();
				Item.Lotti.Clear();
				Item.Imballi.Clear();

				foreach (var riga in gruppo)
				{
					Item.Riferiti.Add(riga.Documento.Id);

					var ddt = riga.Documento as DocumentoIngresso;
					foreach (var lot in riga.Documento.Lotti)
					{
						Item.Lotti.Add(lot);
					}
					foreach (var imb in riga.Documento.Imballi)
					{
						Item.Imballi.Add(imb);
					}
				}

				LottiListView.ItemsSource = Item.Lotti;

				if (gruppo.Count > 0)
				{
					// The supplier is taken from the first chosen document.
					Item.Fornitore = gruppo[0].Documento.Fornitore;
					OnPropertyChanged("Item");
				}
			}, null);
			await Navigation.PushAsync(new SelectDDTPage(Item.Riferiti, CausaleDocumentoIngresso.DDTAcquisto));
		}

		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Editing this entry zeroes every computed total.
			Item.Cauzione = Decimal.Zero;
			Item.Imponibile = Decimal.Zero;
			Item.IVA = Decimal.Zero;
			Item.Totale = Decimal.Zero;
		}

		private void Picker_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("IsDDTSelectable");
			OnPropertyChanged("IsArriviSelectable");
		}

		/// <summary>
		/// Removes all three selection subscriptions, including any still waiting for a message.
		/// </summary>
		public void CleanUp()
		{
			MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
			MessagingCenter.Unsubscribe<GruppoArrivi>(this, "NewGruppoArrivi");
			MessagingCenter.Unsubscribe<GruppoDDT>(this, "NewGruppoDDT");
		}
	}
}
