/*
 * Lists outgoing documents from the pro-forma view model and lets the user search, open
 * duplicates, delete, print, add and export them. The list source depends on the constructor: the
 * causale constructor binds one bucket of ItemsFiltered, optionally narrowed to service documents,
 * while the other two leave _causale at its default enum value. OnAppearing reruns the search
 * handler, which either restores the unfiltered source or calls Filter, so the list is rebuilt on
 * every return to the page. Export writes whatever the list currently shows as semicolon-separated
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocUscitaBWPage : ContentPage
    {
        /// <summary>
        /// Taken from AppManager.FattureProForma; only the first two constructors also make it the
        /// BindingContext.
        /// </summary>
        private ProFormaViewModel viewModel;
        /// <summary>
        /// When true, tapping a row hands the document back to the caller instead of opening an
        /// editor.
        /// </summary>
        private bool _selection;
        /// <summary>
        /// Used as an index into viewModel.ItemsFiltered; Tutti means the whole Items collection is
        /// listed instead.
        /// </summary>
        private CausaleDocumentoUscita _causale;
        /// <summary>
        /// Only consulted when _causale is not Tutti; it restricts the list to documents whose
        /// IsServizio is true.
        /// </summary>
        private bool _isservizio;

        public DocUscitaBWPage()
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.FattureProForma;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = false;
        }

        public DocUscitaBWPage (bool selection = false)
        {
            InitializeComponent();
            BindingContext = viewModel = AppManager.FattureProForma;
            Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }

        public DocUscitaBWPage(CausaleDocumentoUscita causale, bool IsServizio = false)
        {
            InitializeComponent();
            viewModel = AppManager.FattureProForma;
            // Here the title comes from the enum name, not from the view model, and BindingContext
            // is left unset.
            Title = causale.ToString().SplitCamelCase();
            _causale = causale;
            _isservizio = IsServizio;
            // The int cast relies on the enum value matching the position of its bucket in
            // ItemsFiltered.
            if (IsServizio)
                ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio == true);
            else
                ItemsListView.ItemsSource = viewModel.ItemsFiltered[(int)_causale];
            this.AddCommonToolbar();
            _selection = false;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as DocumentoUscita;
            if (item == null)
                return;
            // In selection mode the document is broadcast under "SelectDocUscita" and the page is
            // popped, so the caller receives it.
            if (_selection)
            {
                MessagingCenter.Send(item, "SelectDocUscita");
                await Navigation.PopAsync();
                return;
            }

            // The editor gets the result of DDTUscita.Duplica(item) rather than item itself.
            await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(AppManager.DDTUscita.Duplica(item)));

            // Manually deselect item
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Passing nulls works because the handler reads only searchbar1.Text.
            SearchBar_TextChanged(null, null);
        }

        private void Filter()
        {
            // Only reached when the text is non-empty, so ToLower never runs on null; lowercasing
            // both sides makes matching case-insensitive.
            string fi = searchbar1.Text.ToLower();
            if (_causale != CausaleDocumentoUscita.Tutti)
            {
                if (_isservizio)
                {
                    // A document matches if the term appears in Text, the SegnalatoDa name or
                    // Description; null fields count as empty strings, e.g. "ros" matches a
                    // Description of "Rossi".
                    var result = viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio == true && ((((o.Text ?? "").ToLower().Contains(fi) || (o.SegnalatoDa?.Nome ?? "").ToLower().Contains(fi)) || (o.Description ?? "").ToLower().Contains(fi))));
                    ItemsListView.ItemsSource = result;
                }
                else
                {
                    var result = viewModel.ItemsFiltered[(int)_causale].Where(o => (((o.Text ?? "").ToLower().Contains(fi) || (o.SegnalatoDa?.Nome ?? "").ToLower().Contains(fi)) || (o.Description ?? "").ToLower().Contains(fi)));
                    ItemsListView.ItemsSource = result;
                }
            }
            else
            {
                // With Tutti the search runs over viewModel.Items instead of a causale bucket, and
                // the IsServizio restriction does not apply.
                var docs = viewModel.Items.Where(o => (((o.Text ?? "").ToLower().Contains(fi) || (o.SegnalatoDa?.Nome ?? "").ToLower().Contains(fi)) || (o.Description ?? "").ToLower().Contains(fi)));
                ItemsListView.ItemsSource = docs;
            }
        }


        /// <summary>
        /// Row button: same duplicate-and-open path as a tap, but it ignores selection mode.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var doc = button.BindingContext as DocumentoUscita;
            if (doc == null)
                return;
            await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(AppManager.DDTUscita.Duplica(doc)));

            // Manually deselect item
            ItemsListView.SelectedItem = null;
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            var button = sender as Button;
            var doc = button.BindingContext as DocumentoUscita;
            if (doc == null)
                return;
            // The document is removed only after the user confirms the alert.
            var confirm = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
            if (confirm)
                viewModel.EliminaDocumento(doc);
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // One handler serves three toolbar items, told apart by comparing the sender with each
            // named item.
            if (aggiorna == sender)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            if (aggiungi == sender)
            {
                // When the page shows all causali, a new document starts as a DDT.
                if (_causale != CausaleDocumentoUscita.Tutti)
                    await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(_causale));
                else
                    await Navigation.PushAsync(new NewDocUscitaBWTabbedPage(CausaleDocumentoUscita.DDT));
            }
            if (exporta == sender)
            {
                var results = new StringBuilder();
                results.Append("Documento;Cliente;Ente collaboratore;Codice Fiscale;Partita IVA;Data;Numero;Imponibile;IVA;Totale;Pagato;Il;Assegno;Importo;\r\n");
                // Exports exactly the current ItemsSource, so an active search also limits the
                // export.
                var lista = ItemsListView.ItemsSource as IEnumerable<DocumentoUscita>;
                foreach (var doc in lista)
                {
                    // Every causale other than NotaCredito is labelled as an invoice.
                    if (doc.Causale == CausaleDocumentoUscita.NotaCredito)
                    {
                        results.Append(string.Format("Nota credito;"));
                    }
                    else
                    {
                        results.Append(string.Format("Fattura;"));
                    }
                    results.Append(string.Format("{0};", doc.Cliente.Nome));
                    // An empty value still appends a lone ";" so later columns stay aligned;
                    // non-empty values are wrapped in single quotes.
                    if (!string.IsNullOrEmpty(doc.SegnalatoDa?.Nome))
                        results.Append(string.Format("'{0}';", doc.SegnalatoDa?.Nome));
                    else
                        results.Append(";");
                    if (!string.IsNullOrEmpty(doc.Cliente.CodiceFiscale))
                        results.Append(string.Format("'{0}';", doc.Cliente.CodiceFiscale));
                    else
                        results.Append(";");
                    if (!string.IsNullOrEmpty(doc.Cliente.PartitaIVA))
                        results.Append(string.Format("'{0}';", doc.Cliente.PartitaIVA));
                    else
                        results.Append(";");

                    results.Append(string.Format("{0};'{1}';{2};{3};{4};", doc.Data.ToShortDateString(), doc.NumeroDocumento, doc.Imponibile, doc.IVA, doc.Totale));

                    // Payments are linked by matching their IdDocumento to NumeroDocumento; only
                    // the first match fills the four payment columns, and a document with none
                    // leaves them absent from its row.
                    var pagamenti = AppManager.Pagamenti.Items.Where(o => o.Documenti.FirstOrDefault(a => a.IdDocumento == doc.NumeroDocumento) != null).ToList();
                    if (pagamenti.Count > 0)
                    {
                        results.Append(string.Format("{0};{1};{2};{3};", pagamenti[0].Metodo, pagamenti[0].Data.ToShortDateString(), pagamenti[0].NumeroAssegno, pagamenti[0].Importo));
                    }
                    results.Append("\r\n");
                }
                // Accented vowels are replaced with plain ones across the whole text, header
                // included.
                results = results.Replace('à', 'a');
                results = results.Replace('è', 'e');
                results = results.Replace('é', 'e');
                results = results.Replace('ò', 'o');
                results = results.Replace('ù', 'u');
                results = results.Replace('û', 'u');

                // The platform implementation of IFileExporter is resolved through
                // DependencyService.
                await DependencyService.Get<IFileExporter>().ExportCSVAsync(results);
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search restores the unfiltered source for the page's mode, matching what
            // the constructors set.
            if (String.IsNullOrEmpty(searchbar1.Text))
            {
                if (_causale != CausaleDocumentoUscita.Tutti)
                    ItemsListView.ItemsSource = _isservizio ? viewModel.ItemsFiltered[(int)_causale].Where(o => o.IsServizio == true) : viewModel.ItemsFiltered[(int)_causale];
                else
                    ItemsListView.ItemsSource = viewModel.Items;
            }
            else
            {
                Filter();
            }
        }

        async void Button_Clicked_2(object sender, EventArgs e)
        {
            var button = sender as Button;
            var doc = button.BindingContext as DocumentoUscita;
            if (doc == null)
                return;

            var cliente = doc.Cliente;
            Contatto contatto = null;
            // The client's first contact, or null when it has none, is passed to the print service
            // together with this page.
            if (cliente.Contatti.Count > 0)
                contatto = cliente.Contatti[0];

            await DependencyService.Get<IStampa>().Stampa(doc, contatto, this);
        }

    }
}
