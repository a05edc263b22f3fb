/*
 * Drives the app's startup and server-status screens through the shared UI helpers and checks what
 * AppManager keeps afterwards. The constructor registers a fake exit service, so any step that
 * would close the app only sets a flag the tests can wait on. One test clears the stored server
 * address to force the server page, one saves the company name from the settings page and reloads
 * the settings, and one checks that only the accepted password changes the workstation type.
 */
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.Views;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static MelleZo.Tests.Ui;

namespace MelleZo.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters here because they all
    /// read and write the static AppManager state.
    /// </summary>
    [Collection("App")]
    public class AvvioTests
    {
        class Uscita : IExitApp
        {
            public bool Chiamata;
            public void ExitApp() => Chiamata = true;
        }

        readonly Uscita _uscita = new Uscita();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test registers its own Uscita with
        /// Chiamata still false.
        /// </summary>
        public AvvioTests()
        {
            DependencyService.RegisterSingleton<IExitApp>(_uscita);
        }

        [Fact]
        public void Al_primo_avvio_si_configura_il_server_e_l_indirizzo_resta_salvato()
        {
            Ui.Start();
            var ip = AppManager.IP_Server;
            // The address is kept and then cleared so that the new App opens on ServerStatusPage;
            // the same value is typed back in afterwards.
            AppManager.IP_Server = null;
            var app = new App();
            Ui.Until(() => app.MainPage != null);
            var page = Assert.IsType<ServerStatusPage>(app.MainPage);

            page.FindByName<Entry>("ipserver").Text = ip;
            Vista<Button>(page, b => b.Text == "Connetti").SendClicked();
            // Connecting ends with the exit request, so once the flag is set the address has been
            // stored and can be checked.
            Ui.Until(() => _uscita.Chiamata);

            Assert.Equal(ip, AppManager.IP_Server);
        }

        [Fact]
        public void Il_nome_dell_azienda_salvato_nelle_impostazioni_si_rilegge_dal_server()
        {
            Ui.Start();
            var shell = Assert.IsType<Views.BW.CruscottoBWPage>(StoreTests.AvviaApp().MainPage);
            var menu = shell.Master.FindByName<ListView>("MenuItemsListView");
            menu.TapItem(menu.Items.Cast<CruscottoMobilePageMenuItem>().First(o => o.Title == "Impostazioni"));
            Ui.Until(() => shell.Detail is NavigationPage nav && nav.CurrentPage is ImpostazioniPage);
            var page = (ImpostazioniPage)((NavigationPage)shell.Detail).CurrentPage;
            page.SendAppearing();
            int salvate = 0;
            MessagingCenter.Subscribe<Impostazione>(this, "ModifyListImpostazione", i => salvate++);

            Vista<Entry>(page, e => e.Placeholder == "Ragione sociale").Text = "Ortofrutta Zanella";
            page.ToolbarItems.First(t => t.Text == "Salva").Activate();
            // The save counts as finished once ten ModifyListImpostazione messages have arrived;
            // the subscription is dropped right after so later tests cannot bump the counter.
            Ui.Until(() => salvate == 10);
            MessagingCenter.Unsubscribe<Impostazione>(this, "ModifyListImpostazione");

            AppManager.Init(true);
            // Settings are reloaded and read only after LoadComplete, so the name has to come back
            // through the reload rather than from the edited page.
            Ui.Until(() => AppManager.Impostazioni.LoadComplete);
            Assert.Equal("Ortofrutta Zanella", AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA").Nome);
        }

        [Fact]
        public void Solo_la_password_di_amministratore_cambia_la_postazione()
        {
            Ui.Start();
            AppManager.Postazione = TipoPostazione.Ufficio;
            var page = new ServerStatusPage();
            // The picker index is the enum value cast to int, so the Amministrativa entry is
            // selected.
            Vista<Picker>(page, p => true).SelectedIndex = (int)TipoPostazione.Amministrativa;
            var password = page.FindByName<Entry>("pwdentry");
            var applica = Vista<Button>(page, b => b.Text == "Applica");

            password.Text = "sbagliata";
            applica.SendClicked();
            Assert.Equal(TipoPostazione.Ufficio, AppManager.Postazione);
            Assert.False(_uscita.Chiamata);

            // After the wrong attempt has been refused, the same Applica button is pressed with
            // the accepted password, which must both switch the workstation and request the exit.
            password.Text = "admin-password-placeholder";
            applica.SendClicked();
            Assert.Equal(TipoPostazione.Amministrativa, AppManager.Postazione);
            Assert.True(_uscita.Chiamata);
        }
    }
}
