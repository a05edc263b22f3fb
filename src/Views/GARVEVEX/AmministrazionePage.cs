using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Menu "Amministrazione" del cruscotto BW: le aule
    public class AmministrazionePage : TabbedPage
    {
        /// <summary>
        /// The only tab is AulePage, opened in normal, non-selection mode.
        /// </summary>
        public AmministrazionePage()
        {
            Title = "Amministrazione";
            Children.Add(new AulePage());
        }
    }
}
