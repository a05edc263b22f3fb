/*
 * Keeps weighings linked to outgoing documents and lists the sales weighings that still lack one.
 * After a DocumentoUscita is added, edited or deleted, Registra compares the document's weighing
 * list with the weighings that point to it. It then sends an edit message for each link that must
 * change.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class PesateViewModel : ItemsViewModel<Pesata>
    {
        public PesateViewModel()
        {
            Title = "Pesate";
            SubscribeString = "Pesata";
            DataStoreName = "UWP_Pesate";

            // Add and edit pass the document's current list; delete passes null.
            MessagingCenter.Subscribe<DocumentoUscita>(this, "PostAddDocUscita", doc => Registra(doc, doc.Pesate));
            MessagingCenter.Subscribe<DocumentoUscita>(this, "PostEditDocUscita", doc => Registra(doc, doc.Pesate));
            MessagingCenter.Subscribe<DocumentoUscita>(this, "PostDeleteDocUscita", doc => Registra(doc, null));
        }

        //Le pesate del documento salvato ne prendono il riferimento; quelle tolte dal documento, o del documento eliminato, tornano da registrare
        void Registra(DocumentoUscita doc, IEnumerable<Pesata> pesate)
        {
            // A null list becomes empty, so only weighings already pointing at the document are
            // selected, and each one is unlinked.
            var ids = pesate?.Select(o => o.Id).ToList() ?? new List<string>();
            foreach (var item in Items.Where(o => ids.Contains(o.Id) || o.IdDocumento == doc.Id).ToList())
            {
                bool nel = ids.Contains(item.Id);
                // No edit is sent when a listed weighing already holds the same document id, type,
                // number and date.
                if (nel && item.IdDocumento == doc.Id && item.TipoDocumento == doc.Causale && item.NumeroDocumento == doc.NumeroDocumento && item.DataDocumento == doc.Data)
                    continue;
                // The changes go on the result of Duplica, not on the item taken from Items.
                var pesata = Duplica(item);
                pesata.IdDocumento = nel ? doc.Id : null;
                pesata.TipoDocumento = nel ? doc.Causale : CausaleDocumentoUscita.NonSpecificato;
                pesata.NumeroDocumento = nel ? doc.NumeroDocumento : null;
                pesata.DataDocumento = nel ? doc.Data : (DateTime?)null;
                MessagingCenter.Send(pesata, "Edit" + SubscribeString);
            }
        }

        //Pesate di vendita non ancora in un documento (o nel documento includedoc)
        public List<Pesata> GetPesateNonRegistrati(string includedoc = null)
        {
            return Items.Where(o => o.Attivo && (string.IsNullOrEmpty(o.IdDocumento) || o.IdDocumento == includedoc) && o.Causale == CausalePesata.Vendita).ToList();
        }

        //Pesate di vendita del periodo non ancora in un documento
        internal List<Pesata> GetPesateNonRegistrati(DateTime dataIni, DateTime dataFin, bool fatture = true, bool ricevute = false)
        {
            // Example: 1 to 31 March gives ini = 1 March 00:00 and fin = 1 April 00:00, so
            // weighings late on 31 March still count.
            DateTime fin = dataFin.Date.AddDays(1);
            DateTime ini = dataIni.Date;
            return GetPesateNonRegistrati().Where(o => o.Data < fin && o.Data >= ini).ToList();
        }
    }
}
