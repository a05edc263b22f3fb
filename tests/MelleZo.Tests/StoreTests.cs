/*
 * Integration tests of the app's data stores, driven the way the app drives them: saves and edits
 * go through MessagingCenter messages or the stores' LoadItemsCommand, and results are checked
 * both in the loaded lists and through a direct read of the store. Each test first calls Avvia,
 * which sets AppManager.Postazione, initialises AppManager and blocks until every store found by
 * reflection reports LoadComplete. AppManager's members are static and shared between tests, so
 * any setting a test changes must be put back before it ends.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace MelleZo.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so the timeline tests in the same
    /// "App" collection never touch AppManager's static state at the same time as these.
    /// </summary>
    [Collection("App")]
    public class StoreTests
    {
        /// <summary>
        /// Postazione is assigned before Init(true), and the wait then polls every store in
        /// Archivi.
        /// </summary>
        internal static void Avvia(TipoPostazione postazione)
        {
            AppManager.Postazione = postazione;
            AppManager.Init(true);
            // every store loaded: an item added while its store is still loading would be listed twice
            Ui.Until(() => Archivi.All(p => (bool)p.PropertyType.GetProperty("LoadComplete").GetValue(p.GetValue(null))));
        }

        // the program started as on a PC, as far as the tests need it: App's resources and every store loaded
        internal static App AvviaApp()
        {
            var app = new App();
            // MainPage is waited for before Avvia, so the returned app also has every store loaded
            // for the administrative workstation.
            Ui.Until(() => app.MainPage != null);
            Avvia(TipoPostazione.Amministrativa);
            return app;
        }

        /// <summary>
        /// Every public property of AppManager whose type exposes LoadComplete; Avvia reads them
        /// with GetValue(null), which works only for static properties.
        /// </summary>
        static readonly System.Reflection.PropertyInfo[] Archivi = typeof(AppManager).GetProperties()
            .Where(p => p.PropertyType.GetProperty("LoadComplete") != null).ToArray();

        /// <summary>
        /// Reads the clients from the store directly, not from the Items list, so the test sees
        /// what was saved; returns null when no client has that id.
        /// </summary>
        static Cliente SulServer(string id)
        {
            return Ui.Wait(AppManager.Clienti.DataStore.GetItemsAsyncDirect(null)).FirstOrDefault(o => o.Id == id);
        }

        /// <summary>
        /// The reply handler is subscribed before the send so a reply raised during Send is not
        /// missed, and is removed afterwards so later tests' edits do not set this closure.
        /// </summary>
        static void Modifica(object subscriber, Cliente cliente)
        {
            bool fatto = false;
            MessagingCenter.Subscribe<Cliente>(subscriber, "PostEditCliente", c => fatto = true);
            MessagingCenter.Send(cliente, "EditCliente");
            Ui.Until(() => fatto);
            MessagingCenter.Unsubscribe<Cliente>(subscriber, "PostEditCliente");
        }

        [Fact]
        public void Un_archivio_di_oltre_200_elementi_si_carica_a_pagine_per_intero()
        {
            Ui.Start();
            Avvia(TipoPostazione.Amministrativa);
            var conti = AppManager.Conti;
            // Counting up from the items already loaded brings the store to exactly 230 whatever
            // earlier tests left: with 12 already there, 218 are added.
            for (int i = conti.Items.Count; i < 230; i++)
                Ui.Wait(conti.DataStore.AddItemAsync(new Conto { Text = $"Conto {i:000}" }));

            // The reload must fetch more than 200 items, so LoadComplete is polled instead of
            // assuming loading ended when Execute returned.
            conti.LoadItemsCommand.Execute(null);
            Ui.Until(() => conti.LoadComplete);

            Assert.Equal(230, conti.Items.Count);
            // PercentualeLoaded is the loaded fraction, so 1 means the whole store.
            Assert.Equal(1, conti.PercentualeLoaded);
        }

        [Fact]
        public void La_lettura_diretta_filtrata_restituisce_solo_i_documenti_corrispondenti()
        {
            Ui.Start();
            Avvia(TipoPostazione.Amministrativa);
            // A fresh id keeps documents from earlier runs out of the filter by client.
            var rossi = new Cliente { Id = Guid.NewGuid().ToString(), Nome = "Rossi" };
            var ddt = new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Data = new DateTime(2025, 3, 1), Cliente = rossi };
            var differita = new DocumentoUscita { Causale = CausaleDocumentoUscita.FatturaDifferita, Data = new DateTime(2025, 3, 2), Cliente = rossi };
            var altroCliente = new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Data = new DateTime(2025, 3, 3), Cliente = new Cliente { Id = "altro", Nome = "Verdi" } };
            var fuoriPeriodo = new DocumentoUscita { Causale = CausaleDocumentoUscita.DDT, Data = new DateTime(2025, 4, 1), Cliente = rossi };
            // Only the DDT meets every condition: the deferred invoice fails the Causale clause,
            // the third has another client id, and the April date falls outside 1–31 March.
            var documenti = new[] { ddt, differita, altroCliente, fuoriPeriodo };
            foreach (var doc in documenti)
                MessagingCenter.Send(doc, "AddDocUscita");
            // A NumCode above zero marks each document as saved and numbered.
            Ui.Until(() => documenti.All(o => o.NumCode > 0));

            // The last argument holds extra conditions as text; the enum is interpolated as its
            // member name.
            var trovati = Ui.Wait(AppManager.DDTUscita.GetDirectList(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31), rossi.Id, new[] { $"Causale <> '{CausaleDocumentoUscita.FatturaDifferita}'" }));

            Assert.Equal(new[] { ddt.Id }, trovati.Select(o => o.Id));
        }

        [Fact]
        public void Una_postazione_non_amministrativa_non_modifica_gli_archiviati_e_non_elimina()
        {
            Ui.Start();
            Avvia(TipoPostazione.Amministrativa);
            var cliente = new Cliente { Nome = "Storico" };
            MessagingCenter.Send(cliente, "AddCliente");
            Ui.Until(() => cliente.NumCode > 0);
            var archivia = AppManager.Clienti.Duplica(cliente);
            archivia.Archivied = "2025";
            Modifica(this, archivia);

            // The workstation becomes non-administrative, and the reload runs without
            // CaricaArchiviati.
            AppManager.Postazione = TipoPostazione.Ufficio;
            AppManager.Clienti.LoadItemsCommand.Execute(null);
            Ui.Until(() => AppManager.Clienti.LoadComplete);
            // archived items are loaded only when the setting asks for them
            Assert.Null(AppManager.Clienti.GetItem(cliente.Id));
            // CaricaArchiviati is static, so the finally block turns it off again even when an
            // assertion fails, keeping archived items out of later tests' loads.
            AppManager.CaricaArchiviati = true;
            try
            {
                AppManager.Clienti.LoadItemsCommand.Execute(null);
                Ui.Until(() => AppManager.Clienti.LoadComplete);
                var modifica = AppManager.Clienti.Duplica(AppManager.Clienti.GetItem(cliente.Id));
                Assert.Equal("2025", modifica.Archivied);
                modifica.Nome = "Cambiato";
                Exception errore = null;
                MessagingCenter.Subscribe<Exception>(this, "Error", e => errore = e);
                MessagingCenter.Send(modifica, "EditCliente");
                Ui.Until(() => errore != null);
                MessagingCenter.Unsubscribe<Exception>(this, "Error");

                Assert.IsType<ArgumentException>(errore);
                Assert.Equal("Storico", SulServer(cliente.Id).Nome);

                // errore must be cleared, or the wait below would end at once on the edit's
                // exception.
                errore = null;
                MessagingCenter.Subscribe<Exception>(this, "Error", e => errore = e);
                MessagingCenter.Send(modifica, "DeleteCliente");
                Ui.Until(() => errore != null);
                MessagingCenter.Unsubscribe<Exception>(this, "Error");
                Assert.IsType<InvalidOperationException>(errore);
                Assert.NotNull(SulServer(cliente.Id));
            }
            finally
            {
                AppManager.CaricaArchiviati = false;
            }
        }
    }
}
