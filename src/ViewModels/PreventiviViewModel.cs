/*
 * Quote list that also gives the next yearly number and deletes a quote through the list's delete
 * message.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class PreventiviViewModel : ItemsViewModel<PreventivoServizi>
    {
        public PreventiviViewModel()
        {
            Title = "Preventivi";
            SubscribeString = "Preventivo";
            DataStoreName = "UWP_Preventivi";
        }

        //Numero successivo all'ultimo preventivo dell'anno
        public int GetNextNumeroDocumento(int anno)
        {
            // DefaultIfEmpty yields 0 for a year without quotes, so numbering starts at 1; with 3
            // and 7 the result is 8.
            return Items.Where(o => o.Data.Year == anno).Select(o => o.Numero).DefaultIfEmpty().Max() + 1;
        }

        public void EliminaDocumento(PreventivoServizi documento)
        {
            MessagingCenter.Send(documento, "Delete" + SubscribeString);
        }
    }
}
