using MelleZo.Models;
using MelleZo.Views.GARVEVEX;
using System;
using Xamarin.Forms;

namespace MelleZo.Views.BW
{
    // Scheda corso: dati generali, argomenti e preiscrizioni dello stesso corso
    public class NewCorsoTabbedPage : TabbedPage
    {
        public event EventHandler<Corso> Salva;

        public NewCorsoTabbedPage(Corso corso)
        {
            var dati = corso == null ? new NewCorsoPage() : new NewCorsoPage(corso);
            // For a new course NewCorsoPage creates the Corso, so corso is taken back from it. All
            // three tabs then share one instance.
            corso = dati.Item;
            var argomenti = new ArgomentiPage(corso);
            // Both tabs save through the same handler.
            dati.Salva += Page_Salva;
            argomenti.Salva += Page_Salva;

            Title = corso.Descrizione;
            Children.Add(dati);
            Children.Add(argomenti);
            Children.Add(new PreiscrizionePage(corso));
        }

        // Salva il corso in archivio (nuovo o modificato) e torna alla lista
        async void Page_Salva(object sender, Corso corso)
        {
            AppManager.Corsi.SalvaDocumento(corso);
            Salva?.Invoke(this, corso);
            await Navigation.PopAsync();
        }
    }
}
