using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Views
{
    // Situazione di un cliente o fornitore: contabile e imballaggi
    public class SituazioneTabbedPage : TabbedPage
    {
        /// <summary>
        /// Both tabs receive the same Fornitore instance, and its name becomes the tab page title.
        /// </summary>
        public SituazioneTabbedPage(Fornitore fornitore)
        {
            Title = fornitore.Nome;
            Children.Add(new SituazioneContabilePage(fornitore));
            Children.Add(new SituazioneImballiPage(fornitore));
        }
    }
}
