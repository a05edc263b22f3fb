/*
 * Shows the detail of one stock item. The constructor goes through the item's Scarichi and works
 * out the sold total and the average markup, both from priced lots and from an indicative cost,
 * and then binds the page to itself. Movimenti builds one load row followed by one row for each
 * listed outgoing movement, and colours each outgoing row against the load row's Media. Selecting
 * a row opens a duplicate of its source document, arrival or weighing. The print button prints
 * labels and can add the copies to Colli, which refreshes Movimenti.
 */
using FatturaElettronica.Common;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockDetailPage : ContentPage
    {
        public Stock Item { get; set; }

        public StockDetailPage(Stock item)
        {

            InitializeComponent();
            Item = item;
            // Tot adds up the taxable amounts of counted sales, and Cost adds up net quantity
            // times the lot's unit cost for the same sales.
            decimal Tot = 0; decimal Cost = 0;
            foreach (var zot in Item.Scarichi)
            {
                // A movement counts only when its weighing is found and is a sale, or is CLD while
                // AppManager.InCLoud is set.
                Pesata p = AppManager.Pesate.GetItem(zot.IdPesata);
                if (p is Pesata && (p.Causale == CausalePesata.Vendita
                    || (AppManager.InCLoud && p.Causale == CausalePesata.CLD)))
                {
                    // When the weighing has a document, the ordered lot is taken from that
                    // outgoing document first, and continue stops the same movement from being
                    // counted again below.
                    if (!string.IsNullOrEmpty(p.IdDocumento))
                    {
                        var doc = AppManager.DDTUscita.GetItem(p.IdDocumento);
                        if (doc is DocumentoUscita)
                        {
                            LottoOrdinato bb = doc.LottiOrdinati.FirstOrDefault(o => o.Id == zot.IdLottoOrdinato);
                            if (bb is LottoOrdinato)
                            {
                                Tot += bb.Imponibile;
                                Cost += bb.Netto * bb.Lotto.Costo;
                                continue;
                            }
                        }
                    }
                    // This is the fallback when there is no document, the document is missing, or
                    // the lot is not in it: the matching lot is read from the weighing's own
                    // Lotti.
                    LottoOrdinato b = p.Lotti.FirstOrDefault(o => o.Id == zot.IdLottoOrdinato);
                        if (b is LottoOrdinato)
                        {
                        Tot += b.Imponibile;
                        Cost += b.Netto * b.Lotto.Costo;
                    }
                }
            }
            Venduto = Tot;
            // The markup is a percentage of cost: Tot 120 and Cost 100 give (120 - 100) / 100 *
            // 100 = 20. A zero cost yields 0 instead of dividing by zero.
            if (Cost != 0) RicaricoMedio = (Tot - Cost) / Cost*100;
            else RicaricoMedio = 0;
            // Cost is reused here as the lot's current cost times the net weight of every
            // movement, whatever its causale, and is then compared with item.Ricavo.
            Cost = item.Lotto.Costo * item.Scarichi.Sum(o => o.PesoNetto);
            if (Cost != 0) RicaricoMedioIndicativo = (item.Ricavo - Cost) / Cost * 100;
            else RicaricoMedioIndicativo = 0;

            // The values above are plain properties with no change notification, so they are set
            // before binding; that way the XAML reads them already computed.
            BindingContext = this;
            Title = item.Lotto.Codice;
            this.AddCommonToolbar();
        }

        private bool FilterData(Arrivo o)
        {
            // Same test used inline below: an arrival qualifies when one of its lots has this
            // stock's lot Id.
            return (o.Lotti.FirstOrDefault(a => a.Id == Item.Lotto.Id) != null);
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public List<Util.UtilMovimenti> Movimenti
        {
            get
            {
                List<Util.UtilMovimenti> lista = new List<Util.UtilMovimenti>();
                Fornitore f = null;
                // The first arrival containing the lot supplies the load row's ids. For a return
                // (Reso) the party is looked up among clients rather than suppliers.
                Arrivo a = AppManager.Arrivi.Items.FirstOrDefault(o => (o.Lotti.FirstOrDefault(a => a.Id == Item.Lotto.Id) != null));
                if (a != null && a.Causale == CausaleArrivo.Reso) f = AppManager.Clienti.GetItem(Item.Lotto.IdFornitore);
                else f = AppManager.Fornitori.GetItem(Item.Lotto.IdFornitore);
                var w = new Util.UtilMovimenti
                {
                    Data = Item.Lotto.DataCreazione,
                    Numero = Item.Lotto.Colli,
                    Quanto = Item.Lotto.QuantoDisponibile,
                    Prezzo = Item.Lotto.Costo,
                    Operazione = "Carico",
                    Fornitore = f?.Nome??"",
                    IdArrivo = a?.Id,
                    IdDocumento = a?.IdDocumento
                };
                lista.Add(w);
                foreach (var q in Item.Scarichi)
                {
                    // CLD movements appear only when AppManager.InCLoud is set, which matches the
                    // rule the constructor uses for totals.
                    if (AppManager.InCLoud || q.Causale != CausalePesata.CLD)
                    {
                        string nome = "";
                        Fornitore cli = null;
                        // Deperimento gets a fixed label. Causali not matched below leave the name
                        // empty.
                        if (q.Causale == CausalePesata.Deperimento) nome = "Deperimento";
                        else if (q.Causale == CausalePesata.CLD)
                        {
                            cli = AppManager.Clienti.GetItem(q.IdCliente);
                            nome = cli?.Nome ?? "(CLD)";
                        }
                        else if (q.Causale == CausalePesata.ResoAlFornitore)
                        {
                            cli = AppManager.Clienti.GetItem(q.IdCliente);
                            nome = cli?.Nome ?? "";
                        }
                        else if (q.Causale == CausalePesata.Vendita)
                        {
                            cli = AppManager.Clienti.GetItem(q.IdCliente);
                            nome = cli?.Nome ?? "";
                        }
                        var ww = new Util.UtilMovimenti
                        {
                            Data = q.Data,
                            Numero = q.Pezzi,
                            Quanto = q.PesoNetto,
                            Prezzo = (decimal)q.Prezzo,
                            Operazione = "Scarico",
                            Fornitore = nome,
                            IdDocumento = q.IdDocumento,
                            IdPesata = q.IdPesata
                        };
                        // The colour is the relative gap from the load row's Media. With a load
                        // Media of 10, a row at 8 gives -0.2 (red), 12 gives +0.2 (green), and
                        // anything within ±10% gets the default colour. When the load Media is not
                        // positive, Colore is left unset.
                        if (w.Media > 0)
                        {
                            decimal diff = (ww.Media - w.Media) / w.Media;
                            if (diff < -0.1m) ww.Colore = Color.Red;
                            else if (diff > 0.10m) ww.Colore = Color.Green;
                            else ww.Colore = Color.Default;
                        }
                        lista.Add(ww);
                    }
                }
                // A new list is built on each read, so raising OnPropertyChanged("Movimenti")
                // rebuilds it with current data.
                return lista;
            }
        }
        public decimal Venduto { get; set; }
        public decimal RicaricoMedio { get; set; }
        public decimal VendutoIndicativo { get; set; }
        public decimal RicaricoMedioIndicativo { get; set; }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Input that is not an integer prints nothing and shows an alert.
            if (int.TryParse(numcopie_entry.Text, out int num))
            {
                bool a = await DependencyService.Get<IStampa>().Stampa(Item.Lotto, Parent as Page, num);
                // When toggled, the printed copies are added to Colli, the lot is broadcast as
                // "EditLotto", and Movimenti is refreshed so the load row shows the new Numero.
                if (addinmag.IsToggled)
                {
                    Item.Lotto.Colli += num;
                    MessagingCenter.Send(Item.Lotto, "EditLotto");
                    OnPropertyChanged("Movimenti");
                }
            }
            else await DisplayAlert("Stampa etichette", "Controllare il numero di copie inserite", "Ok");
        }

        private async void LottiListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Util.UtilMovimenti s)
            {
                if (s.Operazione == "Carico")
                {
                    // The arrival is found again with the same predicate as Movimenti. Its
                    // IdDocumento equals the row's IdDocumento, so the incoming document is looked
                    // up through the row.
                    Arrivo a = AppManager.Arrivi.Items.FirstOrDefault(o => (o.Lotti.FirstOrDefault(a => a.Id == Item.Lotto.Id) != null));
                    if (a is Arrivo)
                    {
                        if (!string.IsNullOrEmpty(a.IdDocumento))
                        {
                            DocumentoIngresso d = AppManager.DDTIngresso.GetItem(s.IdDocumento);
                            if (d is DocumentoIngresso)
                                await Navigation.PushAsync(new NewDocIngressoTabbedPage(AppManager.DDTIngresso.Duplica(d)));
                            d = null;
                        }
                        else await Navigation.PushAsync(new NewArrivoPage(AppManager.Arrivi.Duplica(a)));
                        a = null;
                    }
                }
                else if (s.Operazione == "Scarico")
                {
                    // For an outgoing row, an attached document takes precedence over the
                    // weighing.
                    if (!string.IsNullOrEmpty(s.IdDocumento))
                    {
                        DocumentoUscita d = AppManager.DDTUscita.GetItem(s.IdDocumento);
                        if (d is DocumentoUscita)
                            await Navigation.PushAsync(new NewDocUscitaTabbedPage(AppManager.DDTUscita.Duplica(d)));
                        d = null;
                    }
                    else if (!string.IsNullOrEmpty(s.IdPesata))
                    {
                        var p = AppManager.Pesate.GetItem(s.IdPesata);
                        if (p is Pesata)
                            await Navigation.PushAsync(new SelectStockPage(AppManager.Pesate.Duplica(p)));
                        p = null;
                    }
                }
                // Clearing the selection lets the same row be tapped again. The resulting event
                // carries null, which the type check ignores.
                LottiListView.SelectedItem = null;
            }
        }
    }
}
