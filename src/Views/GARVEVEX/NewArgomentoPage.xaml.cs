/*
 * Edit page for a course topic, bound to itself. The caller supplies the topic and the Completa
 * flag, and gets the edited topic back through Salva before the page closes.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    // Argomento (lezione) di un corso: modulo, argomenti, ore; completa anche data, orario e docente
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewArgomentoPage : ContentPage
    {
        public Argomento Item { get; set; }
        public bool Completa { get; set; }

        public event EventHandler<Argomento> Salva;

        public NewArgomentoPage(Argomento argomento, bool completa)
        {
            InitializeComponent();
            Item = argomento;
            Completa = completa;
            Title = "Argomento";
            BindingContext = this;
        }

        async void Docente_Clicked(object sender, EventArgs e)
        {
            // Subscribed just before the collaborator list opens and removed on the first
            // selection, so only one chosen teacher is applied.
            MessagingCenter.Subscribe<Collaboratore>(this, "SelectCollaboratore", docente =>
            {
                MessagingCenter.Unsubscribe<Collaboratore>(this, "SelectCollaboratore");
                Item.Docente = docente;
                // Raised for Item so that bindings reread the teacher on the same Argomento.
                OnPropertyChanged("Item");
            });
            await Navigation.PushAsync(new BW.CollaboratoriBWPage(true));
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Salva?.Invoke(this, Item);
            await Navigation.PopAsync();
        }
    }
}
