/*
 * Edits application settings through properties on the page itself, which is its own binding
 * context. OnAppearing reads each value from AppManager.Impostazioni by key, or from AppManager
 * for the sliding-menu flag. Save_Clicked writes them back under the same keys. The handler is
 * shared by toolbar items and tells them apart by their Text. The layout of the oriente stack
 * switches with the page width.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings.Abstractions;
using System.Linq.Expressions;
using MelleZo.Models;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioniPage : ContentPage
    {
        /// <summary>
        /// Company data, stored under the "AZIENDA" key.
        /// </summary>
        public Fornitore Item { get; set; }
        public bool RuotaEtichette { get; set; }
        public double ScalaEtichette { get; set; }
        public bool SLIDING { get; set; }
        public bool Forfettario { get; set; }
        public string SMTP { get; set; }
        public string PWD { get; set; }
        public string EMAIL { get; set; }
        public int SMTP_PORT { get; set; }
        public bool USA_SSL { get; set; }
        public string FIRMA { get; set; }
        public ImpostazioniPage()
        {
            InitializeComponent();
            // XAML bindings resolve directly against this page's properties.
            this.BindingContext = this;
            // Unless Postazione is Amministrativa, the toolbar item at index 1 is removed; this
            // depends on the item order declared in XAML.
            if (AppManager.Postazione != TipoPostazione.Amministrativa)
                ToolbarItems.RemoveAt(1);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The properties are plain auto-properties, so each assignment needs an explicit
            // OnPropertyChanged for the bindings to refresh.
            Fornitore f = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");
            Item = f;
            OnPropertyChanged(nameof(Item));

            Forfettario = AppManager.Impostazioni.GetImpostazione<bool>("Forfettario");
            OnPropertyChanged(nameof(Forfettario));
            ScalaEtichette = AppManager.Impostazioni.GetImpostazione<double>("SCALA_ETICHETTA");
            OnPropertyChanged(nameof(ScalaEtichette));
            RuotaEtichette = AppManager.Impostazioni.GetImpostazione<bool>("LANDSCAPE_ETICHETTA");
            OnPropertyChanged(nameof(RuotaEtichette));

            // The sliding-menu flag lives on AppManager rather than in the settings store, and is
            // written back the same way.
            SLIDING = AppManager.IsSlidingMenu;
            OnPropertyChanged(nameof(SLIDING));
            SMTP = AppManager.Impostazioni.GetImpostazione<string>("SMTP");
            OnPropertyChanged(nameof(SMTP));
            EMAIL = AppManager.Impostazioni.GetImpostazione<string>("EMAIL");
            OnPropertyChanged(nameof(EMAIL));
            // The password uses the key "MAILPWD", not the property name; the save must use the
            // same key.
            PWD = AppManager.Impostazioni.GetImpostazione<string>("MAILPWD");
            OnPropertyChanged(nameof(PWD));
            FIRMA = AppManager.Impostazioni.GetImpostazione<string>("FIRMA");
            OnPropertyChanged(nameof(FIRMA));
            USA_SSL = AppManager.Impostazioni.GetImpostazione<bool>("USA_SSL");
            OnPropertyChanged(nameof(USA_SSL));
            SMTP_PORT = AppManager.Impostazioni.GetImpostazione<int>("SMTP_PORT");
            OnPropertyChanged(nameof(SMTP_PORT));
        }
        async void Save_Clicked(object sender, EventArgs e)
        {
            ToolbarItem send = sender as ToolbarItem;
            // Dispatch is by the toolbar item's Text, so changing the text in XAML silently
            // disables the matching branch.
            if (send.Text == "Salva")
            {
                // Each key here must match the key read in OnAppearing, or a saved value will not
                // be loaded on the next visit.
                AppManager.Impostazioni.SalvaImpostazione("AZIENDA", Item);
                AppManager.Impostazioni.SalvaImpostazione("SCALA_ETICHETTA", ScalaEtichette);
                AppManager.Impostazioni.SalvaImpostazione("LANDSCAPE_ETICHETTA", RuotaEtichette);
                AppManager.Impostazioni.SalvaImpostazione("Forfettario", Forfettario);
                AppManager.Impostazioni.SalvaImpostazione("SMTP", SMTP);
                AppManager.Impostazioni.SalvaImpostazione("EMAIL", EMAIL);
                AppManager.Impostazioni.SalvaImpostazione("MAILPWD", PWD);
                AppManager.Impostazioni.SalvaImpostazione("SMTP_PORT", SMTP_PORT);
                AppManager.Impostazioni.SalvaImpostazione("USA_SSL", USA_SSL);
                AppManager.Impostazioni.SalvaImpostazione("FIRMA", FIRMA);

                AppManager.IsSlidingMenu = SLIDING;
            }
            if (send.Text == "Server")
                await Navigation.PushAsync(new ServerStatusPage(), true);
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A width below 800 stacks the content vertically; for example 600 gives Vertical and
            // 1024 gives Horizontal. This is re-evaluated on every size change, including
            // rotation.
            if (width < 800)
                oriente.Orientation = StackOrientation.Vertical;
            else
                oriente.Orientation = StackOrientation.Horizontal;
        }
    }
}
