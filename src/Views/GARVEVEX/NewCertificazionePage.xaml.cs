/*
 * Page for creating or editing a Certificazione, which it hands back to listeners through
 * MessagingCenter. A null constructor argument builds a new item with defaults and marks it as
 * new. Saving copies the picker choice into Informato, sends an add or edit message, then pops the
 * page. Picking a course pushes CorsiPage and waits for a single "SelectCorso" message, which
 * CleanUp also unsubscribes.
 */
namespace MelleZo.Views.GARVEVEX
{
    using System;
    using System.Linq;
    using MelleZo.Models;
    using MelleZo.Views.BW;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCertificazionePage : ContentPage, ICleanUp
    {
        /// <summary>
        /// Set only when the constructor built the item itself; it decides whether Save sends the
        /// add or the edit message.
        /// </summary>
        private bool nuovo = false;

        public Certificazione Item { get; set; }

        public NewCertificazionePage(Certificazione item = null)
        {
            this.InitializeComponent();

            this.Item = item;
            if (item == null)
            {
                // The default expiry is one year after today.
                this.Item = new Certificazione
                {
                    Id = Guid.NewGuid().ToString(),
                    Conseguimento = System.DateTime.Today,
                    Descrizione = "Corso Completo",
                    Scadenza = System.DateTime.Today.AddYears(1),
                };
                this.nuovo = true;
            }
            // Order matters: index 0 is chosen when Informato is empty, and IndexOf maps a stored
            // text back to its slot, giving -1 if the text is not listed.
            this.Allerta = new System.Collections.Generic.List<string>();
            Allerta.Add("Non informato");
            Allerta.Add("Informato");
            Allerta.Add("Informato e declinato");
            Allerta.Add("Rimandato");
            Allerta.Add("Non attivo");

            this.Title = "Certificazione";

            // Binding to the page itself lets the XAML reach both Item and Allerta.
            this.BindingContext = this;

            if (string.IsNullOrEmpty(Item.Informato))
                alert.SelectedIndex = 0;
            else
            {
                this.alert.SelectedIndex = Allerta.IndexOf(item.Informato);
            }
        }

        public System.Collections.Generic.List<string> Allerta { get; set; }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            var toolItem = sender as ToolbarItem;

            if (toolItem.Text == "Salva")
            {
                this.Item.Informato = alert.SelectedItem.ToString();
                if (nuovo)
                    MessagingCenter.Send(Item, "AddNewCertificazione");
                else
                    MessagingCenter.Send(Item, "EditNewCertificazione");

                await this.Navigation.PopAsync();
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Subscribes before pushing the course list so the reply cannot be missed.
            MessagingCenter.Subscribe<Models.Corso>(this, "SelectCorso", (Models.Corso select) =>
            {
                // Unsubscribes first so the handler runs only once per opening of the list.
                MessagingCenter.Unsubscribe<Models.Corso>(this, "SelectCorso");
                if (!Navigation.NavigationStack.Contains(this))
                    return;

                if (select != null)
                {
                    this.Item.IdCorso = select.Id;
                    this.Item.Descrizione = select.Descrizione;
                    this.Item.Gruppo = select.Tipologia;
                    // With AnniDurata 3, Scadenza becomes three years after Conseguimento.
                    this.Item.Scadenza = this.Item.Conseguimento.AddYears(select.AnniDurata);
                    this.OnPropertyChanged("Item");
                }
            });
            await this.Navigation.PushAsync(new CorsiPage(true));
        }

        public void CleanUp()
        {
            // Drops a pending subscription if the page goes away before a course is chosen.
            MessagingCenter.Unsubscribe<Models.Corso>(this, "SelectCorso");
        }
    }
}
