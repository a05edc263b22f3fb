using MelleZo.Models.Documenti;
using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    //Contratto di servizi: generale, pagamenti previsti e condizioni sullo stesso contratto
    public class NewContrattoTabbedPage : TabbedPage
    {
        public NewContrattoTabbedPage() : this(new NewContrattoPage())
        {
        }

        public NewContrattoTabbedPage(Contratto contratto) : this(Apri(contratto))
        {
        }

        NewContrattoTabbedPage(NewContrattoPage generale)
        {
            Title = "Contratto";
            Children.Add(generale);
            // All three tabs share the same Contratto instance, so edits in any tab change one
            // contract.
            Children.Add(new PagamentiContrattoPage(generale.Item));
            Children.Add(new CondizioniPage(generale.Item));
        }

        //la pagina generale crea il suo contratto: le si dà quello da modificare e si rileggono i legami
        static NewContrattoPage Apri(Contratto contratto)
        {
            var generale = new NewContrattoPage();
            // Item is a plain property with no change notification. Only resetting the context
            // makes bindings pick up the replaced contract.
            generale.BindingContext = null;
            generale.Item = contratto;
            generale.BindingContext = generale;
            return generale;
        }
    }
}
