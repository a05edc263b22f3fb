/*
 * Drives the main sales panel: on construction it checks that the configured server answers, and
 * only then initialises the application data and the two loading indicators the page binds to. A
 * five-minute timer and a Sync toolbar button both call the same refresh, which shows a busy
 * indicator, starts the warehouse and lot reloads, and hides the indicator once a
 * "LastLoadedDocUscita" message arrives. Errors sent as "Error" messages are logged and shown in
 * an alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models.Documenti;
using MelleZo;
using Plugin.Connectivity;
using System.Collections.Generic;
using MelleZo.Util;
using System.Timers;
using MelleZo.Persist;
using MelleZo.Views.Listino;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PannelloVendite : ContentPage
    {
        /// <summary>
        /// 300000 ms is five minutes between automatic refreshes.
        /// </summary>
        Timer _th = new Timer(300000);
        public PannelloVendite()
        {
            MessagingCenter.Subscribe(this, "Error", async (Exception error) =>
            {
                AppManager.Logger.Log(LogLevel.Error, error);
                await DisplayAlert("Errore!", error.Message, "OK");
            });
            InitializeComponent();
            CheckServer();
            // The Sync button triggers the same refresh as the timer, on demand.
            ToolbarItems.Add(new ToolbarItem("Sync", "refresh.png", () => AggiornaDati()) { Order = ToolbarItemOrder.Default, Priority = 0 });
            _th.Enabled = true;
            _th.Elapsed += _th_Elapsed;
        }

        private void _th_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped first, so a tick never overlaps the previous one. It is
            // restarted only when the refresh is allowed, so a RestAdapter primary adapter or an
            // external workstation stops the automatic refresh for good.
            _th.Enabled = false;
            if (AppManager.PrimaryAdapter.GetType() == typeof(RestAdapter))
                return;
            if (AppManager.Postazione != TipoPostazione.Esterna)
            {
                // Elapsed runs on a pool thread, so the refresh that touches UI controls is
                // marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() => AggiornaDati());
                _th.Enabled = true;
            }
        }

        private void AggiornaDati()
        {
            indicatore.IsRunning = true;
            indicatore.IsVisible = indicatore.IsRunning;
            // This is a one-shot handler: it unsubscribes itself on the first list received, so
            // repeated refreshes do not pile up handlers.
            MessagingCenter.Subscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita", (list) =>
            {
                MessagingCenter.Unsubscribe<List<DocumentoUscita>>(this, "LastLoadedDocUscita");
                Device.BeginInvokeOnMainThread(() =>
                {
                    indicatore.IsRunning = false;
                    indicatore.IsVisible = indicatore.IsRunning;
                });
            });
            // Only exceptions thrown synchronously by either command are caught here.
            try
            {
                AppManager.Magazzino.LoadLastItemsCommand.Execute(null);
                AppManager.Lotti.LoadLastItemsCommand.Execute(null);
            }
            catch (Exception)
            { }
        }

        public async void CheckServer()
        {
            string ipserver = AppManager.IP_Server;
            if (string.IsNullOrEmpty(ipserver))
                await Navigation.PushModalAsync(new ServerStatusPage(), true);
            else
            {
                // The server counts as available only if port 8046 answers within 1000 ms;
                // otherwise, as with an empty address, the server status page is pushed modally.
                bool ItemsAvailable = await CrossConnectivity.Current.IsRemoteReachable(ipserver, 8046, 1000);
                if (!ItemsAvailable)
                {
                    await Navigation.PushModalAsync(new ServerStatusPage(), true);
                }
                else
                {
                    AppManager.Init(true);
                    // The loaders are built before BindingContext is set because Magazzino and
                    // iLotti raise no change notification, so bindings read them only when the
                    // context is assigned.
                    LoadLoader();
                    this.BindingContext = this;
                    this.AddCommonToolbar();
                }
            }
        }

        private async void Magazzino_Clicked(object sender, EventArgs e)
        {
            if (sender == listino)
                await Navigation.PushAsync(new ListinoPage());
        }

        private async void Arrivo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Views.ImpostazioniPage());
        }

        public LoadingItem Magazzino { get; set; }
        public LoadingItem iLotti { get; set; }

        private void LoadLoader()
        {
            // Automatic refresh is turned off when the server is the loopback address 127.0.0.1.
            bool autorefresh = AppManager.IP_Server != "127.0.0.1";
            Magazzino = new LoadingItem(AppManager.Magazzino, autorefresh);
            iLotti = new LoadingItem(AppManager.Lotti, autorefresh);
        }
    }
}
