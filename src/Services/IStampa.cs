/*
 * Internal printing contract: a Lotto or a DocumentoUscita label with a copy count, one Item
 * printed or sent to a Contatto, or a titled list. Each call takes the parent Page and returns
 * Task<bool>.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelleZo.Models;
using MelleZo.Models.Documenti;
using Xamarin.Forms;

namespace MelleZo.Services
{
    interface IStampa
    {
         Task<bool> Stampa(Lotto page, Page parent, int numcopies);

         Task<bool> StampaEtichetta(DocumentoUscita doc, Page parent, int numcopies);

         Task<bool> Stampa(Item item, Contatto destinatario, Page parent);

         Task<bool> Invia(Item item, Contatto destinatario, Page parent);

         Task<bool> Stampa(List<Item> list, string titolo, string sottotitolo, Contatto destinatario, Page parent);
    }
}
