/*
 * Edits a Corso on a page that binds to itself. The parameterless constructor seeds a new course
 * with a fresh id and default duration, hours, costs and description. Saving only raises Salva
 * with the item, so storage and navigation are left to the subscriber.
 */
using FatturaElettronica.Common;
using FluentValidation;
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCorsoPage : ContentPage
    {
        public Corso Item { get; set; }
        bool nuovo;

        public event EventHandler<Corso> Salva;

        public NewCorsoPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new Corso()
            {
                Id = Guid.NewGuid().ToString(),
                AnniDurata = 1,
                Costo1 = 150,
                Costo3 = 130,
                Costo5 = 120,
                Ore = 15,
                Descrizione = "Corso completo "

            };
            BindingContext = this;
            Title = "Dati generali";
            this.AddCommonToolbar();
        }

        public NewCorsoPage(Corso corso)
        {
            InitializeComponent();

            Item = corso;
            Title = "Dati generali";
            this.AddCommonToolbar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The edit constructor never sets BindingContext, so this is where it first gets one;
            // nulling it first makes bindings re-read Item.
            BindingContext = null;
            BindingContext = this;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The button reuses the toolbar path and passes the toolbar item named save as the
            // sender.
            ToolbarItem_Clicked(save, null);
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Salva?.Invoke(this, Item);
        }
    }
}
