/*
 * Builds the printable pages for one item and then opens this page to show them. Stampa picks a
 * branch from the item's Text or its exact runtime type. It fills the shared _elementsstoPrint
 * list with one Grid per page, and as a side effect sets the instance fields _nomedoc, _numcopie,
 * docnum, landscape and _destinatario. Layout blocks come from static PageToPrint builders. For
 * documents with line items, each page is measured against a fixed page size, and a new page
 * starts once the rows grid outgrows the space left after header and totals. Ricevuta documents
 * are built twice through a recursive call and paired side by side, and errors are posted through
 * MessagingCenter instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using MelleZo.UWP;
using MelleZo.UWP.Print;
using Color = Windows.UI.Color;
using Size = Windows.Foundation.Size;

[assembly: Xamarin.Forms.Dependency(typeof(StampaPage))]
namespace MelleZo.UWP
{
    public partial class StampaPage : Xamarin.Forms.ContentPage, IStampa
    {
        #region Public

        /// <summary>
        /// Every exit path returns true, including the early skips and the catch path, so the
        /// result never tells the caller whether pages were built or shown. The type branches
        /// compare GetType() with typeof, so a subclass of one of these document types matches none
        /// of them. Such an item goes straight to navigation with an empty page list. parent is
        /// only dereferenced at the final PushAsync.
        /// </summary>
        public async Task<bool> Stampa(Item item, Destinatario destinatario = null, Xamarin.Forms.Page parent = null)
        {
            // Per-call state is reset first. The recursive Ricevuta call runs this same block, so
            // landscape is switched back to false here and only set to true after the pairing
            // further down.
            landscape = false;
            primavolta = false;
            // The logo stack is shown and the etichetta stack hidden for every item; no branch
            // below changes their visibility again.
            stacklogo.IsVisible = true;
            stacketichetta.IsVisible = false;
            // _destinatario holds the same reference as the argument. The email and Cellulare
            // assignments in the branches below therefore change the caller's Destinatario object.
            _destinatario = destinatario;
            _nomedoc = null;

            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Enter Stampa");

                // Pages from any earlier call are dropped. Each entry added below is one printed
                // page, and the page labels are derived from the list's count at the moment each
                // page is closed.
                _elementsstoPrint.Clear();

                bool ricevuta = false;

                // The HTML test comes before any type test, so an item whose Text is "HTML" always
                // prints its Description as markup, whatever its type. It yields exactly one page.
                if (item.Text == "HTML")
                {
                    var g = new Grid();
                    g.Padding = new Thickness(30, 30, 30, 40);
                    g.RowSpacing = 8;

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    var w = new WebView();
                    w.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Stretch;
                    w.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Stretch;
                    var html = item.Description;

                    // NavigateToString renders the Description string as markup. The WebView
                    // stretches over the single star row and column, filling the padded page.
                    w.NavigateToString(html);

                    Grid.SetColumn(w, 0);
                    Grid.SetRow(w, 0);
                    g.Children.Add(w);

                    // The timbro image is resolved against the BaseUri of a fresh PageToPrint
                    // instance. It is placed in the same cell as the WebView, aligned Top and
                    // Right with MaxHeight 100. Because it is added after the WebView, it is drawn
                    // over the web content in the top-right corner.
                    var timbro = new BitmapImage(new Uri(new PageToPrint().BaseUri, "timbro.jpg"));

                    var img = new Windows.UI.Xaml.Controls.Image();
                    img.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Top;
                    img.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Right;
                    img.Source = timbro;
                    img.Margin = new Windows.UI.Xaml.Thickness(0, 0, 0, 0);
                    img.MaxHeight = 100;
                    Grid.SetRow(img, 0);
                    Grid.SetColumn(img, 0);
                    g.Children.Add(img);

                    _elementsstoPrint.Add(g);

                    g = null;
                    w = null;
                    timbro = null;
                    img = null;
                }
                else if (item.GetType() == typeof(DocumentoUscita))
                {
                    var da = item as DocumentoUscita;
                    if (da == null)
                    {
                        return await Task.FromResult(true);
                    }

                    // Contact data from the document's Cliente overrides the recipient. A
                    // non-empty Email replaces EmailPersonale, while Cellulare is always
                    // overwritten: with the Pec when present, otherwise with an empty string.
                    // Cliente is dereferenced here, so a null Cliente raises an exception that
                    // ends in the catch block.
                    if (_destinatario != null)
                    {
                        if (!String.IsNullOrEmpty(da.Cliente.Email))
                            _destinatario.EmailPersonale = da.Cliente.Email;

                        if (!String.IsNullOrEmpty(da.Cliente.Pec))
                            _destinatario.Cellulare = da.Cliente.Pec;
                        else
                            _destinatario.Cellulare = "";
                    }
                    // _nomedoc joins the causale name passed through SplitCamelCase, the date
                    // parts and Numero. Month and day are interpolated as plain integers, so month
                    // 3 and day 5 give "-3-5." with no zero padding, followed by the number and
                    // ".pdf".
                    _nomedoc = $"{da.Causale.ToString().SplitCamelCase()}-{da.Data.Year}-{da.Data.Month}-{da.Data.Day}.{da.Numero}.pdf";

                    // For the ESPORTAPDF recipient, docnum takes the document number. The method
                    // returns early, without building pages or navigating, when a file named after
                    // that number already exists in the app's local folder; Numero 12 looks for
                    // "12.pdf". Any other recipient resets docnum to 0.
                    if (destinatario != null && destinatario.Nome == "ESPORTAPDF")
                    {
                        docnum = da.Numero;
                        var localFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
                        var item1 = await localFolder.TryGetItemAsync($"{docnum}.pdf");
                        if (item1 != null)
                        {
                            item1 = null;
                            return await Task.FromResult(true);
                        }
                        localFolder = null;
                    }
                    else
                        docnum = 0;

                    // A negative Totale shows an alert and stops before any layout is built. A
                    // total of exactly zero is still printed.
                    if (da.Totale < 0)
                    {
                        await DisplayAlert("Stampa", "Impossibile stampare il documento. Controllare l'importo totale!", "Ok");
                        return await Task.FromResult(true);
                    }

                    // Ricevuta, FatturaDifferita and CLD set one copy in _numcopie; every other
                    // causale sets two.
                    if (da.Causale == CausaleDocumentoUscita.Ricevuta || da.Causale == CausaleDocumentoUscita.FatturaDifferita || da.Causale == CausaleDocumentoUscita.CLD)
                        _numcopie = 1;
                    else
                        _numcopie = 2;

                    // These brushes are shared by every page of this document. bianco and
                    // azzurrochiaro are the two alternating row backgrounds passed to AddServizio.
                    var bordeaux = new SolidColorBrush(Color.FromArgb(255, 22, 68, 153));
                    var azzurrochiaro = new SolidColorBrush(Color.FromArgb(50, 249, 168, 21));
                    var bianco = new SolidColorBrush(Colors.White);

                    // The document's Fornitore is replaced with the AZIENDA setting before
                    // anything is drawn, so the printed issuer comes from settings. The assignment
                    // remains on the document object after the method returns.
                    da.Fornitore = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");

                    var g = new Grid();

                    g.Padding = new Thickness(30, 30, 30, 40);
                    g.RowSpacing = 8;

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                    // _index is the next free row in the page grid g. Every block added below
                    // takes that row and advances it, and _index is reset to 0 whenever a new page
                    // grid is started.
                    var _index = 0;

                    // pd copies the fields the shared builders need. It is built after the
                    // Fornitore assignment above, so it carries the settings value rather than the
                    // document's original one.
                    var pd = new PreventivoServizi
                    {
                        Cliente = da.Cliente,
                        Fornitore = da.Fornitore,
                        Servizi = da.Servizi,
                        Note = da.Note,
                        Data = da.Data,
                        Numero = da.Numero,
                        SuffissoNumero = da.SuffissoNumero,
                        Sconto = da.Sconto,
                        CostiAccessori = da.CostiAccessori,
                        Acconto = da.Acconto,
                        IsServizio = da.IsServizio
                    };

                    // tipo is the title passed to the preventivi header. The "elettronica" note
                    // takes priority over the causale and gives "FATTURA". Otherwise Fattura and
                    // FatturaDifferita give "FATTURA PRO FORMA", and the two nota causali their
                    // own pro forma titles. Any other causale leaves tipo null, which only reaches
                    // the header built for causali other than Ricevuta and CLD.
                    string tipo = null;
                    if (destinatario?.Note == "elettronica")
                    {
                        tipo = "Fattura".ToUpper();
                    }
                    else if (da.Causale == CausaleDocumentoUscita.Fattura || da.Causale == CausaleDocumentoUscita.FatturaDifferita)
                    {
                        tipo = "Fattura Pro Forma".ToUpper();
                    }
                    else if (da.Causale == CausaleDocumentoUscita.NotaCredito)
                    {
                        tipo = "Nota Credito Pro Forma".ToUpper();
                    }
                    else if (da.Causale == CausaleDocumentoUscita.NotaDebito)
                    {
                        tipo = "Nota Debito Pro Forma".ToUpper();
                    }

                    // There are three header layouts. Ricevuta gets a single intestazione built
                    // from the document and sets ricevuta for the row builders. CLD gets no header
                    // rows at all. Every other causale gets the intestazione from pd, the
                    // preventivi header with tipo and 20 units of top padding, and the
                    // sottointestazione.
                    if (da.Causale == CausaleDocumentoUscita.Ricevuta)
                    {
                        ricevuta = true;
                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        var intestazione = PageToPrint.GetIntestazione(da, bordeaux);
                        g.Children.Add(intestazione);
                        Grid.SetColumn(intestazione, 0);
                        Grid.SetRow(intestazione, _index++);
                        intestazione = null;
                    }
                    else if (da.Causale != CausaleDocumentoUscita.CLD)
                    {
                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        var intestazione = PageToPrint.GetIntestazione(pd, bordeaux);
                        g.Children.Add(intestazione);
                        Grid.SetColumn(intestazione, 0);
                        Grid.SetRow(intestazione, _index++);

                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        var intestazionepreventivi = PageToPrint.GetIntestazionePreventivi(pd, bordeaux, tipo);
                        intestazionepreventivi.Padding = new Thickness(0, 20, 0, 0);
                        g.Children.Add(intestazionepreventivi);
                        Grid.SetColumn(intestazionepreventivi, 0);
                        Grid.SetRow(intestazionepreventivi, _index++);

                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        var sottointestazione = PageToPrint.GetSottointestazione(da, bordeaux);
                        g.Children.Add(sottointestazione);
                        Grid.SetColumn(sottointestazione, 0);
                        Grid.SetRow(sottointestazione, _index++);

                        intestazione = null;
                        intestazionepreventivi = null;
                        sottointestazione = null;
                    }

                    // This size is used only for measuring. A Ricevuta is measured against the
                    // smaller 528 by 760 size; its pages are later paired two per entry in a
                    // two-column grid.
                    var pageSize = new Size(760, 1056);

                    if (da.Causale == CausaleDocumentoUscita.Ricevuta)
                        pageSize = new Size(528, 760);


                    // Row space is the page height minus the measured header, minus the measured
                    // totals, minus a further 30. With a 1056 height, a header measuring 300 and
                    // totals measuring 200, the rows grid may grow to 1056 - 300 - 200 - 30 = 526
                    // before a break.
                    g.Measure(pageSize);
                    var _availableheight = pageSize.Height - g.DesiredSize.Height;

                    // The totals block is measured now but only placed on the last page. The final
                    // argument selects the "elettronica" variant from the recipient's Note, and a
                    // null recipient gives false.
                    var totali = PageToPrint.GetTotaliPF(pd, bordeaux, azzurrochiaro, destinatario?.Note == "elettronica");

                    totali.Measure(pageSize);
                    _availableheight = _availableheight - totali.DesiredSize.Height;

                    _availableheight = _availableheight - 30;

                    // gservizi holds the table of service rows for the current page. riga flips
                    // after each row, so the first row of each page uses bianco and the next
                    // azzurrochiaro.
                    var gservizi = new Grid();
                    var riga = false;
                    // servoit is true when at least one service has Quanto above 1. It is passed
                    // to the header builder on every page, so all pages of one document get the
                    // same header choice.
                    bool servoit = da.Servizi.FirstOrDefault(o => o.Quanto > 1) != null;
                    PageToPrint.AddHeaderPreventivo(gservizi, bordeaux, azzurrochiaro, ricevuta, servoit);
                    // _index2 is the next row inside gservizi for a data line. It starts at 1, or
                    // at 2 when Note is non-empty, and the same rule is applied again whenever a
                    // new page table is started.
                    var _index2 = 1;
                    if (!String.IsNullOrEmpty(da.Note))
                        _index2 += 1;

                    var lista = da.Servizi.ToList();
                    for (int i = 0; i < lista.Count; i++)
                    {
                        var servizio = lista[i];

                        // The break test runs before the current service is added, so it measures
                        // only the rows already placed. After a break the current service is still
                        // added, to the fresh table, so no service is skipped or repeated across
                        // pages.
                        gservizi.Measure(pageSize);
                        if (gservizi.DesiredSize.Height > _availableheight)
                        {
                            _availableheight = pageSize.Height - g.DesiredSize.Height - gservizi.DesiredSize.Height;

                            // To close a page, the footer is added to the table, and the table
                            // goes into a star row of g. A red "continua" note and the page label
                            // follow. The label reads Pag. n, where n is the number of pages
                            // already stored plus one, so with two pages stored it prints Pag. 3.
                            PageToPrint.AddFooterPreventivo(gservizi, _index2, bordeaux);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            g.Children.Add(gservizi);
                            Grid.SetColumn(gservizi, 0);
                            Grid.SetRow(gservizi, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var continua = new TextBlock();
                            continua.Text = "continua nella pagina successiva ...";
                            continua.FontSize = 8;
                            continua.TextAlignment = TextAlignment.Right;
                            continua.Foreground = new SolidColorBrush(Colors.Red);
                            g.Children.Add(continua);
                            Grid.SetColumn(continua, 0);
                            Grid.SetRow(continua, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var tbpag = new TextBlock();
                            tbpag.Text = $"Pag. {_elementsstoPrint.Count + 1}";
                            tbpag.FontSize = 10;
                            tbpag.TextAlignment = TextAlignment.Right;
                            tbpag.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
                            g.Children.Add(tbpag);
                            Grid.SetColumn(tbpag, 0);
                            // The label row is used without advancing _index, since this grid is
                            // finished and _index is reset to 0 for the next page.
                            Grid.SetRow(tbpag, _index);

                            _elementsstoPrint.Add(g);

                            // The next page repeats the header chosen by the same causale test. It
                            // recomputes the free space from its own measured header, a freshly
                            // built totals block and the 30 reserve. Only the totals built for the
                            // last page are ever placed in a grid.
                            g = new Grid();
                            g.Padding = new Thickness(30, 30, 30, 40);
                            g.RowSpacing = 8;

                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            _index = 0;

                            if (da.Causale == CausaleDocumentoUscita.Ricevuta)
                            {
                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                var intestazione = PageToPrint.GetIntestazione(da, bordeaux);
                                g.Children.Add(intestazione);
                                Grid.SetColumn(intestazione, 0);
                                Grid.SetRow(intestazione, _index++);
                                intestazione = null;
                            }
                            else if (da.Causale != CausaleDocumentoUscita.CLD)
                            {
                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                var intestazione = PageToPrint.GetIntestazione(pd, bordeaux);
                                g.Children.Add(intestazione);
                                Grid.SetColumn(intestazione, 0);
                                Grid.SetRow(intestazione, _index++);

                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                var intestazionepreventivi = PageToPrint.GetIntestazionePreventivi(pd, bordeaux, tipo);
                                intestazionepreventivi.Padding = new Thickness(0, 20, 0, 0);
                                g.Children.Add(intestazionepreventivi);
                                Grid.SetColumn(intestazionepreventivi, 0);
                                Grid.SetRow(intestazionepreventivi, _index++);

                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                var sottointestazione = PageToPrint.GetSottointestazione(da, bordeaux);
                                g.Children.Add(sottointestazione);
                                Grid.SetColumn(sottointestazione, 0);
                                Grid.SetRow(sottointestazione, _index++);

                                intestazione = null;
                                intestazionepreventivi = null;
                                sottointestazione = null;
                            }

                            g.Measure(pageSize);
                            _availableheight = pageSize.Height - g.DesiredSize.Height;

                            totali = PageToPrint.GetTotaliPF(pd, bordeaux, azzurrochiaro, destinatario?.Note == "elettronica");
                            totali.Measure(pageSize);
                            _availableheight = _availableheight - totali.DesiredSize.Height;

                            _availableheight = _availableheight - 30;

                            // A new table restarts the row counter and the striping, so every page
                            // begins with a bianco row and the same header arguments as the first
                            // page.
                            gservizi = new Grid();
                            riga = false;
                            PageToPrint.AddHeaderPreventivo(gservizi, bordeaux, azzurrochiaro, ricevuta, servoit);
                            _index2 = 1;
                            if (!String.IsNullOrEmpty(da.Note))
                                _index2 += 1;
                        }

                        if (i < lista.Count)
                        {
                            servizio = lista[i];

                            // Rows alternate between azzurrochiaro and bianco as riga flips, and
                            // each service takes the next _index2 row of gservizi.
                            if (riga)
                                PageToPrint.AddServizio(pd, servizio, gservizi, _index2++, bordeaux, azzurrochiaro, ricevuta);
                            else
                                PageToPrint.AddServizio(pd, servizio, gservizi, _index2++, bordeaux, bianco, ricevuta);
                            riga = !riga;
                        }
                    }

                    // The last page gets the remaining table in a star row, then the totals, then
                    // the page label. A document with no services still produces one page with an
                    // empty table and the totals.
                    PageToPrint.AddFooterPreventivo(gservizi, _index2, bordeaux);
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    g.Children.Add(gservizi);
                    Grid.SetColumn(gservizi, 0);
                    Grid.SetRow(gservizi, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(totali);
                    Grid.SetColumn(totali, 0);
                    Grid.SetRow(totali, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    var tbpagina = new TextBlock();
                    tbpagina.Text = $"Pag. {_elementsstoPrint.Count + 1}";
                    tbpagina.FontSize = 10;
                    tbpagina.TextAlignment = TextAlignment.Right;
                    tbpagina.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
                    g.Children.Add(tbpagina);
                    Grid.SetColumn(tbpagina, 0);
                    Grid.SetRow(tbpagina, _index);

                    _elementsstoPrint.Add(g);

                    // Ricevuta pairing works as follows. On the outer call secondpage is false, so
                    // the pages just built are set aside in futurolist0, a fresh list is installed
                    // and Stampa runs again on the same item. That inner call finds secondpage
                    // true, rebuilds the pages into the fresh list and returns here without
                    // navigating. It resets secondpage to false for the next print.
                    if (da.Causale == CausaleDocumentoUscita.Ricevuta)
                    {
                        if (secondpage == true)
                        {
                            secondpage = false;
                            return await Task.FromResult(true);
                        }
                        else
                        {
                            secondpage = true;
                            var futurolist0 = _elementsstoPrint;
                            _elementsstoPrint = new List<UIElement>();
                            await Stampa(item, destinatario, parent);
                            // Each rebuilt page i goes into the left column and page i from the
                            // first build into the right column of a two-column grid, which
                            // replaces entry i. A one-page receipt thus becomes one entry holding
                            // two copies. The loop follows the rebuilt list's count and indexes
                            // futurolist0 with the same i.
                            for (int i = 0; i < _elementsstoPrint.Count; i++)
                            {
                                var gp = new Grid();
                                var g0 = _elementsstoPrint[i];
                                var g1 = futurolist0[i];
                                gp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                                gp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                gp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                                gp.Children.Add(g0);
                                // Grid.SetColumn and SetRow take a FrameworkElement, so the
                                // UIElement entries are cast; every entry here is a Grid built by
                                // this method.
                                Grid.SetColumn((FrameworkElement)g0, 0);
                                Grid.SetRow((FrameworkElement)g0, 0);

                                gp.Children.Add(g1);
                                Grid.SetColumn((FrameworkElement)g1, 1);
                                Grid.SetRow((FrameworkElement)g1, 0);

                                _elementsstoPrint[i] = gp;
                                // landscape is set after the inner call has already reset it to
                                // false, so it ends up true once any pair is made.
                                landscape = true;
                            }
                            futurolist0 = null;
                        }
                    }

                    // Clearing these locals leaves the pages intact, since they stay referenced
                    // from _elementsstoPrint.
                    da = null;
                    bordeaux = null;
                    azzurrochiaro = null;
                    bianco = null;
                    g = null;
                    pd = null;
                    tipo = null;
                    pageSize = default(Size);
                    totali = null;
                    gservizi = null;
                    lista = null;
                    tbpagina = null;
                }
                else if (item.GetType() == typeof(DocumentoIngresso))
                {
                    var da = item as DocumentoIngresso;
                    if (da == null)
                    {
                        return await Task.FromResult(true);
                    }

                    if (_destinatario != null)
                    {
                        if (!String.IsNullOrEmpty(da.Fornitore.Email))
                            _destinatario.EmailPersonale = da.Fornitore.Email;

                        if (!String.IsNullOrEmpty(da.Fornitore.Pec))
                            _destinatario.Cellulare = da.Fornitore.Pec;
                        else
                            _destinatario.Cellulare = "";
                    }
                    _nomedoc = $"{da.Causale.ToString().SplitCamelCase()}-{da.Data.Year}-{da.Data.Month}-{da.Data.Day}.{da.Numero}.pdf";

                    if (destinatario != null && destinatario.Nome == "ESPORTAPDF")
                    {
                        docnum = da.Numero;
                        var localFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
                        var item1 = await localFolder.TryGetItemAsync($"{docnum}.pdf");
                        if (item1 != null)
                        {
                            item1 = null;
                            return await Task.FromResult(true);
                        }
                        localFolder = null;
                    }
                    else
                        docnum = 0;

                    if (da.Totale < 0)
                    {
                        await DisplayAlert("Stampa", "Impossibile stampare il documento. Controllare l'importo totale!", "Ok");
                        return await Task.FromResult(true);
                    }

                    _numcopie = 1;

                    var grigio = new SolidColorBrush(Colors.DarkGray);
                    var grigiochiaro = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
                    var bianco = new SolidColorBrush(Colors.White);

                    var g = new Grid();

                    g.Padding = new Thickness(30, 30, 30, 40);
                    g.RowSpacing = 8;

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var _index = 0;

                    // CLDAcquisto documents get no header row; all others get the
                    // incoming-document intestazione. Only the 760 by 1056 size is used here,
                    // since no Ricevuta layout applies.
                    if (da.Causale != CausaleDocumentoIngresso.CLDAcquisto)
                    {
                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        var intestazione = PageToPrint.GetIntestazioneDocumentoIngresso(da, grigio);
                        g.Children.Add(intestazione);
                        Grid.SetColumn(intestazione, 0);
                        Grid.SetRow(intestazione, _index++);
                        intestazione = null;
                    }

                    var pageSize = new Size(760, 1056);

                    g.Measure(pageSize);
                    var _availableheight = pageSize.Height - g.DesiredSize.Height;

                    // The free space follows the same formula as the outgoing branch: the height
                    // minus the header, minus the measured GetTotali block, minus 30.
                    var totali = PageToPrint.GetTotali(da, grigio, grigiochiaro);

                    totali.Measure(pageSize);
                    _availableheight = _availableheight - totali.DesiredSize.Height;
                    _availableheight = _availableheight - 30;

                    var gservizi = new Grid();
                    var riga = false;
                    // ricevuta is still false in this branch, because only the DocumentoUscita
                    // path sets it. It is passed through to the lot header and rows as is.
                    PageToPrint.AddHeaderLotti(da, gservizi, grigio, grigiochiaro, ricevuta);
                    var _index2 = 1;
                    if (!String.IsNullOrEmpty(da.Note))
                        _index2 += 1;

                    // lista gathers the rows to print from one of three sources, tested in this
                    // order. FatturaDifferitaAcquisto expands its referenced transport documents,
                    // an IsServizio document converts its services, and any other document uses
                    // its Lotti as they are.
                    var lista = new List<Lotto>();
                    if (da.Causale == CausaleDocumentoIngresso.FatturaDifferitaAcquisto)
                    {
                        // Each id in Riferiti that AppManager.DDTIngresso resolves adds a marker
                        // Lotto first. It has Id "ddt" and a CodiceImballo caption with the
                        // reference's number and its date in the current culture's short date
                        // pattern. The document's lots whose RiferimentoDocumento equals that
                        // reference's Id follow. Ids that resolve to null add nothing, and lots
                        // matching no resolved reference are not printed.
                        foreach (var id in da.Riferiti)
                        {
                            var riferimento = AppManager.DDTIngresso.GetItem(id);
                            if (riferimento != null)
                            {
                                lista.Add(new Lotto { Id = "ddt", CodiceImballo = $"D.d.t. n. {riferimento.NumeroDocumento} del {riferimento.Data:d}" });
                                var l0 = da.Lotti.Where(o => o.RiferimentoDocumento == riferimento.Id);
                                lista.AddRange(l0);
                            }
                        }
                    }
                    else if (da.IsServizio)
                    {
                        foreach (var servizio in da.Servizi)
                        {
                            // Services are mapped onto Lotto fields for AddLotto. UM goes into Id,
                            // CodiceIVA.Codice into IdOperazione and Imponibile into
                            // QuantoDisponibile. The (int) cast drops any fraction of Quanto, so
                            // 2.5 prints as 2 Colli.
                            lista.Add(new Lotto
                            {
                                Prezzo = servizio.Prezzo,
                                Descrizione = servizio.Descrizione,
                                CodiceArticolo = servizio.Codice,
                                Colli = (int)servizio.Quanto,
                                QuantoDisponibile = servizio.Imponibile,
                                Id = servizio.UM,
                                IdOperazione = servizio.CodiceIVA.Codice,
                            });
                        }
                    }
                    else
                        lista.AddRange(da.Lotti);

                    for (int i = 0; i < lista.Count; i++)
                    {
                        var lotto = lista[i];

                        // A break here first keeps filling the current table. The free space is
                        // recomputed as page height minus header minus table, without subtracting
                        // the totals, which are only placed on the last page.
                        gservizi.Measure(pageSize);
                        if (gservizi.DesiredSize.Height > _availableheight)
                        {
                            _availableheight = pageSize.Height - g.DesiredSize.Height - gservizi.DesiredSize.Height;

                            // Lots keep being added while the space stays above 90, each one
                            // advancing i, and the table is re-measured after every addition. With
                            // a 1056 height, a header of 150 and a table of 800, the space is 106,
                            // so one more lot goes in. If the table then measures 830, the space
                            // drops to 76 and filling stops.
                            while (_availableheight > 90 && i < lista.Count)
                            {
                                lotto = lista[i];

                                if (riga)
                                    PageToPrint.AddLotto(da, lotto, gservizi, _index2++, grigio, grigiochiaro, ricevuta);
                                else
                                    PageToPrint.AddLotto(da, lotto, gservizi, _index2++, grigio, bianco, ricevuta);
                                riga = !riga;
                                i++;
                                gservizi.Measure(pageSize);
                                _availableheight = pageSize.Height - g.DesiredSize.Height - gservizi.DesiredSize.Height;
                            }

                            // The page is then closed as in the services loop: footer, table in a
                            // star row, the red "continua" note and the Pag. label counted from
                            // the pages already stored.
                            PageToPrint.AddFooterLotti(gservizi, _index2, grigio);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            g.Children.Add(gservizi);
                            Grid.SetColumn(gservizi, 0);
                            Grid.SetRow(gservizi, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var continua = new TextBlock();
                            continua.Text = "continua nella pagina successiva ...";
                            continua.FontSize = 8;
                            continua.TextAlignment = TextAlignment.Right;
                            continua.Foreground = new SolidColorBrush(Colors.Red);
                            g.Children.Add(continua);
                            Grid.SetColumn(continua, 0);
                            Grid.SetRow(continua, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var tbpag = new TextBlock();
                            tbpag.Text = $"Pag. {_elementsstoPrint.Count + 1}";
                            tbpag.FontSize = 10;
                            tbpag.TextAlignment = TextAlignment.Right;
                            tbpag.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
                            g.Children.Add(tbpag);
                            Grid.SetColumn(tbpag, 0);
                            Grid.SetRow(tbpag, _index);

                            _elementsstoPrint.Add(g);

                            g = new Grid();
                            g.Padding = new Thickness(30, 30, 30, 40);
                            g.RowSpacing = 8;

                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            _index = 0;

                            // The new page repeats the header test and the free-space formula with
                            // totals and the 30 reserve. Its table header is built with false for
                            // the ricevuta flag.
                            if (da.Causale != CausaleDocumentoIngresso.CLDAcquisto)
                            {
                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                var intestazione = PageToPrint.GetIntestazioneDocumentoIngresso(da, grigio);
                                g.Children.Add(intestazione);
                                Grid.SetColumn(intestazione, 0);
                                Grid.SetRow(intestazione, _index++);
                                intestazione = null;
                            }

                            g.Measure(pageSize);
                            _availableheight = pageSize.Height - g.DesiredSize.Height;

                            totali = PageToPrint.GetTotali(da, grigio, grigiochiaro);
                            totali.Measure(pageSize);
                            _availableheight = _availableheight - totali.DesiredSize.Height;
                            _availableheight = _availableheight - 30;

                            gservizi = new Grid();
                            riga = false;
                            PageToPrint.AddHeaderLotti(da, gservizi, grigio, grigiochiaro, false);
                            _index2 = 1;
                            if (!String.IsNullOrEmpty(da.Note))
                                _index2 += 1;
                        }
                        // After a break, i may already equal lista.Count if the inner fill used
                        // every lot, and this test keeps the index inside the list. Otherwise the
                        // current lot opens the new page's table, and the outer loop's increment
                        // moves on to the next one.
                        if (i < lista.Count)
                        {
                            lotto = lista[i];
                            if (riga)
                                PageToPrint.AddLotto(da, lotto, gservizi, _index2++, grigio, grigiochiaro, ricevuta);
                            else
                                PageToPrint.AddLotto(da, lotto, gservizi, _index2++, grigio, bianco, ricevuta);
                            riga = !riga;
                        }
                    }

                    // The last page carries the remaining table, the totals built for it and the
                    // page label.
                    PageToPrint.AddFooterLotti(gservizi, _index2, grigio);
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    g.Children.Add(gservizi);
                    Grid.SetColumn(gservizi, 0);
                    Grid.SetRow(gservizi, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(totali);
                    Grid.SetColumn(totali, 0);
                    Grid.SetRow(totali, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    var tbpagina = new TextBlock();
                    tbpagina.Text = $"Pag. {_elementsstoPrint.Count + 1}";
                    tbpagina.FontSize = 10;
                    tbpagina.TextAlignment = TextAlignment.Right;
                    tbpagina.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
                    g.Children.Add(tbpagina);
                    Grid.SetColumn(tbpagina, 0);
                    Grid.SetRow(tbpagina, _index);

                    _elementsstoPrint.Add(g);

                    da = null;
                    grigio = null;
                    grigiochiaro = null;
                    bianco = null;
                    g = null;
                    pageSize = default(Size);
                    totali = null;
                    gservizi = null;
                    lista = null;
                    tbpagina = null;
                }
                else if (item.GetType() == typeof(PreventivoServizi))
                {
                    var da = item as PreventivoServizi;
                    if (da == null)
                    {
                        return await Task.FromResult(true);
                    }

                    if (_destinatario != null)
                    {
                        if (!String.IsNullOrEmpty(da.Cliente.Email))
                            _destinatario.EmailPersonale = da.Cliente.Email;

                        if (!String.IsNullOrEmpty(da.Cliente.Pec))
                            _destinatario.Cellulare = da.Cliente.Pec;
                        else
                            _destinatario.Cellulare = "";
                    }

                    _nomedoc = $"Preventivo-{da.Data.Year}-{da.Data.Month}-{da.Data.Day}.{da.Numero}.pdf";

                    // This is the same export skip as the other branches. The file name checked is
                    // the bare number plus ".pdf", not _nomedoc.
                    if (destinatario != null && destinatario.Nome == "ESPORTAPDF")
                    {
                        docnum = da.Numero;
                        var localFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
                        var item1 = await localFolder.TryGetItemAsync($"{docnum}.pdf");
                        if (item1 != null)
                        {
                            item1 = null;
                            return await Task.FromResult(true);
                        }
                        localFolder = null;
                    }
                    else
                        docnum = 0;

                    _numcopie = 1;

                    var bordeaux = new SolidColorBrush(Color.FromArgb(255, 22, 68, 153));
                    var azzurrochiaro = new SolidColorBrush(Color.FromArgb(50, 249, 168, 21));
                    var bianco = new SolidColorBrush(Colors.White);

                    da.Fornitore = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");

                    var g = new Grid();

                    g.Padding = new Thickness(30, 30, 30, 40);
                    g.RowSpacing = 8;

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var _index = 0;

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    var intestazione = PageToPrint.GetIntestazione(da, bordeaux);
                    g.Children.Add(intestazione);
                    Grid.SetColumn(intestazione, 0);
                    Grid.SetRow(intestazione, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    var intestazionepreventivi = PageToPrint.GetIntestazionePreventivi(da, bordeaux, null);
                    g.Children.Add(intestazionepreventivi);
                    Grid.SetColumn(intestazionepreventivi, 0);
                    Grid.SetRow(intestazionepreventivi, _index++);

                    var pageSize = new Size(760, 1056);

                    g.Measure(pageSize);
                    // All four trailing blocks are measured and subtracted from the page height to
                    // get the row space. On this first page the 30 reserve is not subtracted; it
                    // is only subtracted on pages started after a break.
                    var _availableheight = pageSize.Height - g.DesiredSize.Height;

                    var totali = PageToPrint.GetTotali(da, bordeaux, azzurrochiaro);
                    totali.Measure(pageSize);
                    _availableheight = _availableheight - totali.DesiredSize.Height;

                    var CondizioniPagamento = PageToPrint.PagamentiPreventivo(da, bordeaux, azzurrochiaro);
                    CondizioniPagamento.Measure(pageSize);
                    _availableheight = _availableheight - CondizioniPagamento.DesiredSize.Height;

                    var CondizioniContratto = PageToPrint.CondizioniPreventivo(da, bordeaux, azzurrochiaro);
                    CondizioniContratto.Measure(pageSize);
                    _availableheight = _availableheight - CondizioniContratto.DesiredSize.Height;

                    var Accettazione = PageToPrint.AccettazionePreventivo(da, bordeaux, azzurrochiaro);
                    Accettazione.Measure(pageSize);
                    _availableheight = _availableheight - Accettazione.DesiredSize.Height;

                    var gservizi = new Grid();
                    var riga = false;
                    // isser has the same role as servoit above: true when any service has Quanto
                    // above 1, and passed to every page's table header.
                    var isser = da.Servizi.FirstOrDefault(o => o.Quanto > 1) != null;
                    PageToPrint.AddHeaderPreventivo(gservizi, bordeaux, azzurrochiaro, ricevuta, isser);
                    var _index2 = 1;
                    if (!String.IsNullOrEmpty(da.Note))
                        _index2 += 1;

                    var lista1 = da.Servizi.ToList();
                    for (int i = 0; i < lista1.Count; i++)
                    {
                        // As in the outgoing loop, the test measures the rows already placed,
                        // before the current service is added.
                        gservizi.Measure(pageSize);
                        if (gservizi.DesiredSize.Height > _availableheight)
                        {
                            _availableheight = pageSize.Height - g.DesiredSize.Height - gservizi.DesiredSize.Height;

                            PageToPrint.AddFooterPreventivo(gservizi, _index2, bordeaux);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            g.Children.Add(gservizi);
                            Grid.SetColumn(gservizi, 0);
                            Grid.SetRow(gservizi, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var continua = new TextBlock();
                            continua.Text = "continua nella pagina successiva ...";
                            continua.FontSize = 8;
                            continua.TextAlignment = TextAlignment.Right;
                            continua.Foreground = new SolidColorBrush(Colors.Red);
                            g.Children.Add(continua);
                            Grid.SetColumn(continua, 0);
                            Grid.SetRow(continua, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var tbpag = new TextBlock();
                            tbpag.Text = $"Pag. {_elementsstoPrint.Count + 1}";
                            tbpag.FontSize = 10;
                            tbpag.TextAlignment = TextAlignment.Right;
                            tbpag.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
                            g.Children.Add(tbpag);
                            Grid.SetColumn(tbpag, 0);
                            Grid.SetRow(tbpag, _index);

                            _elementsstoPrint.Add(g);

                            g = new Grid();
                            g.Padding = new Thickness(30, 30, 30, 40);
                            g.RowSpacing = 8;

                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            _index = 0;

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            intestazione = PageToPrint.GetIntestazione(da, bordeaux);
                            g.Children.Add(intestazione);
                            Grid.SetColumn(intestazione, 0);
                            Grid.SetRow(intestazione, _index++);

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            intestazionepreventivi = PageToPrint.GetIntestazionePreventivi(da, bordeaux, null);
                            g.Children.Add(intestazionepreventivi);
                            Grid.SetColumn(intestazionepreventivi, 0);
                            Grid.SetRow(intestazionepreventivi, _index++);

                            g.Measure(pageSize);
                            _availableheight = pageSize.Height - g.DesiredSize.Height;

                            totali = PageToPrint.GetTotali(da, bordeaux, azzurrochiaro);
                            totali.Measure(pageSize);
                            _availableheight = _availableheight - totali.DesiredSize.Height;

                            // The three condition blocks are not rebuilt for a new page. The same
                            // instances are measured again to reserve their height, while totali
                            // is rebuilt. All four are placed only on the last page.
                            CondizioniPagamento.Measure(pageSize);
                            _availableheight = _availableheight - CondizioniPagamento.DesiredSize.Height;

                            CondizioniContratto.Measure(pageSize);
                            _availableheight = _availableheight - CondizioniContratto.DesiredSize.Height;

                            Accettazione.Measure(pageSize);
                            _availableheight = _availableheight - Accettazione.DesiredSize.Height;

                            _availableheight = _availableheight - 30;

                            gservizi = new Grid();
                            riga = false;
                            PageToPrint.AddHeaderPreventivo(gservizi, bordeaux, azzurrochiaro, ricevuta, isser);
                            _index2 = 1;
                            if (!String.IsNullOrEmpty(da.Note))
                                _index2 += 1;
                        }

                        // Each service goes into the current table whether or not a break just
                        // happened, so the first service after a break opens the new page.
                        var servizio = lista1[i];

                        if (riga)
                            PageToPrint.AddServizio(da, servizio, gservizi, _index2++, bordeaux, azzurrochiaro, ricevuta);
                        else
                            PageToPrint.AddServizio(da, servizio, gservizi, _index2++, bordeaux, bianco, ricevuta);
                        riga = !riga;
                    }

                    // The last page is laid out in this order: table, totals, CondizioniPagamento,
                    // CondizioniContratto, Accettazione, page label.
                    PageToPrint.AddFooterPreventivo(gservizi, _index2, bordeaux);
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    g.Children.Add(gservizi);
                    Grid.SetColumn(gservizi, 0);
                    Grid.SetRow(gservizi, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(totali);
                    Grid.SetColumn(totali, 0);
                    Grid.SetRow(totali, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(CondizioniPagamento);
                    Grid.SetColumn(CondizioniPagamento, 0);
                    Grid.SetRow(CondizioniPagamento, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(CondizioniContratto);
                    Grid.SetColumn(CondizioniContratto, 0);
                    Grid.SetRow(CondizioniContratto, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(Accettazione);
                    Grid.SetColumn(Accettazione, 0);
                    Grid.SetRow(Accettazione, _index++);

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    var tbpagina = new TextBlock();
                    tbpagina.Text = $"Pag. {_elementsstoPrint.Count + 1}";
                    tbpagina.FontSize = 10;
                    tbpagina.TextAlignment = TextAlignment.Right;
                    tbpagina.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
                    g.Children.Add(tbpagina);
                    Grid.SetColumn(tbpagina, 0);
                    Grid.SetRow(tbpagina, _index);

                    _elementsstoPrint.Add(g);

                    da = null;
                    bordeaux = null;
                    azzurrochiaro = null;
                    bianco = null;
                    g = null;
                    intestazione = null;
                    intestazionepreventivi = null;
                    pageSize = default(Size);
                    totali = null;
                    CondizioniPagamento = null;
                    CondizioniContratto = null;
                    Accettazione = null;
                    gservizi = null;
                    lista1 = null;
                    tbpagina = null;
                }
                else if (item.GetType() == typeof(Contratto))
                {
                    var da = item as Contratto;
                    if (da == null)
                    {
                        return await Task.FromResult(true);
                    }

                    if (_destinatario != null)
                    {
                        if (!String.IsNullOrEmpty(da.Cliente.Email))
                            _destinatario.EmailPersonale = da.Cliente.Email;

                        if (!String.IsNullOrEmpty(da.Cliente.Pec))
                            _destinatario.Cellulare = da.Cliente.Pec;
                        else
                            _destinatario.Cellulare = "";
                    }

                    _nomedoc = $"Contratto-{da.Data.Year}-{da.Data.Month}-{da.Data.Day}.{da.Numero}.pdf";

                    if (destinatario != null && destinatario.Nome == "ESPORTAPDF")
                    {
                        docnum = da.Numero;
                        var localFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
                        var item1 = await localFolder.TryGetItemAsync($"{docnum}.pdf");
                        if (item1 != null)
                        {
                            item1 = null;
                            return await Task.FromResult(true);
                        }
                        localFolder = null;
                    }
                    else
                        docnum = 0;

                    _numcopie = 1;

                    var bordeaux = new SolidColorBrush(Color.FromArgb(255, 22, 68, 153));
                    var azzurrochiaro = new SolidColorBrush(Color.FromArgb(50, 249, 168, 21));
                    var bianco = new SolidColorBrush(Colors.White);

                    da.Fornitore = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");

                    var g = new Grid();

                    g.Padding = new Thickness(30, 30, 30, 40);
                    g.RowSpacing = 4;

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var _index = 0;

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    var intestazione = PageToPrint.GetIntestazioneContratto(da, bordeaux);
                    g.Children.Add(intestazione);
                    Grid.SetColumn(intestazione, 0);
                    Grid.SetRow(intestazione, _index++);

                    // Rows are stacked in this order: contract intestazione, GetPreContratto, then
                    // GetPostContratto. Each takes an Auto row and advances _index.
                    var RigaPrep = PageToPrint.GetPreContratto(da);
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(RigaPrep);
                    Grid.SetColumn(RigaPrep, 0);
                    Grid.SetRow(RigaPrep, _index++);

                    var preventivo = PageToPrint.GetPostContratto(da, bordeaux, azzurrochiaro);
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(preventivo);
                    Grid.SetColumn(preventivo, 0);
                    Grid.SetRow(preventivo, _index++);

                    // This star row is left empty because _index skips over it. It takes the
                    // remaining height and pushes the acceptance block to the bottom of the page.
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    _index++;

                    // AccettazionePreventivo is reused for contracts, with 20 units of side
                    // padding and a 1-unit top border in the bordeaux brush.
                    var ri = PageToPrint.AccettazionePreventivo(da, bordeaux, azzurrochiaro);
                    ri.Padding = new Thickness(20, 0, 20, 0);
                    ri.BorderThickness = new Thickness(0, 1, 0, 0);
                    ri.BorderBrush = bordeaux;
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(ri);
                    Grid.SetColumn(ri, 0);
                    Grid.SetRow(ri, _index++);

                    _elementsstoPrint.Add(g);

                    da = null;
                    intestazione = null;
                    bordeaux = null;
                    azzurrochiaro = null;
                    bianco = null;
                    g = null;
                    RigaPrep = null;
                    preventivo = null;
                    ri = null;
                }
                else if (item.GetType() == typeof(Aula))
                {
                    var da = item as Aula;
                    if (da == null)
                    {
                        return await Task.FromResult(true);
                    }

                    // _nomedoc takes only the year and month of DataInizioCorso, after
                    // CodiceUnivoco.
                    _nomedoc = $"Presenze-{da.CodiceUnivoco}.{da.DataInizioCorso.Year}-{da.DataInizioCorso.Month}.pdf";
                    if (destinatario != null && destinatario.Nome == "ESPORTAPDF")
                    {
                        var localFolder = Windows.Storage.ApplicationData.Current.LocalFolder;
                        var item1 = await localFolder.TryGetItemAsync($"Presenze-{da.CodiceUnivoco}.pdf");
                        if (item1 != null)
                        {
                            item1 = null;
                            return await Task.FromResult(true);
                        }
                        localFolder = null;
                    }
                    else
                        docnum = 0;

                    _numcopie = 1;

                    var bordeaux = new SolidColorBrush(Color.FromArgb(255, 22, 68, 153));
                    var grigioscuro = new SolidColorBrush(Color.FromArgb(255, 30, 30, 30));
                    var grigiochiaro = new SolidColorBrush(Color.FromArgb(50, 249, 168, 21));
                    var bianco = new SolidColorBrush(Colors.White);
                    var verde = new SolidColorBrush(Color.FromArgb(255, 242, 145, 0));

                    var g = new Grid();

                    g.Padding = new Thickness(30, 30, 30, 40);
                    g.RowSpacing = 8;

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var _index = 0;

                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    // For a completed course, each corsista without HasFondi gets two consecutive
                    // pages: a GetDiploma page with no padding, then a GetProgramma page for the
                    // course. Three such corsisti give six pages, and corsisti with HasFondi get
                    // none.
                    if (da.Completata)
                    {
                        etichettalbl.Text = "Stampa programma del corso ";
                        foreach (var corsista in da.Corsisti.Where(o => !o.HasFondi).ToList())
                        {
                            g = new Grid();

                            g.Padding = new Thickness(0, 0, 0, 0);
                            g.RowSpacing = 8;

                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            var t = PageToPrint.GetDiploma(corsista, da, verde);
                            g.Children.Add(t);
                            Grid.SetColumn(t, 0);
                            Grid.SetRow(t, _index++);

                            _elementsstoPrint.Add(g);

                            g = new Grid();
                            g.Padding = new Thickness(30, 30, 30, 40);
                            g.RowSpacing = 8;

                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            t = PageToPrint.GetProgramma(da, verde);
                            g.Children.Add(t);
                            Grid.SetColumn(t, 0);
                            Grid.SetRow(t, _index++);

                            _elementsstoPrint.Add(g);

                            t = null;
                        }
                    }
                    else
                    {
                        // Otherwise the first page is the presenze header. One page follows per
                        // distinct Argomenti date in ascending order, and a last page lists all
                        // corsisti.
                        var t = PageToPrint.GetIntestazionePresenze(da, bordeaux);
                        g.Children.Add(t);
                        Grid.SetColumn(t, 0);
                        Grid.SetRow(t, _index++);
                        _elementsstoPrint.Add(g);

                        // _index2 numbers the presence pages across all dates, starting at 1.
                        // GetPaginaPresenza receives the whole group of Argomenti that share one
                        // date.
                        var _index2 = 1;
                        var list = da.Corso.Argomenti.GroupBy(o => o.Data);
                        foreach (var l in list.OrderBy(o => o.Key))
                        {
                            g = new Grid();
                            g.Padding = new Thickness(30, 30, 30, 40);
                            g.RowSpacing = 8;

                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            _index = 0;

                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            t = PageToPrint.GetPaginaPresenza(l, _index2++, grigioscuro);
                            g.Children.Add(t);
                            Grid.SetColumn(t, 0);
                            Grid.SetRow(t, _index++);
                            _elementsstoPrint.Add(g);

                            // With more than 22 corsisti, each date gets a second presence page
                            // from the same group with the next number. So 23 corsisti over 4
                            // dates give 8 presence pages numbered 1 to 8, while exactly 22 still
                            // gives one page per date.
                            if (da.Corsisti.Count > 22)
                            {
                                g = new Grid();
                                g.Padding = new Thickness(30, 30, 30, 40);
                                g.RowSpacing = 8;

                                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                _index = 0;

                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                                t = PageToPrint.GetPaginaPresenza(l, _index2++, grigioscuro);
                                g.Children.Add(t);
                                Grid.SetColumn(t, 0);
                                Grid.SetRow(t, _index++);
                                _elementsstoPrint.Add(g);
                            }
                        }

                        g = new Grid();
                        g.Padding = new Thickness(30, 30, 30, 40);
                        g.RowSpacing = 8;

                        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        _index = 0;

                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                        t = PageToPrint.GetElencoAlunni(da.Corsisti, bordeaux);
                        g.Children.Add(t);
                        Grid.SetColumn(t, 0);
                        Grid.SetRow(t, _index++);
                        _elementsstoPrint.Add(g);


                        t = null;
                        list = null;
                    }

                    da = null;
                    bordeaux = null;
                    grigioscuro = null;
                    bianco = null;
                    g = null;
                    verde = null;
                    grigiochiaro = null;
                }

                // Navigation happens only after all pages are built, for every branch that did not
                // return early; the page pushes itself onto parent's navigation stack.
                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Pre navigate");
                await parent.Navigation.PushAsync(this);
            }
            catch (Exception e)
            {
                // Any exception, including one from a null parent, Cliente or Fornitore, is sent
                // through MessagingCenter with the exception as sender and "Error" as the message.
                // The method still returns true afterwards.
                Xamarin.Forms.MessagingCenter.Send(e, "Error");
            }

            return await Task.FromResult(true);
        }
        #endregion
    }
}
