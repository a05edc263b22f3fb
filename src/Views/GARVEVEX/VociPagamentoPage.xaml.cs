/*
 * Creates or edits one payment entry, binding the page to itself so the XAML can reach Item and
 * the Definitivo flags. One constructor builds a new entry with a fresh GUID id, and the other
 * edits the entry it is given in place. Saving validates the entry, raises Salva with it, then
 * pops the page.
 */
using MelleZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VociPagamentoPage : ContentPage
    {
        public VocePagamento Item { get; set; }
        private bool nuovo;
        public bool Definitivo { get; set; }
        /// <summary>
        /// Inverse of Definitivo for binding; setting it flips Definitivo.
        /// </summary>
        public bool NonDefinitivo { get { return !Definitivo; } set { Definitivo = !value; } }
        public event EventHandler<VocePagamento> Salva;

        public VociPagamentoPage(bool definitivo = false)
        {
            InitializeComponent();
            Definitivo = definitivo;
            Item = new VocePagamento { Id = Guid.NewGuid().ToString() };
            nuovo = true;
            this.AddCommonToolbar();
            BindingContext = this;
            Title = "Nuova voce di pagamento";
        }

        public VociPagamentoPage(VocePagamento voce, bool definitivo)
        {
            InitializeComponent();
            Definitivo = definitivo;
            Item = voce;
            // Changes the caller's object: a definitive entry with no due date gets today's date.
            if (definitivo && voce.Scadenza == null)
                voce.Scadenza = DateTime.Today;
            this.AddCommonToolbar();
            BindingContext = this;
            Title = "Modifica voce di pagamento";
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var selection = sender as ToolbarItem;
            // Any toolbar item whose text is not "Salva" does nothing.
            if (selection.Text == "Salva")
            {
                string msg = "";
                // Checks run in order and only the first failure is shown; for example, an empty
                // Cosa with zero Importo reports only the description.
                if (string.IsNullOrEmpty(Item.Cosa))
                    msg = "Inserire la descrizione del pagamento";
                else if (Item.Importo == 0)
                    msg = "Inserire l'importo";
                else if (Definitivo && Item.Scadenza == null)
                    msg = "Inserire la scadenza";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }

                // Subscribers receive the same Item instance, not a copy.
                Salva?.Invoke(this, Item);
                await Navigation.PopAsync();
            }
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            // Reuses the toolbar handler, so this button saves only while save's Text is "Salva".
            ToolbarItem toolbarItem = save;
            ToolbarItem_Clicked(toolbarItem, null);
        }
    }
}
