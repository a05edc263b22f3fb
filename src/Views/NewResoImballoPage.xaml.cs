/*
 * Lets the user create or edit one returned-packaging record for a supplier and publish it on
 * save. The packaging can be typed as a code or picked on an ImballiPage, which answers through a
 * one-shot MessagingCenter subscription. Both routes go through SetImballo, which copies the code
 * and unit deposit into Item. Saving sends an add or edit message, chosen by which constructor
 * built the page, then pops it.
 */
using MelleZo.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewResoImballoPage : ContentPage, ICleanUp
    {
        public ImballoReso Item { get; set; }

        /// <summary>
        /// Set to true only by the new-record constructor; the edit constructor leaves it false, so
        /// saving sends EditImballoReso.
        /// </summary>
        bool nuovo;
        public NewResoImballoPage(Fornitore fornitore)
        {
            InitializeComponent();

            Item = new ImballoReso() { IdFornitore = fornitore.Id, Id = Guid.NewGuid().ToString(), Data = DateTime.Today, Causale = CausaleImballaggio.ResoConCauzione };
            nuovo = true;
            BindingContext = this;
            this.AddCommonToolbar();
        }

        public NewResoImballoPage(Fornitore fornitore, ImballoReso imballo)
        {
            InitializeComponent();

            Item = imballo;
            BindingContext = this;
            this.AddCommonToolbar();
        }

        private void entry_imballo_TextChanged(object sender, TextChangedEventArgs e)
        {
            string code = e.NewTextValue ?? "";
            // The input is upper-cased before an exact match, so typing ab1 finds a code stored as
            // AB1. No match yields null, which SetImballo turns into a cleared packaging, zero
            // deposit and red text.
            Imballo b = AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == code.ToUpper());
            SetImballo(b);   
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == save)
            {
                if (nuovo) MessagingCenter.Send(Item, "AddImballoReso");
                else MessagingCenter.Send(Item, "EditImballoReso");

                await Navigation.PopAsync();
            }
        }

        private async void Imballo_Clicked(object sender, EventArgs e)
        {
            // The subscription is made before the picker is pushed. The handler unsubscribes on
            // its first message, so each tap listens only once, and it ignores the message if this
            // page has left the stack.
            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", (Imballo select) =>
            {
                MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
                if(!Navigation.NavigationStack.Contains(this)) return;
                if (select != null)
                {
                    SetImballo(select);
                }
            });
            await this.Navigation.PushAsync(new ImballiPage(true));
        }

        private void SetImballo(Imballo select)
        {
            if (Item == null)
                return;

            if (select == null)
            {
                Item.Imballo = null;
                Item.CauzioneUnitaria = 0;
                entry_imballo.TextColor = Color.Red;
            }
            else
            {
                Item.Imballo = select;
                Item.CodiceImballo = select.Codice;
                Item.CauzioneUnitaria = select.Cauzione;
                entry_imballo.TextColor = Color.Green;
                // Choosing or typing a valid code resets the package count to 0.
                colli_entry.Text = "0";
            }
            OnPropertyChanged("Item");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Passing save as the sender lets this call pass the sender check in
            // ToolbarItem_Clicked.
            ToolbarItem_Clicked(save, null);
        }

        private void entry_imballo_OnReturnPressed(object sender, EventArgs e)
        {
            colli_entry.Focus();
        }

        private void entry_imballo_OnReturnPressed_1(object sender, EventArgs e)
        {
            colli_entry.Focus();
        }

        public void CleanUp()
        {
            // Drops a pending picker subscription when the page is discarded without a selection.
            MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
        }
    }
}
