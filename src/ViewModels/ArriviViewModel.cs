/*
 * Keeps the list of arrivals and keeps each arrival's document link in step with incoming
 * documents. It listens for the Post messages that ItemsViewModel sends after a DocumentoIngresso
 * is added, edited or deleted. For each arrival whose link must change, it sends an Edit message
 * carrying a changed copy, and the base Edit handler saves and re-sorts that copy. It also finds a
 * supplier's latest lot for an article and lists the arrivals that have no document yet.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class ArriviViewModel : ItemsViewModel<Arrivo>
    {
        public ArriviViewModel()
        {
            Title = "Arrivi";
            SubscribeString = "Arrivo";
            DataStoreName = "UWP_Arrivi";

            // Add and Edit pass the document's current arrivals, while Delete passes null so that
            // every arrival still pointing at the document is unlinked.
            MessagingCenter.Subscribe<DocumentoIngresso>(this, "PostAddDocIngresso", doc => Registra(doc, doc.Arrivi));
            MessagingCenter.Subscribe<DocumentoIngresso>(this, "PostEditDocIngresso", doc => Registra(doc, doc.Arrivi));
            MessagingCenter.Subscribe<DocumentoIngresso>(this, "PostDeleteDocIngresso", doc => Registra(doc, null));
        }

        //Gli arrivi del documento salvato ne prendono il riferimento; quelli tolti dal documento, o del documento eliminato, tornano da registrare
        void Registra(DocumentoIngresso doc, IEnumerable<Arrivo> arrivi)
        {
            // A null list gives no ids, so only arrivals whose IdDocumento equals the document's
            // Id are picked, and each of them is cleared.
            var ids = arrivi?.Select(o => o.Id).ToList() ?? new List<string>();
            // ToList takes a snapshot first, so the loop does not walk Items while the Edit
            // handlers it triggers remove and reinsert entries.
            foreach (var item in Items.Where(o => ids.Contains(o.Id) || o.IdDocumento == doc.Id).ToList())
            {
                bool nel = ids.Contains(item.Id);
                // An arrival already carrying this document's id, number and date is skipped, so
                // no needless store write or Post message follows.
                if (nel && item.IdDocumento == doc.Id && item.NumeroDocumento == doc.NumeroDocumento && item.DataDocumento == doc.Data)
                    continue;
                // The change is made on a copy from Duplica, and the listed arrival is replaced
                // only when the Edit handler stores the copy.
                var arrivo = Duplica(item);
                // An arrival that is no longer in the document has its id, number and date all set
                // to null, which makes it show up again in GetArriviNonRegistrati.
                arrivo.IdDocumento = nel ? doc.Id : null;
                arrivo.NumeroDocumento = nel ? doc.NumeroDocumento : null;
                arrivo.DataDocumento = nel ? doc.Data : (DateTime?)null;
                MessagingCenter.Send(arrivo, "Edit" + SubscribeString);
            }
        }

        // ultimo lotto dell'articolo arrivato dal fornitore (gli arrivi sono in ordine dal più recente)
        internal Lotto GetLastLotto(string idfornitore, string codice)
        {
            // The first matching arrival in Items order wins. The method returns null when no
            // arrival from that supplier has a lot with this article code.
            var test = Items.FirstOrDefault(o => o.IdFornitore == idfornitore &&
            o.Lotti.FirstOrDefault(a => a.CodiceArticolo == codice) != null);
            if (test == null)
                return null;
            return test.Lotti.FirstOrDefault(a => a.CodiceArticolo == codice);
        }

        // arrivi non ancora registrati in un documento
        public List<Arrivo> GetArriviNonRegistrati()
        {
            // Both a null IdDocumento and an empty one count as not yet registered.
            return Items.Where(o => string.IsNullOrEmpty(o.IdDocumento)).ToList();
        }
    }
}
