/*
 * Tabbed editor for a BW outgoing document: its four child pages share one DocumentoUscita, either
 * passed in or created for a given causale.
 */
using MelleZo.Models.Documenti;
using MelleZo.Views.GARVEVEX;
using System;
using Xamarin.Forms;

namespace MelleZo.Views.BW
{
    //Documento BW (fattura pro forma di servizi e prodotti): righe, pagamenti, spedizione e rate sullo stesso documento
    public class NewDocUscitaBWTabbedPage : TabbedPage
    {
        /// <summary>
        /// Builds a fresh document, then chains to the document constructor.
        /// </summary>
        public NewDocUscitaBWTabbedPage(CausaleDocumentoUscita causale) : this(NuovoDocumento(causale))
        {
        }

        public NewDocUscitaBWTabbedPage(DocumentoUscita doc)
        {
            Title = "Documento";
            Children.Add(new NewDocServiziUscitaBWPage(doc));
            Children.Add(new NewDocUscitaPagamentiBWPage(doc));
            Children.Add(new NewDocUscitaSpedizioneBWPage(doc));
            Children.Add(new PagmentiUscitaPage(doc));
        }

        static DocumentoUscita NuovoDocumento(CausaleDocumentoUscita causale)
        {
            var doc = new DocumentoUscita { Id = Guid.NewGuid().ToString(), Data = DateTime.Now, Causale = causale, Nuovo = true, IsServizio = true, DataCreazione = DateTime.Now };
            // Numbered from the pro forma list by causale and the current year; the id is a new
            // GUID and the document is flagged Nuovo.
            doc.Numero = AppManager.FattureProForma.GetNextNumeroDocumento(doc.Causale, doc.Data.Year);
            return doc;
        }
    }
}
