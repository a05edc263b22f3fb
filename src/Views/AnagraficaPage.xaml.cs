/*
 * Shows a list of eight master-data entries and, when one is tapped, pushes the page matching its
 * Id string onto the navigation stack. The page then clears the list selection. Each entry pairs a
 * value from AppManager with a title, an Id and a description.
 */
using System;
using System.Collections.Generic;
using MelleZo.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnagraficaPage : ContentPage
    {
        List<LoadingItem> _anagrafiche;

        public AnagraficaPage()
        {
            InitializeComponent();

            // Row order sets display order and is independent of Id: the first row, "Clienti",
            // carries Id "7", and tapping it opens ClientiPage.
            _anagrafiche = new List<LoadingItem>
            {
                new LoadingItem(AppManager.Clienti, false) { Text = "Clienti", Id = "7", Description="Elenco dei clienti" },
                new LoadingItem(AppManager.Fornitori, false) { Text = "Fornitori", Id = "1", Description="Elenco dei fornitori" },
                new LoadingItem(AppManager.Vettori,false) {Text = "Vettori", Id="8", Description="Elenco dei vettori" },
                new LoadingItem(AppManager.Prodotti, false) { Text = "Articoli", Id = "2", Description="Elenco degli articoli" },
                new LoadingItem(AppManager.Imballi, false) { Text = "Imballaggi", Id = "3", Description="Elenco degli imballaggi" },
                new LoadingItem(AppManager.Conti, false) { Text = "Conti", Id = "4", Description="Elenco dei contio" },
                new LoadingItem(AppManager.CodiciIVA, false) { Text = "Codici IVA", Id = "5", Description="Elenco dei codici IVA" },
                new LoadingItem(AppManager.TerminiPagamento, false) { Text = "Termini di Pagamento", Id = "6", Description="Elenco dei termini di pagamento ammissibili" }
            };

            ItemsListView.ItemsSource = _anagrafiche;
        }

        /// <summary>
        /// Because the handler is async void, clearing the selection waits until the awaited push
        /// has completed.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Item;
            // Returns when the selection is cleared or the selected object is not an Item, which
            // also covers the null-selection event raised by the reset at the end of this method.
            if (item == null)
                return;

            // An Id matching no branch pushes nothing, but the selection is still cleared.
            if (item.Id == "1")
                await Navigation.PushAsync(new FornitoriPage(false));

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
                await Navigation.PushAsync(new ClientiPage(false));
            
            else if (item.Id == "8")
                await Navigation.PushAsync(new VettoriPage(false));

            // Clearing the selection lets the same row be tapped again to raise a new selection.
            ItemsListView.SelectedItem = null;
        }
    }
}
