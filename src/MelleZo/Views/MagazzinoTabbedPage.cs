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
            Children.Add(new StockControlPage());
            Children.Add(new ControlloLottoPage());
            Children.Add(new SelectFornitoreInternoPage());
        }
    }
}
