/*
 * Opens a client in three tabs that all receive the same Cliente, so edits made in any tab land on
 * one object. The parameterless form makes a new client with a fresh Id, the next code from
 * AppManager.Clienti, and IsNuovo set, which the first tab receives as its new flag.
 */
using System;
using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Views
{
    // Scheda cliente: anagrafica, indirizzi di spedizione e contatti
    public class NewClienteTabbedPage : TabbedPage
    {
        public NewClienteTabbedPage()
            : this(new Cliente { Id = Guid.NewGuid().ToString(), Codice = AppManager.Clienti.GetNextCode(), IsNuovo = true })
        {
        }

        public NewClienteTabbedPage(Cliente cliente)
        {
            Title = cliente.Nome ?? "Nuovo cliente";
            Children.Add(new NewClientePage(cliente, cliente.IsNuovo));
            Children.Add(new IndirizziPage(cliente));
            Children.Add(new BW.ContattiPage(cliente) { Title = "Contatti" });
        }
    }
}
