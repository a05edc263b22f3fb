/*
 * Lets the user create a new Contatto or edit an existing one. The parameterless constructor
 * starts a fresh item and marks the page as new. The other constructor wraps a contact it is
 * given. When the page appears, it binds to itself and preselects the contact's Sede in the
 * picker. Saving copies the picker choice back into Item, sends the item under "AddContatto" or
 * "EditContatto", and closes the page.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Views
{
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("C:\\Users\\devuser\\source\\repos\\MelleZo\\MelleZo\\MelleZo\\Views\\NewContattoPage.xaml")]
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class NewContattoPage : global::Xamarin.Forms.ContentPage
	{
		
		/// <summary>
		/// Set to true only by the parameterless constructor, so it chooses which message is sent
		/// on save.
		/// </summary>
		private bool nuovo;
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.DatePicker datanascita;
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Picker sede;
		
		public MelleZo.Models.Contatto Item { get; set; }
		public NewContattoPage()
		{
			InitializeComponent();
            nuovo = true;
            // A new contact gets a random Guid string as Id and today's date as the default birth
            // date.
            Item = new MelleZo.Models.Contatto
            {
                Id = Guid.NewGuid().ToString(),
                DataNascita = DateTime.Today
            };
            Title = "Nuovo";
            Sedi = new List<IndirizzoSpedizione>();
            this.AddCommonToolbar();
        }
        public NewContattoPage(Contatto contatto)
        {
            InitializeComponent();
            Item = contatto;
            Title = "Modifica";
            this.AddCommonToolbar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Binding expressions then resolve against this page's properties, such as Item and
            // Sedi.
            this.BindingContext = this;
            sede.SelectedItem = this.Item.Sede;
        }
        public List<IndirizzoSpedizione> Sedi { get; set; }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The `as` cast stores null when nothing is selected, so subscribers receive the
            // updated Sede.
            Item.Sede = sede.SelectedItem as IndirizzoSpedizione;
            if (nuovo)
                MessagingCenter.Send(Item, "AddContatto");
            else
                MessagingCenter.Send(Item, "EditContatto");
            // The page closes only after the message has been sent.
            await Navigation.PopAsync();
        }
        
        private void __InitComponentRuntime()
        {
            // The named fields stay null until FindByName fills them after the XAML loads.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::MelleZo.Views.NewContattoPage));
            datanascita = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker>(this, "datanascita");
            sede = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "sede");
        }
	}
}
