using Xamarin.Forms;

namespace MelleZo.Views
{
    // Pagamenti: scadenziario, sospesi dei clienti e dei fornitori
    public class ScadenziarioTabbedPage : TabbedPage
    {
        public ScadenziarioTabbedPage()
        {
            Title = "Pagamenti";
            // Built with the default arguments, so this tab shows only the items in the "In
            // Scadenza" view.
            Children.Add(new ScadenziarioPage());
            Children.Add(new SospesiPage());
            Children.Add(new SospesiFornitoriPage());
        }
    }
}
