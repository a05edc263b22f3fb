/*
 * Collects shipping-label data in a form bound to the page itself, then prints it: the print
 * toolbar button wraps Item in an outgoing document and passes it to the platform print service.
 */
using System;
using MelleZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Xamarin.Essentials;

namespace MelleZo.Views.BW
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewEtichettaPage : ContentPage
    {
 
        public DatiSpedizione Item { get; set; }
      

        public NewEtichettaPage()
        {
            InitializeComponent();
            Item = new DatiSpedizione();
            // Address starts with the country preset, so the form opens prefilled.
            Item.Spedizione = new IndirizzoSpedizione() { Paese = "ITALY" };
            this.BindingContext = this;
            this.Title = "Etichetta spedizione";
            this.AddCommonToolbar();
        }
        async void Save_Clicked(object sender, EventArgs e)
        {
            ToolbarItem toolbarItem = (sender as ToolbarItem);
            // Any other sender, or one that isn't a ToolbarItem (the cast yields null), does
            // nothing.
            if (toolbarItem == print)
            {
                    var documento = new DocumentoUscita { DatiSpedizione = Item };
                    // The parent is passed only if it is a Page; otherwise null is passed.
                    await DependencyService.Get<IStampa>().StampaEtichetta(documento, this.Parent as Page, 1);
            }
        }
    }
    
}
