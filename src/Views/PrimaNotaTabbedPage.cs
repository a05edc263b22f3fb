using Xamarin.Forms;

namespace MelleZo.Views
{
    // Prima nota: movimenti, incassi e pagamenti differiti, spostamento tra conti, report giornaliero
    public class PrimaNotaTabbedPage : TabbedPage
    {
        public PrimaNotaTabbedPage()
        {
            Title = "Prima Nota";
            Children.Add(new PrimaNotaPage());
            // Tab order is fixed here; the two PagamentiDifferitiPage tabs differ only in the flag
            // they are given.
            Children.Add(new PagamentiDifferitiPage(true));
            Children.Add(new PagamentiDifferitiPage(false));
            Children.Add(new SpostaSoldiPage { Title = "Sposta soldi" });
            Children.Add(new ReportGiornalieroPage());
        }
    }
}
