using MelleZo.Models.Documenti;
using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Preventivo di servizi: generale, condizioni e pagamenti previsti sullo stesso preventivo
    public class NewPreventivoTabbedPage : TabbedPage
    {
        public NewPreventivoTabbedPage() : this(new NewPreventivoPage())
        {
        }

        public NewPreventivoTabbedPage(PreventivoServizi preventivo) : this(Apri(preventivo))
        {
        }

        NewPreventivoTabbedPage(NewPreventivoPage generale)
        {
            Title = "Preventivo";
            Children.Add(generale);
            // The conditions and payments tabs receive generale.Item when they are built and hold
            // that object. Apri must finish setting Item before this runs, and reassigning Item
            // later leaves those tabs on the old object.
            Children.Add(new CondizioniPage(generale.Item));
            Children.Add(new NewPagamentiPage(generale.Item));
        }

        //la pagina generale crea il suo preventivo: le si dà quello da modificare e si rileggono i legami
        static NewPreventivoPage Apri(PreventivoServizi preventivo)
        {
            var generale = new NewPreventivoPage();
            generale.BindingContext = null;
            generale.Item = preventivo;
            generale.BindingContext = generale;
            return generale;
        }
    }
}
