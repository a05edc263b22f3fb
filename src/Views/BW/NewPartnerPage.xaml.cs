/*
 * Edits a Partner on a page that binds to itself, in the same way as the Collaboratore page. The
 * parameterless constructor creates a record with a new Guid id, today's DataNascita and Paese set
 * to Italia. Saving sends AddPartner or EditPartner through MessagingCenter, with the record as
 * the sender, then raises Salva and pops the page.
 */
using FatturaElettronica.Common;
using FluentValidation;
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPartnerPage : ContentPage
    {
        public Partner Item { get; set; }
        /// <summary>
        /// Set to true only by the parameterless constructor; edit pages keep the default false.
        /// </summary>
        bool nuovo;

        public event EventHandler<Partner> Salva;

        public NewPartnerPage()
        {
            InitializeComponent();
            nuovo = true;
            Item = new Partner()
            {
                Id = Guid.NewGuid().ToString(),
                DataNascita = DateTime.Today

            };
            Item.Paese = "Italia";
            BindingContext = this;
            Title = "Nuovo";
            Sedi = new List<IndirizzoSpedizione>();
            this.AddCommonToolbar();
        }

        public NewPartnerPage(Partner contatto)
        {
            InitializeComponent();
             
            Item = contatto;
            // A null contatto throws here; an empty Paese is filled with Italia.
            if (string.IsNullOrEmpty(Item.Paese)) Item.Paese = "Italia";
            Title = "Modifica";
            this.AddCommonToolbar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // For an existing partner this is the only place the context is set; clearing it first
            // forces the bindings to refresh.
            BindingContext = null;
            BindingContext = this;
        }
        public List<IndirizzoSpedizione> Sedi { get; set; }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if(nuovo) MessagingCenter.Send(Item, "AddPartner");
            else MessagingCenter.Send(Item, "EditPartner");
            Salva?.Invoke(this, Item);
            await Navigation.PopAsync();
        }

        private async void Nav_Clicked(object sender, EventArgs e)
        {
            var contatto = Item;
            var indirizzo = await DependencyService.Get<IGetLocation>().GetLocation(Parent as Page);
            contatto.Posizione = indirizzo;
            contatto = null; indirizzo = null;
            // Announcing Item again lets bindings pick up the Posizione set on the same object.
            OnPropertyChanged(nameof(Item));
        }
    }
}
