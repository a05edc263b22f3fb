using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Menu "Amministrazione" del cruscotto BW: rate dei documenti, voci di pagamento e aule
    public class AmministrazionePage : TabbedPage
    {
        public AmministrazionePage()
        {
            Title = "Amministrazione";
            Children.Add(new PagmentiUscitaPage());
            Children.Add(new VociPagamentoPage());
            Children.Add(new AulePage());
        }
    }
}
