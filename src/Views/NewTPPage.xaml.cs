/*
 * Edits a payment term wrapped in UtilPagamenti, either a new one with a fresh Guid id or an
 * existing one passed in. Saving checks the code, the description, that there is at least one
 * payment, and that the percentages add up to 100 within 0.01. It then uppercases the code, sends
 * the term as "AddTP" or "EditTP", and closes the page.
 */
using MelleZo.Models;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewTPPage : ContentPage
	{
        
		public UtilPagamenti Item { get; set; }
		/// <summary>
		/// Only the parameterless constructor sets this, so it decides whether saving sends "AddTP"
		/// or "EditTP".
		/// </summary>
		bool nuovo = false;
        public NewTPPage()
		{
			InitializeComponent();
			Item = new UtilPagamenti(new TerminiPagamento { Id = Guid.NewGuid().ToString() });
			nuovo = true;
			
			BindingContext = this;
			Title = "Nuovo termine di pagamento";
        }
        public NewTPPage(TerminiPagamento tp)
        {
            InitializeComponent();
            Item =new UtilPagamenti( tp);

            BindingContext = this;
            Title = "Modifica termine di pagamento";
        }
        public List<Conto> ContiId
        {
            get
            {
                return AppManager.Conti.Items.ToList();
            }
        }
		async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (sender == save)
			{
				string msg = "";
				if (String.IsNullOrEmpty(Item.Codice)) msg="Inserire il codice.";
                    else if (String.IsNullOrEmpty(Item.Descrizione)) msg = "Inserire la descrizione";
                    else if (Item.TerminePagamento.AtomPagamenti.Count == 0) msg = "Impostare almeno un pagamento";
				
				decimal s=Item.TerminePagamento.AtomPagamenti.Sum(o => o.ImportoPercentuale);
				// This check runs even when an earlier check failed, and its message replaces the
				// earlier one; 33.33 + 33.33 + 33.33 = 99.99 differs by exactly 0.01 and passes.
				if(Math.Abs(s-100M)>new decimal(0.01)) msg = "Le percentuali inserite non formano il 100%";
				if (msg != "")
				{
					await DisplayAlert(" Inserimento dati", msg, "Ok");
					return;
				}
				Item.Codice=Item.Codice.ToUpper();
				if(nuovo)MessagingCenter.Send(Item.TerminePagamento, "AddTP");
				else MessagingCenter.Send(Item.TerminePagamento, "EditTP");
				await Navigation.PopAsync();
			}
			else if (sender == allinea)
			{
				if (Item.TerminePagamento.AtomPagamenti.Count == 0) return;
                foreach (AtomPagamento ap in Item.TerminePagamento.AtomPagamenti)
                {
					// With three payments each gets 33.333…, so the sum stays within the save
					// tolerance.
					ap.ImportoPercentuale =100/(decimal)Item.TerminePagamento.AtomPagamenti.Count;
				}
				// The percentages change inside the items, so raising "Item" makes the bindings
				// read them again.
				this.OnPropertyChanged("Item");
            }
		}
	}
}
