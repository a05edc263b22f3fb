/*
 * Gathers five warehouse pages as tabs, in a fixed order with the first shown on opening; only the
 * two control pages get their tab titles here.
 */
using Xamarin.Forms;

namespace MelleZo.Views
{
    // Magazzino: situazione, lotti in esaurimento, controllo giacenze, controllo lotto, lotti interni
    public class MagazzinoTabbedPage : TabbedPage
    {
        public MagazzinoTabbedPage()
        {
            Title = "Magazzino";
            Children.Add(new MagazzinoPage());
            Children.Add(new StockListPage());
            Children.Add(new StockControlPage { Title = "Controllo giacenze" });
            Children.Add(new ControlloLottoPage { Title = "Controllo lotto" });
            Children.Add(new SelectFornitoreInternoPage());
        }
    }
}
