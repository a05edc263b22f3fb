/*
 * Keeps the list of contracts, numbers them within each year, deletes them through the message bus
 * and builds a new contract from a quote or from another contract. CreaContratto only builds and
 * numbers the object and does not send it to the store, so the caller still has to save it.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class ContrattiViewModel : ItemsViewModel<Contratto>
    {
        public ContrattiViewModel()
        {
            Title = "Contratti";
            SubscribeString = "Contratto";
            DataStoreName = "UWP_Contratti";
        }

        //Numero successivo all'ultimo contratto dell'anno
        public int GetNextNumeroDocumento(int anno)
        {
            // DefaultIfEmpty makes a year with no contracts give 0, so the first number is 1. If a
            // year holds numbers 3 and 7, the next number is 8.
            return Items.Where(o => o.Data.Year == anno).Select(o => o.Numero).DefaultIfEmpty().Max() + 1;
        }

        public void EliminaDocumento(Contratto documento)
        {
            // This only sends the Delete message. The handler that InitAsync subscribed removes
            // the contract from the store and then from Items.
            MessagingCenter.Send(documento, "Delete" + SubscribeString);
        }

        //Nuovo contratto con cliente, servizi, condizioni e pagamenti del preventivo (o del contratto copiato)
        public Contratto CreaContratto(PreventivoServizi preventivo)
        {
            var copia = Serializzatore<PreventivoServizi>.BinaryClone(preventivo);
            var contratto = new Contratto
            {
                Id = Guid.NewGuid().ToString(),
                Data = DateTime.Today,
                DataScadenza = DateTime.Today.AddDays(364),
                Nuovo = true,
                IsServizio = true,
                DataCreazione = DateTime.Now,
                Cliente = copia.Cliente,
                SegnalatoDa = copia.SegnalatoDa,
                Servizi = copia.Servizi,
                Condizioni = copia.Condizioni,
                PagamentiPrevisti = copia.PagamentiPrevisti,
                Sconto = copia.Sconto,
                CostiAccessori = copia.CostiAccessori,
                Ritenuta = copia.Ritenuta,
                Rivalsa = copia.Rivalsa,
                Note = copia.Note,
                RiferimentoPreventivo = preventivo is Contratto c ? c.RiferimentoPreventivo : preventivo.Id
            };
            // The number is worked out from the contracts already in Items, and the new contract
            // is not among them until it is saved.
            contratto.Numero = GetNextNumeroDocumento(contratto.Data.Year);
            return contratto;
        }
    }
}
