/*
 * Boots the app in different station types and device idioms, then checks that the shell's side
 * menu opens the expected page for every row and that the phone dashboard finds a lot by barcode
 * and saves counted packages. Avvia sets the station and idiom before building App, waits for the
 * main page and for settings and clients to load, and restores the desktop idiom whatever happens.
 * Scegli and OgniVoce then walk the menu one row at a time, each waiting for the detail page to be
 * replaced. The tests share AppManager static state with the rest of the "App" collection, so each
 * one leaves the station set to Amministrativa.
 */
using MelleZo.Models;
using MelleZo.Views;
using MelleZo.Views.BW;
using MelleZo.Views.GARVEVEX;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace MelleZo.Tests
{
    [Collection("App")]
    public class ShellTests
    {
        /// <summary>
        /// Builds App with the given idiom and returns its main page as T, failing the test if the
        /// main page has another type. SendStart is sent only after MainPage exists, and the method
        /// returns only once the settings and client stores report LoadComplete.
        /// </summary>
        static T Avvia<T>(TargetIdiom idioma) where T : MasterDetailPage
        {
            AppManager.Postazione = TipoPostazione.Amministrativa;
            // The idiom must be set before new App() because the constructor picks the shell from
            // it, for example Phone gives CruscottoMobilePage.
            Device.Idiom = idioma;
            try
            {
                var app = new App();
                Ui.Until(() => app.MainPage != null);
                var shell = Assert.IsType<T>(app.MainPage);
                app.SendStart();
                Ui.Until(() => AppManager.Impostazioni.LoadComplete && AppManager.Clienti.LoadComplete);
                return shell;
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the phone idiom for
                // later tests in the same collection.
                Device.Idiom = TargetIdiom.Desktop;
            }
        }

        /// <summary>
        /// Taps the given menu row and waits until the shell's Detail is a different object from
        /// before. That means choosing the row already shown would wait forever. The cast assumes
        /// every detail is wrapped in a NavigationPage, and the menu's own page is the one that
        /// navigation shows.
        /// </summary>
        static Page Scegli(MasterDetailPage shell, ListView menu, int riga)
        {
            var prima = shell.Detail;
            menu.TapRow(riga);
            Ui.Until(() => shell.Detail != prima);
            return ((NavigationPage)shell.Detail).CurrentPage;
        }

        // each row of the menu opens the page it names, with its title; a hub's tabs have titles
        static void OgniVoce(MasterDetailPage shell, params Type[] attese)
        {
            var menu = shell.Master.FindByName<ListView>("MenuItemsListView");
            // The counts must match exactly, so a menu row added or removed without updating the
            // expected list fails here.
            Assert.Equal(attese.Length, menu.Items.Count);
            for (int i = 0; i < attese.Length; i++)
            {
                var pagina = Scegli(shell, menu, i);
                Assert.IsType(attese[i], pagina);
                Assert.Equal(((CruscottoMobilePageMenuItem)menu.Items[i]).Title, pagina.Title);
                // Non-tabbed pages give an empty sequence, so Assert.All passes for them without
                // checking anything.
                Assert.All((pagina as TabbedPage)?.Children ?? Enumerable.Empty<Page>(), tab => Assert.False(string.IsNullOrEmpty(tab.Title)));
            }
        }

        [Fact]
        public void Sul_telefono_si_apre_il_cruscotto_dei_prodotti_e_ogni_voce_del_menu_apre_la_sua_pagina()
        {
            Ui.Start();
            var shell = Avvia<CruscottoMobilePage>(TargetIdiom.Phone);
            OgniVoce(shell, typeof(AnagraficaPage), typeof(ArriviPage), typeof(DocIngressoPage), typeof(MagazzinoTabbedPage), typeof(PesatePage),
                typeof(DocUscitaPage), typeof(PrimaNotaTabbedPage), typeof(ScadenziarioTabbedPage), typeof(RiepilogoIvaTabbedPage), typeof(ImpostazioniPage), typeof(AboutPage));
        }

        [Fact]
        public void Sul_PC_si_apre_il_cruscotto_del_back_office_e_il_menu_di_ogni_postazione_apre_le_sue_pagine()
        {
            Ui.Start();
            // Starts the stores once for the administrative station; each loop pass below only
            // changes the station and builds a new App.
            StoreTests.Avvia(TipoPostazione.Amministrativa);
            var tutte = new[] { typeof(CruscottoBWPageDetail), typeof(ResourcePage), typeof(AnagraficaBWPage), typeof(CorsiPage), typeof(DocumentiPage),
                typeof(AmministrazionePage), typeof(ImpostazioniPage) };
            // Expected menus per station: Dirigente lacks AmministrazionePage (6 rows), Ufficio
            // also lacks DocumentiPage (5 rows), Amministrativa and Esterna get all 7.
            var menu = new Dictionary<TipoPostazione, Type[]>
            {
                [TipoPostazione.Dirigente] = tutte.Where(t => t != typeof(AmministrazionePage)).ToArray(),
                [TipoPostazione.Amministrativa] = tutte,
                [TipoPostazione.Ufficio] = tutte.Where(t => t != typeof(DocumentiPage) && t != typeof(AmministrazionePage)).ToArray(),
                [TipoPostazione.Esterna] = tutte,
            };
            foreach (var voce in menu)
            {
                // Set before new App() because the back-office menu is built from the current
                // station.
                AppManager.Postazione = voce.Key;
                var app = new App();
                Ui.Until(() => app.MainPage != null);
                OgniVoce(Assert.IsType<CruscottoBWPage>(app.MainPage), voce.Value);
            }
            // Put back the default station for the tests that follow in the collection.
            AppManager.Postazione = TipoPostazione.Amministrativa;
        }

        [Fact]
        public void Il_cruscotto_del_telefono_carica_i_lotti_trova_il_lotto_del_codice_e_apre_gli_archivi()
        {
            Ui.Start();
            var shell = Avvia<CruscottoMobilePage>(TargetIdiom.Phone);
            var cruscotto = Assert.IsType<CruscottoMobilePageDetail>(((NavigationPage)shell.Detail).CurrentPage);
            // The label text is null or different until loading ends, hence the null-conditional
            // and the explicit == true.
            Ui.Until(() => cruscotto.FindByName<Label>("titolo").Text?.StartsWith("Caricamento completato") == true);
            // The barcode is "CRU-" plus the first 6 hex characters of a fresh Guid, so repeated
            // runs against the same store do not collide with earlier lots.
            var lotto = new Lotto { Id = Guid.NewGuid().ToString(), BarCode = "CRU-" + Guid.NewGuid().ToString("N").Substring(0, 6), CodiceArticolo = "KIWI", DescArticolo = "Kiwi", QuantoDisponibile = 30, Colli = 3, DataCreazione = DateTime.Today, Attivo = true };
            MessagingCenter.Send(lotto, "AddLotto");
            Ui.Until(() => AppManager.Magazzino.Items.Any(o => o.Lotto.Id == lotto.Id));

            // Setting the text drives the lookup synchronously; the asserts below read the result
            // with no wait.
            cruscotto.FindByName<Entry>("entry_barcode").Text = lotto.BarCode;
            Assert.Equal(lotto.Id, cruscotto.Item.Lotto.Id);
            Assert.Equal("KIWI - Kiwi", cruscotto.FindByName<Label>("dettaglio0").Text);

            // i colli scritti sul cruscotto si salvano con "Fatto"
            cruscotto.FindByName<Entry>("colli_entry").Text = "2";
            // The "tastone" button stores the package count typed above. The check reads straight
            // from the data store and uses Single, so it also fails if the lot was stored twice.
            cruscotto.FindByName<Button>("tastone").SendClicked();
            Ui.Until(() => Ui.Wait(AppManager.Magazzino.DataStore.GetItemsAsyncDirect(null)).Single(o => o.IdLotto == lotto.Id).Rilevato == 2);

            var righe = cruscotto.FindByName<ListView>("ItemsListView");
            // The "Clienti" row must push ClientiPage onto the dashboard's own navigation stack,
            // not replace the shell's detail.
            righe.TapItem(righe.Items.Cast<Item>().First(o => o.Text == "Clienti"));
            Assert.IsType<ClientiPage>(cruscotto.Navigation.NavigationStack.Last());
        }
    }
}
