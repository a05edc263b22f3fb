using MelleZo.Views.eFatture;
using Xamarin.Forms;

namespace MelleZo.Views
{
    // Riepilogo IVA: IVA delle vendite, riepiloghi dei documenti di vendita e di acquisto, fatture elettroniche
    public class RiepilogoIvaTabbedPage : TabbedPage
    {
        public RiepilogoIvaTabbedPage()
        {
            Title = "Riepilogo IVA";
            // Tabs appear in the order they are added, so the first page added here is the one
            // shown on opening.
            Children.Add(new RiepilogoIvaPage());
            Children.Add(new ExportDocPage());
            Children.Add(new ExportDocIngressoPage());
            Children.Add(new DocClientiPage());
            Children.Add(new DocFornitoriPage());
        }
    }
}
