/*
 * Shows a purchase document in three tabs that all receive the same DocumentoIngresso, so their
 * edits share one object. A new document gets a fresh Id, the given causale, Nuovo set, and the
 * current time for both Data and DataCreazione.
 */
using MelleZo.Models.Documenti;
using System;
using Xamarin.Forms;

namespace MelleZo.Views
{
    //Documento di acquisto: generale, imballi e pagamenti sullo stesso documento
    public class NewDocIngressoTabbedPage : TabbedPage
    {
        public NewDocIngressoTabbedPage(CausaleDocumentoIngresso causale) : this(new DocumentoIngresso
        {
            Id = Guid.NewGuid().ToString(),
            Data = DateTime.Now,
            Causale = causale,
            Nuovo = true,
            DataCreazione = DateTime.Now
        })
        {
        }

        public NewDocIngressoTabbedPage(DocumentoIngresso item)
        {
            // New documents are titled Nuovo documento; existing ones show their
            // RiferimentoString.
            Title = item.Nuovo ? "Nuovo documento" : item.RiferimentoString;
            Children.Add(new NewDocIngressoPage(item));
            Children.Add(new NewDocIngressoImballiPage(item));
            Children.Add(new NewDocIngressoPagamentiPage(item));
        }
    }
}
