using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Menu "Documenti" del cruscotto BW: preventivi, contratti, documenti in uscita e magazzino
    public class DocumentiPage : TabbedPage
    {
        /// <summary>
        /// ContrattiPage() uses the parameterless constructor, so that tab is not in selection
        /// mode.
        /// </summary>
        public DocumentiPage()
        {
            Title = "Documenti";
            Children.Add(new PreventiviPage());
            Children.Add(new ContrattiPage());
            Children.Add(new BW.DocUscitaBWPage(CausaleDocumentoUscita.Tutti));
            Children.Add(new BW.MagazzinoBWPage());
        }
    }
}
