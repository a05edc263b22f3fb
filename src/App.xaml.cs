using MelleZo.Views;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace MelleZo
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Runs without being awaited, so the constructor returns first; MainPage is set only
            // after the check, which waits at most 1000 ms.
            ControllaServer();
        }

        //Senza server raggiungibile sulla porta 8046 si apre la configurazione del server; su un telefono il cruscotto dei prodotti, altrimenti quello del back office
        async void ControllaServer()
        {
            string ip = AppManager.IP_Server;
            // An unset address goes straight to the server page, without any network probe.
            if (string.IsNullOrEmpty(ip) || !await CrossConnectivity.Current.IsRemoteReachable(ip, 8046, 1000))
            {
                MainPage = new ServerStatusPage();
                return;
            }
            if (Device.Idiom == TargetIdiom.Phone)
            {
                MainPage = new CruscottoMobilePage();
                return;
            }
            MainPage = new Views.BW.CruscottoBWPage();
        }
    }
}
