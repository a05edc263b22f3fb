using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpostaSoldiPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Set to true only by the parameterless constructor. It chooses between the Add and Edit
        /// messages on save, and it allows the default account and amount to be filled in when the
        /// page first appears.
        /// </summary>
        bool _nuova;
        public SpostaSoldiPage()
        {
            InitializeComponent();
            _nuova = true;
            Item = new PrimaNotaItem() { Id = Guid.NewGuid().ToString(), Data = DateTime.Today, Causale = "Versamento Banca", Metodo = "Diversi" };
            this.AddCommonToolbar();
        }

        /// <summary>
        /// Opens an existing note for editing. _nuova stays false, so OnAppearing never replaces
        /// the note's account or amount.
        /// </summary>
        public SpostaSoldiPage(PrimaNotaItem nota)
        {
            InitializeComponent();
            Item = nota;
            this.BindingContext = this;
            this.AddCommonToolbar();
        }
        public PrimaNotaItem Item { get; set; }
        /// <summary>
        /// OnAppearing runs again each time the page comes back to the top of the navigation stack,
        /// so this flag makes the defaults apply only once.
        /// </summary>
        bool primaVolta = true;
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (primaVolta && _nuova)
            {
                primaVolta = false;
                if (ContiId.Count > 0)
                {
                    Item.IdConto = ContiId[0].Id;

                    // The entries returned for the first account over today's range are reduced to
                    // the sum of Avere minus Dare, and that sum becomes the amount to move. For
                    // example, entries of Avere 100 and Dare 30 give Dare = 70.
                    List<PrimaNotaItem> list = await AppManager.PrimaNota.GetContoEconomico(DateTime.Today, DateTime.Today, ContiId[0]);
                    Item.Dare = (from o in list select o.Avere - o.Dare).Sum();
                }
            }
            // BindingContext is set after the await, so the bindings read the account and amount
            // assigned above.
            this.BindingContext = this;
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                string msg = "";
                // The checks run in order, and only the first failing one sets the message.
                if (string.IsNullOrEmpty(Item.IdConto))
                    msg = "Inserire il conto dell'operazione.";
                else if (string.IsNullOrEmpty(Item.Causale))
                    msg = "Inserire la causale.";
                else if (Item.Avere == 0.0M && Item.Dare == 0.0M)
                    msg = "Impostare Dare o Avere";
                else if (string.IsNullOrEmpty(Item.IdConto))
                    msg = "Impostare il conto da cui prelevare.";
                else if (string.IsNullOrEmpty(Item.IdContoDest))
                    msg = "Impostare il conto su cui versare.";
                else if (Item.IdConto == Item.IdContoDest)
                    msg = "Il conto di destinazione non può essere quello di prelievo.";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }

                // The stored note is read before the messages are sent, so its values can locate
                // the counterpart entry created by an earlier save.
                PrimaNotaItem vecchia = AppManager.PrimaNota.GetItem(Item.Id);
                if (_nuova)
                    MessagingCenter.Send(this.Item, "AddPrimaNota");
                else
                    MessagingCenter.Send(this.Item, "EditPrimaNota");

                // Item is the withdrawal, and a clone becomes the deposit. For example, Dare 500
                // from account A to account B gives a clone on B with Avere 500 and Dare 0.
                PrimaNotaItem nota = Serializzatore<PrimaNotaItem>.BinaryClone(Item);
                nota.IdConto = Item.IdContoDest;
                nota.Avere = Item.Dare;
                nota.Dare = 0.0M;
                // When vecchia is null the predicate is false for every item, so a new Guid is
                // used. A match supplies its Id, so the Edit message targets that existing entry.
                nota.Id = AppManager.PrimaNota.Items.FirstOrDefault(o => vecchia != null && o.IdConto == vecchia.IdContoDest && o.IdContoDest == vecchia.IdContoDest && o.Data == vecchia.Data && o.Causale == vecchia.Causale && o.Avere == vecchia.Dare)?.Id ?? Guid.NewGuid().ToString();
                if (_nuova)
                    MessagingCenter.Send(nota, "AddPrimaNota");
                else
                    MessagingCenter.Send(nota, "EditPrimaNota");
                if (_nuova)
                {
                    //scheda della prima nota, la pagina resta aperta: il prossimo spostamento è un altro movimento, con i dati di questo
                    Item = Serializzatore<PrimaNotaItem>.BinaryClone(Item);
                    // A fresh Id keeps the next movement from overwriting the one just saved.
                    Item.Id = Guid.NewGuid().ToString();
                    OnPropertyChanged(nameof(Item));
                }

                await Navigation.PopAsync();
            }
            else if (sender == elimina)
            {
                bool answer = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (answer)
                {
                    MessagingCenter.Send(this.Item, "DeletePrimaNota");
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// A new list is built from AppManager.Conti on every access.
        /// </summary>
        public List<Conto> ContiId => AppManager.Conti.Items.ToList();

        /// <summary>
        /// Removes this page's subscriptions to the two selection messages.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
        }
    }

}
