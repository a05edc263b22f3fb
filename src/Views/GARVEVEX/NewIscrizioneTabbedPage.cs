using MelleZo.Models;
using System;
using Xamarin.Forms;

namespace MelleZo.Views.GARVEVEX
{
    // Preiscrizione a un corso: si sceglie un corsista esistente o se ne crea uno nuovo
    public class NewIscrizioneTabbedPage : TabbedPage
    {
        public event EventHandler<Preiscrizione> Iscrizione;

        public NewIscrizioneTabbedPage(string idCorso)
        {
            Title = "Preiscrizione";
            // The list tab comes first and the new corsista tab second.
            Children.Add(new CorsistiPage(true, idCorso));
            Children.Add(new NewCorsistaPage());
        }

        // la lista (scelta) o il nuovo corsista (salva) mandano il corsista e tornano indietro da sé
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A pick from the list and a save of a new corsista both lead to a preiscrizione.
            MessagingCenter.Subscribe<Corsista>(this, "SelectCorsista", Iscrivi);
            MessagingCenter.Subscribe<Corsista>(this, "AddCorsista", Iscrivi);
        }

        void Iscrivi(Corsista corsista)
        {
            // Each message builds a new preiscrizione for one participant dated today. Without a
            // handler nothing happens.
            Iscrizione?.Invoke(this, new Preiscrizione
            {
                Id = Guid.NewGuid().ToString(),
                Corsista = corsista,
                Partecipanti = 1,
                Data = DateTime.Today
            });
        }

        /// <summary>
        /// Pushing a page over this one also drops the subscriptions until it reappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Corsista>(this, "SelectCorsista");
            MessagingCenter.Unsubscribe<Corsista>(this, "AddCorsista");
        }
    }
}
