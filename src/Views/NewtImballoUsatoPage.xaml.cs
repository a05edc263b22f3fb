/*
 * A page for creating or editing one ImballoUsato and handing it back to whoever opened it. The
 * page is its own binding context. The two constructors without an existing item create a new Item
 * with a fresh Guid Id and set nuovo, which decides whether saving sends "AddImballoUsato" or
 * "EditImballoUsato". The packaging can be picked in two ways: by typing its code, or by opening
 * ImballiPage and waiting for a "SelectImballo" message. Both routes go through SetImballo. Saving
 * requires Item.Imballo, sends the message and pops the page.
 */
using MelleZo.Models;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewtImballoUsatoPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// True only for the constructors that build a new Item.
        /// </summary>
        bool nuovo = false;

        public ImballoUsato Item { get; set; }
        public NewtImballoUsatoPage()
        {
            NonUsato = true;
            InitializeComponent();
            Item = new ImballoUsato()
            {
                Id = Guid.NewGuid().ToString(),
            };
            BindingContext = this;
            this.AddCommonToolbar();
            nuovo = true;
            Title = "Nuovo imballo";
        }
        public NewtImballoUsatoPage(bool cauzionato)
        {   
            InitializeComponent();
            Item = new ImballoUsato()
            {
                Id = Guid.NewGuid().ToString(),
                Causale = CausaleImballaggio.ResoConCauzione
            };
            NonUsato = !cauzionato;
            BindingContext = this;
            this.AddCommonToolbar();
            nuovo = true;
            Title = "Nuovo imballo";
        }
        public NewtImballoUsatoPage(ImballoUsato imballo)
        {
            NonUsato = true;
            InitializeComponent();
            Item = imballo;
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Modifica imballo";
        }
        public NewtImballoUsatoPage(ImballoUsato imballo, bool cauzionato)
        {
            NonUsato = !cauzionato;
            InitializeComponent();
            Item = imballo;
            BindingContext = this;
            this.AddCommonToolbar();
            Title = "Modifica imballo";
        }

        /// <summary>
        /// Chooses where focus goes after the packaging code: the price field when true, the colli
        /// field when false.
        /// </summary>
        public bool NonUsato { get; set; }
        /// <summary>
        /// Enum.GetNames returns the names ordered by their underlying values.
        /// </summary>
        public List<string> CausaleImballi => Enum.GetNames(typeof(CausaleImballaggio)).Select(b => b.SplitCamelCase()).ToList();
        public List<string> NomiIVA => AppManager.CodiciIVA.Items.Select(b => b.Codice).ToList();

        async private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == aggiungi)
            {
                var msg = "";
                if (Item.Imballo == null) msg = "Inserire l'imballo";
                // msg stays empty only when an Imballo has been set.
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                if (nuovo)
                    MessagingCenter.Send(Item, "AddImballoUsato");
                else
                    MessagingCenter.Send(Item, "EditImballoUsato");
                await Navigation.PopAsync();
            }
        }

        async private void Imballo_Clicked(object sender, EventArgs e)
        {
            // The handler is subscribed before ImballiPage is pushed and unsubscribes itself on
            // the first message, so only one selection is taken. A message that arrives after this
            // page has left the navigation stack is ignored.
            MessagingCenter.Subscribe<Imballo>(this, "SelectImballo", select =>
            {
                MessagingCenter.Unsubscribe<Imballo>(this, "SelectImballo");
                if (!Navigation.NavigationStack.Contains(this)) return;
                SetImballo(select);
            });
            await Navigation.PushAsync(new ImballiPage(true));
        }

        void SetImballo(Imballo select)
        {
            if (select == null)
            {
                Item.Imballo = null;
                entry_imballo.TextColor = Color.Red;
            }
            else
            {
                // Item.Imballo is replaced only when none is set or the code differs, so entering
                // the same code again keeps the current instance.
                if (Item.Imballo == null || Item.CodiceImballo != select.Codice)
                {
                    Item.Imballo = AppManager.Imballi.Duplica(select);
                    Item.CodiceImballo = select.Codice;
                }
                entry_imballo.TextColor = Color.Green;
            }
            // Raising the change for the whole Item refreshes every binding path under it.
            OnPropertyChanged("Item");
        }

        private void entry_imballo_TextChanged(object sender, TextChangedEventArgs e)
        {
            var code = e.NewTextValue ?? "";
            // Null text becomes empty. The input is upper-cased before the exact match, so typing
            // "ab1" finds code "AB1". With no match, SetImballo receives null, which clears
            // Item.Imballo and turns the field red.
            Imballo imballo = AppManager.Imballi.Items.FirstOrDefault(o => o.Codice == code.ToUpper());
            SetImballo(imballo);
        }

        private void entry_imballo_OnReturnPressed(object sender, EventArgs e)
        {
            if (NonUsato)
                entry_prezzo.Focus();
            else
                colli_entry.Focus();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Passing aggiungi as the sender gets past the sender check and reuses the same
            // validation and save path.
            ToolbarItem_Clicked(aggiungi, null);
        }

        public void CleanUp()
        {
            // Removes the pending selection handler if the page closes before any selection
            // arrives.
            MessagingCenter.Unsubscribe<Models.Imballo>(this, "SelectImballo");
        }
    }
}
