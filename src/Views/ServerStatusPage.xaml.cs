/*
 * A settings page that loads the server address, the station type and three toggles from
 * AppManager into its controls. It writes them back and then closes the app through the IExitApp
 * service. The server address is saved only when that host answers on port 8046, and the other
 * settings only after the password check.
 */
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
    public partial class ServerStatusPage : ContentPage
    {
        public ServerStatusPage()
        {
            InitializeComponent();
            var ip = AppManager.IP_Server;
            if (!string.IsNullOrEmpty(ip)) ipserver.Text = ip;
            Postazione = AppManager.Postazione;
            cld.IsToggled = AppManager.InCLoud;
            criz.IsToggled = AppManager.CaricaSoloAnnoCorrente;
            ritardo.IsToggled= AppManager.RitardaRicerca;
            // Postazione raises no change notification, so it is assigned before the page becomes
            // its own binding context, letting the initial value reach the view.
            BindingContext = this;
            this.AddCommonToolbar();
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Waits at most 1000 ms; if the host is unreachable nothing is saved and the app stays
            // open.
            var isRemoteReachable = await CrossConnectivity.Current.IsRemoteReachable(ipserver.Text, 8046, 1000);
            if (isRemoteReachable)
            {
                AppManager.IP_Server = ipserver.Text;
                DependencyService.Get<IExitApp>().ExitApp();
            }
        }
        /// <summary>
        /// Reads the stored station type, not the Postazione picked on this page.
        /// </summary>
        public bool Ammin { get { return AppManager.Postazione == TipoPostazione.Amministrativa; } }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            DependencyService.Get<IExitApp>().ExitApp();
        }
        public List<string> CausaleNomi { get { return Enum.GetNames(typeof(TipoPostazione)).Select(b => b.SplitCamelCase()).ToList(); } }
        public TipoPostazione Postazione { get; set; }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            // A null entry makes the check fail rather than throw, and the entry is lowercased
            // before comparison.
            if (pwdentry.Text?.ToLower() == "admin-password-placeholder")
            {
                AppManager.Postazione = Postazione;
                AppManager.InCLoud = cld.IsToggled;
                AppManager.RitardaRicerca = ritardo.IsToggled;
                AppManager.CaricaSoloAnnoCorrente = criz.IsToggled;
                DependencyService.Get<IExitApp>().ExitApp();
            }
        }

    }
}
