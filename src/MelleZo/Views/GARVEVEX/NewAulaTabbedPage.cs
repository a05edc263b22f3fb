using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Aula: dati dell'aula e corsisti
    public class NewAulaTabbedPage : TabbedPage
    {
        public NewAulaTabbedPage(Aula aula)
        {
            Title = aula.CodiceUnivoco;
            Children.Add(new NewAulaPage(aula));
        }
    }
}
