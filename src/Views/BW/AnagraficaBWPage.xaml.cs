/*
 * Shows a fixed menu of registry lists and opens the page that matches the row the user taps. The
 * constructor fills a list of LoadingItem entries, each with a string Id, and binds it to
 * ItemsListView. When the selection changes, OnItemSelected reads the chosen entry's Id, pushes
 * the matching page onto the navigation stack and then clears the selection. The Id strings are
 * the only link between the menu entries and the navigation targets, so the two must stay in step.
 */
using System;
using MelleZo.Util;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnagraficaBWPage : ContentPage
    {
        /// <summary>
        /// Filled once in the constructor and then bound; a plain List raises no change
        /// notifications, so entries added after binding would not show up.
        /// </summary>
        List<LoadingItem> _anagrafiche = new List<LoadingItem>();
        public AnagraficaBWPage()
        {
            InitializeComponent();

            // Entries appear in the order they are added, not in Id order; the Id string is the
            // key OnItemSelected matches, for example "7" opens ClientiBWPage.
            _anagrafiche.Add(new LoadingItem(AppManager.Clienti, false) { Text = "Clienti", Id = "7", Description = "Elenco dei clienti" });
            _anagrafiche.Add(new LoadingItem(AppManager.Enti, false) { Text = "Enti di collaborazione", Id = "15", Description = "Elenco degli Enti di collaborazione" });
            _anagrafiche.Add(new LoadingItem(AppManager.Fornitori, false) { Text = "Fornitori", Id = "1", Description = "Elenco dei fornitori" });
            _anagrafiche.Add(new LoadingItem(AppManager.Corsi, false) { Text = "Corsisti", Id = "13", Description = "Elenco dei corsisti" });
            _anagrafiche.Add(new LoadingItem(AppManager.AVisita, false) { Text = "Soggetti a Visita Medica", Id = "14", Description = "Elenco dei soggetti a visita medica" });
            _anagrafiche.Add(new LoadingItem(AppManager.Collaboratori, false) { Text = "Collaboratori", Id = "10", Description = "Elenco dei partner interni" });
            _anagrafiche.Add(new LoadingItem(AppManager.Partners, false) { Text = "Partner Esterni", Id = "11", Description = "Elenco dei partner esterni" });
            _anagrafiche.Add(new LoadingItem(AppManager.Servizi, false) { Text = "Servizi", Id = "9", Description = "Elenco dei servizi" });
            _anagrafiche.Add(new LoadingItem(AppManager.Corsi, false) { Text = "Corsi", Id = "12", Description = "Elenco dei corsi" });
            _anagrafiche.Add(new LoadingItem(AppManager.Conti, false) { Text = "Conti", Id = "4", Description = "Elenco dei conti" });
            _anagrafiche.Add(new LoadingItem(AppManager.CodiciIVA, false) { Text = "Codici IVA", Id = "5", Description = "Elenco dei codici IVA" });

            // Bound only after every entry is added, so the view receives the complete menu.
            ItemsListView.ItemsSource = _anagrafiche;
        }

        /// <summary>
        /// An async void event handler, so an exception from a navigation call is not returned to
        /// any caller.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Anything that is not an Item, including null, fails the cast and is ignored.
            var item = args.SelectedItem as Item;
            if (item != null)
            {
                // To add a menu entry, give it a new Id above and add a matching branch here; an
                // Id with no branch pushes no page but still clears the selection.
                if (item.Id == "1")
                    await Navigation.PushAsync(new FornitoriBWPage(false));
                else if (item.Id == "2")
                    await Navigation.PushAsync(new ProdottiPage(false));
                else if (item.Id == "3")
                    await Navigation.PushAsync(new ImballiPage(false));
                else if (item.Id == "4")
                    await Navigation.PushAsync(new ContiPage(false));
                else if (item.Id == "5")
                    await Navigation.PushAsync(new CodIVAPage(false));
                else if (item.Id == "6")
                    await Navigation.PushAsync(new TerminiPagamentoPage(false));
                else if (item.Id == "7")
                    await Navigation.PushAsync(new ClientiBWPage(false));
                else if (item.Id == "8")
                    await Navigation.PushAsync(new VettoriPage(false));
                else if (item.Id == "9")
                    await Navigation.PushAsync(new ServiziPage(false));
                else if (item.Id == "10")
                    await Navigation.PushAsync(new CollaboratoriBWPage(false));
                else if (item.Id == "11")
                    await Navigation.PushAsync(new PartnersPage(false));
                else if (item.Id == "12")
                    await Navigation.PushAsync(new CorsiPage(false));
                else if (item.Id == "13")
                    await Navigation.PushAsync(new Views.GARVEVEX.CorsistiPage(false, null));
                else if (item.Id == "14")
                    await Navigation.PushAsync(new Views.GARVEVEX.AVisitaPage(false));
                else if (item.Id == "15")
                    await Navigation.PushAsync(new Views.GARVEVEX.EntiPage(false));


                // Clearing the selection lets the same row be tapped again. The handler runs again
                // with a null selection, which the check above ignores.
                ItemsListView.SelectedItem = null;
            }
        }
    }
}
