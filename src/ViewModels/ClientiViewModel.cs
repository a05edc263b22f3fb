/*
 * Holds the customers and proposes the next seven-digit customer code.
 */
using MelleZo.Models;
using System;
using System.Linq;

namespace MelleZo.ViewModels
{
    public class ClientiViewModel : ItemsViewModel<Cliente>
    {
        public ClientiViewModel()
        {
            Title = "Clienti";
            SubscribeString = "Cliente";
            DataStoreName = "UWP_Clienti";
        }

        internal string GetNextCode()
        {
            if (Items.Count == 0)
                return 1.ToString().PadLeft(7, '0');
            else
            {
                // Codes that don't parse count as 0, so "0000041" and "A12" give 41 + 1 = 42,
                // returned as "0000042".
                int cod = Items.Max(o => Int32.TryParse(o.CodiceCliente, out var codice) ? codice : 0) + 1;
                return cod.ToString().PadLeft(7, '0');
            }
        }
    }
}
