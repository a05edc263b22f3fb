/*
 * Form for creating or editing a supplier, bound to Item through the page itself. The edit
 * constructor fills a missing code and turns a full province name into its code. The create
 * constructor generates a new Id and code. Saving reads the picker, then sends "AddFornitore" or
 * "EditFornitore" depending on the mode, and pops the page. Delete buttons on contact rows send
 * "DeleteContatto" after confirmation.
 */
using FatturaElettronica.Tabelle;
using MelleZo.Models;
using MelleZo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo
{
	public partial class NewFornitorePage : ContentPage, ICleanUp
	{
		bool nuovo;
		public Fornitore Item { get; set; }

		public NewFornitorePage(Fornitore fornitore)
		{
			InitializeComponent();

			Item = fornitore;
			if (String.IsNullOrEmpty(Item.Codice)) Item.Codice = AppManager.Fornitori.GetNextCode();

			// For example, "Milano" (longer than 2) is matched case-insensitively against the list
			// names and replaced by its code; without a match it stays unchanged.
			if (Item.Provincia?.Length > 2)
			{
				var prov = new Provincia();
				var p = prov.List.FirstOrDefault(o => o.Nome.ToLower() == Item.Provincia.ToLower());
				if (p != null) Item.Provincia = p.Codice;
			}

			BindingContext = this;
			// Preselects the existing code in the picker.
			this.prov.SelectedItem = Item.Provincia;
			Title = "Modifica";
			this.AddCommonToolbar();
		}

		public NewFornitorePage()
		{
			InitializeComponent();

			nuovo = true;
			Item = new Fornitore
			{
				Id = Guid.NewGuid().ToString(),
				Codice = AppManager.Fornitori.GetNextCode()
			};
			BindingContext = this;
			Title = "Nuovo";
			this.AddCommonToolbar();
		}

		/// <summary>
		/// Builds a fresh list from a new Provincia on every read.
		/// </summary>
		public List<string> Province
		{
			get
			{
				var province = new Provincia();
				return province.Codici.ToList();
			}
		}

		async void Save_Clicked(object sender, EventArgs e)
		{
			ToolbarItem tbi = sender as ToolbarItem;
			// Only an item with the text "Salva" saves; any other sender does nothing.
			if (tbi.Text == "Salva")
			{
				// With nothing selected, the picker leaves Provincia null.
				Item.Provincia = prov.SelectedItem as string;
				if (nuovo)
					MessagingCenter.Send<Fornitore>(Item, "AddFornitore");
				else
					MessagingCenter.Send<Fornitore>(Item, "EditFornitore");

				await Navigation.PopAsync();
			}
		}

		async void Button_Clicked(object sender, EventArgs e)
		{
			Button btn = sender as Button;
			// Only rows bound to a Contatto trigger the prompt.
			Contatto item = btn.BindingContext as Contatto;
			if (item != null)
			{
				var risp = false;
				risp = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
				if (risp) MessagingCenter.Send<Contatto>(item, "DeleteContatto");
			}
		}

		public void CleanUp()
		{
		}
	}
}
