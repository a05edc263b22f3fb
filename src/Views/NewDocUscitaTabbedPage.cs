/*
 * Shows an outgoing document in four tabs that all share one DocumentoUscita. For a new document,
 * NuovoDocumento sets a fresh Id, the current time for Data and DataCreazione, and Nuovo, then
 * asks for the next number.
 */
using MelleZo.Models.Documenti;
using System;
using Xamarin.Forms;

namespace MelleZo.Views
{
    //Documento in uscita: generale, imballi, pagamenti e spedizione sullo stesso documento
    public class NewDocUscitaTabbedPage : TabbedPage
    {
        public NewDocUscitaTabbedPage(CausaleDocumentoUscita causale) : this(NuovoDocumento(causale))
        {
        }

        public NewDocUscitaTabbedPage(DocumentoUscita doc)
        {
            Title = "Documento in uscita";
            Children.Add(new NewDocUscitaPage(doc));
            Children.Add(new NewDocUscitaImballiPage(doc));
            Children.Add(new NewDocUscitaPagamentiPage(doc));
            Children.Add(new NewDocUscitaSpedizionePage(doc));
        }

        static DocumentoUscita NuovoDocumento(CausaleDocumentoUscita causale)
        {
            var doc = new DocumentoUscita { Id = Guid.NewGuid().ToString(), Data = DateTime.Now, Causale = causale, Nuovo = true, DataCreazione = DateTime.Now };
            // Numbering is per causale and per year of Data. Data must therefore be set before
            // this call, as the initializer above does, so the current year is used.
            doc.Numero = AppManager.DDTUscita.GetNextNumeroDocumento(doc.Causale, doc.Data.Year);
            return doc;
        }
    }
}
