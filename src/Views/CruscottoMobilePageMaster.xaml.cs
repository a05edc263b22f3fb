
/*
 * Builds the menu pane of a master-detail screen. A nested view model holds eleven fixed entries,
 * each pairing a title with a page type, and becomes the page's binding context. The list view is
 * copied into a public field so that code outside this class can reach it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruscottoMobilePageMaster : ContentPage
    {
        /// <summary>
        /// Assigned only in the constructor. It stays null until InitializeComponent has run and
        /// the copy is made.
        /// </summary>
        public ListView ListView;

        public CruscottoMobilePageMaster()
        {
            // Must come first: MenuItemsListView is created here, so copying it earlier would
            // store null.
            InitializeComponent();

            // XAML bindings such as MenuItems resolve against this nested view model.
            BindingContext = new CruscottoMobilePageMasterViewModel();
            ListView = MenuItemsListView;
        }

        class CruscottoMobilePageMasterViewModel : INotifyPropertyChanged
        {
            public ObservableCollection<CruscottoMobilePageMenuItem> MenuItems { get; set; }

            public CruscottoMobilePageMasterViewModel()
            {
                // Ids run 0 to 10 in list order, so each entry's Id equals its index. Every entry
                // sets TargetType, which replaces the default from the menu item constructor.
                MenuItems = new ObservableCollection<CruscottoMobilePageMenuItem>(new[]
                {
                    new CruscottoMobilePageMenuItem { Id = 0, Title = "Anagrafiche", TargetType=typeof(AnagraficaPage)  },
                    new CruscottoMobilePageMenuItem { Id = 1, Title = "Arrivi",  TargetType= typeof(ArriviPage)  },
                    new CruscottoMobilePageMenuItem { Id = 2, Title = "Documenti in etrata", TargetType= typeof(DocIngressoPage)  },
                    new CruscottoMobilePageMenuItem { Id = 3, Title = "Magazzino", TargetType= typeof(MagazzinoTabbedPage)  },
                    new CruscottoMobilePageMenuItem { Id = 4, Title = "Pesate", TargetType= typeof(PesatePage)  },
                    new CruscottoMobilePageMenuItem { Id = 5, Title = "Documenti in uscita", TargetType= typeof(DocUscitaPage)  },
                    new CruscottoMobilePageMenuItem { Id = 6, Title = "Prima Nota", TargetType= typeof(PrimaNotaTabbedPage)  },
                    new CruscottoMobilePageMenuItem { Id = 7, Title = "Pagamenti", TargetType = typeof(ScadenziarioTabbedPage)  },
                    new CruscottoMobilePageMenuItem { Id = 8, Title = "Riepilogo IVA", TargetType = typeof(RiepilogoIvaTabbedPage)  },
                    new CruscottoMobilePageMenuItem { Id = 9, Title = "Impostazioni", TargetType=typeof(ImpostazioniPage)  },
                    new CruscottoMobilePageMenuItem { Id = 10, Title = "Info", TargetType=typeof(AboutPage)  }
                });
            }
            #region INotifyPropertyChanged Implementation
            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                // Returns early when nothing has subscribed, so the handler is never invoked while
                // null.
                if (PropertyChanged == null)
                    return;

                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }
    }
        /// <summary>
        /// Plain data holder for one menu row. TargetType defaults to CruscottoMobilePageDetail
        /// unless an object initializer replaces it.
        /// </summary>
        public class CruscottoMobilePageMenuItem
        {
            public CruscottoMobilePageMenuItem()
            {
                TargetType = typeof(CruscottoMobilePageDetail);
            }
            public int Id { get; set; }
            public string Title { get; set; }

            public string Group { get; set; }
            public Type TargetType { get; set; }
        }
}
