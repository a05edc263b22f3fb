/*
 * Shows quotes (PreventivoServizi) from the shared AppManager.Preventivi view model, filters them
 * by search text, and lets the user open a duplicate for editing, delete one, print one, or export
 * the visible rows as semicolon-separated CSV. In selection mode, tapping a row sends that quote
 * over MessagingCenter under "SelectPreventivo" and closes the page. SearchBar_TextChanged
 * rebuilds the list's ItemsSource on every appearance and text change. The export reads whatever
 * that source currently holds.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreventiviPage : ContentPage
    {
        PreventiviViewModel viewModel;
        /// <summary>
        /// When true, tapping a row returns the quote to a subscriber instead of opening it for
        /// editing.
        /// </summary>
        bool _selection;
        bool _isservizio;
        public PreventiviPage()
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Preventivi;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = false;
        }
        /// <summary>
        /// Does the same setup as the parameterless constructor, but also sets selection mode. A
        /// call with no argument resolves to the parameterless overload.
        /// </summary>
        public PreventiviPage(bool selection=false)
        {
            InitializeComponent();

            BindingContext = viewModel = AppManager.Preventivi;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as PreventivoServizi;
            if (item != null)
            {
                if (_selection)
                {
                    // The page is popped right after sending, so the row selection is not cleared
                    // here.
                    MessagingCenter.Send<PreventivoServizi>(item as PreventivoServizi, "SelectPreventivo");
                    await Navigation.PopAsync();
                    return;
                }
                // Editing opens the object returned by Duplica(item), not the listed item itself.
                await Navigation.PushAsync(new NewPreventivoTabbedPage(AppManager.Preventivi.Duplica(item)));

                // Clearing the selection lets the same row be tapped again, since ItemSelected
                // does not fire when the selected item is unchanged.
                ItemsListView.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only on a first, unfinished, idle visit, so returning to the page does not
            // trigger a reload each time.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);

            // Passing nulls reapplies the current search text, so items loaded or deleted
            // meanwhile show up.
            SearchBar_TextChanged(null, null);
        }
        void Filter()
        {
            // Filter runs only with non-empty text. The match is a case-insensitive substring test
            // on Titolo1 or Description, with null treated as empty: "ross" matches a Titolo1 of
            // "Mario Rossi".
            var fi = searchbar1.Text.ToLower();
            var newitems = viewModel.Items.Where(o => (o.Titolo1 ?? "").ToLower().Contains(fi) || (o.Description ?? "").ToLower().Contains(fi) );
            ItemsListView.ItemsSource = newitems;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var item = btn.BindingContext as PreventivoServizi;
            if (item != null)
            {
                await Navigation.PushAsync(new NewPreventivoTabbedPage(AppManager.Preventivi.Duplica(item)));

                ItemsListView.SelectedItem = null;
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var item = btn.BindingContext as PreventivoServizi;

            if (item != null)
            {
                // The quote is deleted only if "Elimina" is chosen.
                var answer = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");

                if (answer)
                {
                    AppManager.Preventivi.EliminaDocumento(item);
                }
            }
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == aggiorna)
            {
                viewModel.LoadItemsCommand.Execute(null);
                return;
            }
            if (sender == aggiungi)
            {
                await Navigation.PushAsync(new NewPreventivoTabbedPage());
                return;
            }
            if (sender == exporta)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Documento;Cliente;Ente collaboratore;Codice Fiscale;Partita IVA;Data;Numero;Imponibile;IVA;Totale;\r\n");
                // Exports the filtered rows shown, not all of viewModel.Items.
                var items = this.ItemsListView.ItemsSource as IEnumerable<PreventivoServizi>;
                foreach (var item in items)
                {
                    sb.Append($"Preventivo;");
                    sb.Append($"{item.Cliente.Nome};");
                    // A value gets a leading apostrophe so spreadsheets keep it as text. An empty
                    // value still writes a separator so the columns stay aligned with the header.
                    if (!string.IsNullOrEmpty(item.SegnalatoDa?.Nome))
                        sb.Append($"'{item.SegnalatoDa?.Nome}';");
                    else
                        sb.Append($";");

                    if (!string.IsNullOrEmpty(item.Cliente.CodiceFiscale))
                        sb.Append($"'{item.Cliente.CodiceFiscale}';");
                    else
                        sb.Append($";");
                    if (!string.IsNullOrEmpty(item.Cliente.PartitaIVA))
                        sb.Append($"'{item.Cliente.PartitaIVA}';");
                    else
                        sb.Append($";");
                    // The date uses the current culture's short date format.
                    sb.Append($"{item.Data.ToShortDateString()};'{item.NumeroDocumento}';{item.Imponibile};{item.IVA};{item.Totale};");
                    sb.Append("\r\n"); // New line
                }
                // Accented vowels are replaced throughout the text, header included, with plain
                // letters.
                sb = sb.Replace('à', 'a');
                sb = sb.Replace('è', 'e');
                sb = sb.Replace('é', 'e');
                sb = sb.Replace('ò', 'o');
                sb = sb.Replace('ù', 'u');
                sb = sb.Replace('û', 'u');


                await DependencyService.Get<Services.IFileExporter>().ExportCSVAsync(sb);
                return;
            }
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nulling the source first makes reassigning the same collection still refresh the
            // list.
            ItemsListView.ItemsSource = null;
            if (string.IsNullOrEmpty(this.searchbar1.Text))
            {
                ItemsListView.ItemsSource = viewModel.Items;
                return;
            }
            else
            {
                Filter();
            }
        }

        async void Button_Clicked_2(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var item = btn.BindingContext as PreventivoServizi;
            if (item != null)
            {
                Contatto contatto = null;
                // Printing receives the customer's first contact, or null when there is none.
                if (item.Cliente.Contatti.Count > 0) contatto = item.Cliente.Contatti[0];
                await DependencyService.Get<MelleZo.Services.IStampa>().Stampa(item, contatto, this);
            }
        }
    }
}
