using MelleZo.Models;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Aula: dati dell'aula e corsisti; le lezioni (data, orario, docente) si salvano con l'aula
    public class NewAulaTabbedPage : TabbedPage
    {
        public NewAulaTabbedPage(Aula aula)
        {
            Title = aula.CodiceUnivoco;
            var dati = new NewAulaPage(aula);
            var lezioni = new ArgomentiPage(aula.Corso, true);
            // Saving from the lessons tab triggers the data tab's "Salva" toolbar item, so lessons
            // are saved with the classroom. First throws if no item has that text.
            lezioni.Salva += (ss, ee) => dati.ToolbarItems.First(o => o.Text == "Salva").Activate();
            Children.Add(dati);
            Children.Add(lezioni);
        }
    }
}
