/*
 * Builds the navigation menu for a master page. The constructor loads the XAML layout, installs a
 * private view model as the binding context and publishes the menu list view through a public
 * field. The view model picks one of four fixed lists of menu entries, each pairing a title with a
 * page type, according to AppManager.Postazione when it is constructed. The entries sit in an
 * ObservableCollection, and the view model implements INotifyPropertyChanged with a helper that
 * raises the event for the calling member's name.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruscottoBWPageMaster : ContentPage
    {
        /// <summary>
        /// Public field that refers to the same control as MenuItemsListView, so code holding this
        /// page can reach the menu list.
        /// </summary>
        public ListView ListView;

        public CruscottoBWPageMaster()
        {
            // Must run first, because it creates the controls declared in XAML, including
            // MenuItemsListView, which is read two lines below.
            InitializeComponent();

            // Bindings in the XAML resolve against this view model. It is created here, so the
            // menu reflects AppManager.Postazione as it stands when the page is built.
            BindingContext = new CruscottoMobilePageMasterViewModel();
            ListView = MenuItemsListView;
        }

        class CruscottoMobilePageMasterViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Each entry carries an Id, a Title and a TargetType, the type of page linked to that
            /// menu choice.
            /// </summary>
            public ObservableCollection<CruscottoMobilePageMenuItem> MenuItems { get; set; }

            public CruscottoMobilePageMasterViewModel()
            {
                // Compared in order against three TipoPostazione values, and any other value falls
                // through to the final else. Dirigente gets six entries, with no Amministrazione.
                if (AppManager.Postazione == TipoPostazione.Dirigente)
                {
                    MenuItems = new ObservableCollection<CruscottoMobilePageMenuItem>(new[]
                    {
                        new CruscottoMobilePageMenuItem { Id = 0, Title = $"Cruscotto", TargetType = typeof(CruscottoBWPageDetail) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Timeline contratti", TargetType = typeof(MelleZo.Views.GARVEVEX.ResourcePage) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Anagrafiche", TargetType = typeof(AnagraficaBWPage) },
                        new CruscottoMobilePageMenuItem { Id = 2, Title = $"Corsi", TargetType = typeof(CorsiPage) },
                        new CruscottoMobilePageMenuItem { Id = 3, Title = $"Documenti", TargetType = typeof(MelleZo.Views.GARVEVEX.DocumentiPage) },
                        new CruscottoMobilePageMenuItem { Id = 5, Title = $"Impostazioni", TargetType = typeof(ImpostazioniPage) }
                    });
                }
                else if (AppManager.Postazione == TipoPostazione.Amministrativa)
                {
                    // Amministrativa gets all seven entries, Amministrazione included.
                    MenuItems = new ObservableCollection<CruscottoMobilePageMenuItem>(new[]
                    {
                        new CruscottoMobilePageMenuItem { Id = 0, Title = $"Cruscotto", TargetType = typeof(CruscottoBWPageDetail) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Timeline contratti", TargetType = typeof(MelleZo.Views.GARVEVEX.ResourcePage) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Anagrafiche", TargetType = typeof(AnagraficaBWPage) },
                        new CruscottoMobilePageMenuItem { Id = 2, Title = $"Corsi", TargetType = typeof(CorsiPage) },
                        new CruscottoMobilePageMenuItem { Id = 3, Title = $"Documenti", TargetType = typeof(MelleZo.Views.GARVEVEX.DocumentiPage) },
                        new CruscottoMobilePageMenuItem { Id = 4, Title = $"Amministrazione", TargetType = typeof(MelleZo.Views.GARVEVEX.AmministrazionePage) },
                        new CruscottoMobilePageMenuItem { Id = 5, Title = $"Impostazioni", TargetType = typeof(ImpostazioniPage) }
                    });
                }
                else if (AppManager.Postazione == TipoPostazione.Ufficio)
                {
                    // Ufficio gets five entries, with no Documenti and no Amministrazione.
                    MenuItems = new ObservableCollection<CruscottoMobilePageMenuItem>(new[]
                    {
                        new CruscottoMobilePageMenuItem { Id = 0, Title = $"Cruscotto", TargetType = typeof(CruscottoBWPageDetail) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Timeline contratti", TargetType = typeof(MelleZo.Views.GARVEVEX.ResourcePage) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Anagrafiche", TargetType = typeof(AnagraficaBWPage) },
                        new CruscottoMobilePageMenuItem { Id = 2, Title = $"Corsi", TargetType = typeof(CorsiPage) },
                        new CruscottoMobilePageMenuItem { Id = 5, Title = $"Impostazioni", TargetType = typeof(ImpostazioniPage) }
                    });
                }
                else
                {
                    // Any other postazione gets the same seven entries as Amministrativa.
                    MenuItems = new ObservableCollection<CruscottoMobilePageMenuItem>(new[]
                    {
                        new CruscottoMobilePageMenuItem { Id = 0, Title = $"Cruscotto", TargetType = typeof(CruscottoBWPageDetail) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Timeline contratti", TargetType = typeof(MelleZo.Views.GARVEVEX.ResourcePage) },
                        new CruscottoMobilePageMenuItem { Id = 1, Title = $"Anagrafiche", TargetType = typeof(AnagraficaBWPage) },
                        new CruscottoMobilePageMenuItem { Id = 2, Title = $"Corsi", TargetType = typeof(CorsiPage) },
                        new CruscottoMobilePageMenuItem { Id = 3, Title = $"Documenti", TargetType = typeof(MelleZo.Views.GARVEVEX.DocumentiPage) },
                        new CruscottoMobilePageMenuItem { Id = 4, Title = $"Amministrazione", TargetType = typeof(MelleZo.Views.GARVEVEX.AmministrazionePage) },
                        new CruscottoMobilePageMenuItem { Id = 5, Title = $"Impostazioni", TargetType = typeof(ImpostazioniPage) }
                    });
                }
            }
            #region INotifyPropertyChanged Implementation
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// When no argument is passed, CallerMemberName fills propertyName with the caller's
            /// member name, so a setter can call OnPropertyChanged() without naming itself.
            /// </summary>
            void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                // Returns early when no handler is subscribed, so raising the event with no
                // listeners does nothing.
                if (PropertyChanged == null)
                    return;

                // Raises the event with this view model as the sender.
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }
    }
}
