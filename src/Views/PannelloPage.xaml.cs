/*
 * Serves as the main dashboard page: a set of buttons that open the other pages, a Sync toolbar
 * action that reloads recent data, and a spinner shown while that reload runs. The constructor
 * subscribes to "Error" messages, builds the view, then starts CheckServer, which sends the user
 * to ServerStatusPage when no server address is set or it cannot be reached. Otherwise it
 * initialises AppManager and exposes three LoadingItem properties to the page bindings.
 * AggiornaDati shows the spinner and subscribes once to "LastLoadedDocUscita", and that message is
 * what hides the spinner again. One click handler serves all the navigation buttons and picks the
 * target page by comparing the sender with the button fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;
using MelleZo.Util;
using MelleZo.Models.Documenti;
using System.CodeDom.Compiler;
using Xamarin.Forms;

[assembly:Xamarin.Forms.Xaml.XamlResourceIdAttribute("PannelloPage.xaml", "MelleZo.Views.PannelloPage.xaml", typeof(global::MelleZo.Views.PannelloPage))]

namespace MelleZo.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("C:\\Users\\devuser\\source\\repos\\MelleZo\\MelleZo\\MelleZo\\Views\\PannelloPage.x" +
        "aml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PannelloPage : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button printetichette;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button merceavariata;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button newpesata;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button newarrivo;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button casserese;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button datilotto;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button impostazioni;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ActivityIndicator indicatore;
        
        public PannelloPage() {
            // A null source means exceptions sent under "Error" from any sender are logged and
            // shown in an alert on this page.
            global::Xamarin.Forms.MessagingCenter.Subscribe<System.Exception>(this, "Error", async (error) => {
                    AppManager.Logger.Log(LogLevel.Error, error);
                    await this.DisplayAlert("Errore!", error.Message, "OK");
            }, null);
            this.InitializeComponent();
            // Runs after InitializeComponent so the named controls exist. Being async void, the
            // constructor does not wait for it, and the page may appear before the reachability
            // check ends.
            this.CheckServer();
            this.ToolbarItems.Add(new ToolbarItem("Sync", "refresh.png", () => this.AggiornaDati()));
        }
        
        /// <summary>
        /// The spinner goes off only when a "LastLoadedDocUscita" message arrives, not when the
        /// commands below return.
        /// </summary>
        private void AggiornaDati() {
            this.indicatore.IsRunning = true;
            this.indicatore.IsVisible = this.indicatore.IsRunning;
            Xamarin.Forms.MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita", (list) => {
                // Unsubscribing in the first callback makes each Sync press handle exactly one
                // message, and lets the next press subscribe again under the same key.
                MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita");
                // The message may arrive off the UI thread, so the spinner is changed through the
                // main thread.
                Device.BeginInvokeOnMainThread(() => {
                    this.indicatore.IsRunning = false;
                    this.indicatore.IsVisible = this.indicatore.IsRunning;
                });
            }, null);
            // Exceptions from any of the three commands are caught here and not reported; a throw
            // from the first skips the remaining two.
            try {
                AppManager.Magazzino.LoadLastItemsCommand.Execute(null);
                AppManager.Lotti.LoadLastItemsCommand.Execute(null);
                AppManager.DDTUscita.LoadLastItemsCommand.Execute(null);
            }
            catch (Exception ) {
            }
        }

        
        public async void CheckServer() {
            var ip = AppManager.IP_Server;
            if (string.IsNullOrEmpty(ip) == true) {
                // No IP Addresses ==> Error
                await Navigation.PushModalAsync(new ServerStatusPage(), true); // add modal view to page's navigation stack
            } else {
                // Tests the server address on port 8046 with a 1000 ms timeout; failure leads to
                // the same modal page as a missing address.
                var reach = await Plugin.Connectivity.CrossConnectivity.Current.IsRemoteReachable(ip, 8046, 1000);
                if (reach == false) {
                    await Navigation.PushModalAsync(new ServerStatusPage(), true); // add modal view to page's navigation stack
                } else {
                    // AppManager.Init runs before LoadLoader, which reads AppManager.Arrivi,
                    // Pesate and Clienti.
                    AppManager.Init(true);
                    LoadLoader();
                    // The three properties do not raise change notifications, so the binding
                    // context is set only after LoadLoader has filled them, letting the bindings
                    // read their values.
                    this.BindingContext = this;
                    this.AddCommonToolbar();
                }
            }
        }

        /// <summary>
        /// Handles the click of every navigation button and matches the sender by reference; a
        /// sender matching none of the fields does nothing. merceavariata opens the same page as
        /// newpesata but with the Deperimento cause.
        /// </summary>
        private async void Arrivo_Clicked(System.Object sender, EventArgs e) {
            if (sender == this.printetichette) {
                await Navigation.PushAsync(new StockListPage(false));
            } else  if (sender == this.newarrivo) {
                await Navigation.PushAsync(new NewArrivoPage());
            } else if (sender == this.newpesata) {
                await Navigation.PushAsync(new SelectStockPage());
            } else if (sender == this.merceavariata) {
                await Navigation.PushAsync(new SelectStockPage(CausalePesata.Deperimento));
            } else if (sender == this.casserese) {
                await Navigation.PushAsync(new ClientiPage(""));
            } else if (sender == this.impostazioni) {
                await Navigation.PushAsync(new ImpostazioniPage());
            } else if (sender == this.datilotto) {
                await Navigation.PushAsync(new ControlloLottoPage());
            } 
        }

        
        /// <summary>
        /// Stays null until CheckServer reaches a server, so bindings to it show nothing before
        /// then.
        /// </summary>
        public LoadingItem Arrivi { get; set; }

        
        public LoadingItem Pesate { get; set; }

        
        public LoadingItem Clienti { get; set; }
        
        private void LoadLoader() {
            this.Arrivi = new LoadingItem(AppManager.Arrivi);
            this.Pesate = new LoadingItem(AppManager.Pesate);
            this.Clienti = new LoadingItem(AppManager.Clienti);
        }

        
        /// <summary>
        /// The XAML must be loaded before the lookups, because FindByName searches the name scope
        /// that loading creates.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::MelleZo.Views.PannelloPage));
            this.printetichette = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "printetichette");
            this.merceavariata = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "merceavariata");
            this.newpesata = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "newpesata");
            this.newarrivo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "newarrivo");
            this.casserese = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "casserese");
            this.datilotto = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "datilotto");
            this.impostazioni = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "impostazioni");
            this.indicatore = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "indicatore");
        }
    }
}
