/*
 * Hosts a master/detail shell in which choosing a menu item builds a page from the item's type and
 * shows it as the detail. Exceptions sent through MessagingCenter under "Error" are logged and
 * shown in an alert. When the page first appears, startup work is queued on the main thread once
 * per process: app initialization, the detail's loader, binding and the toolbar.
 */
using System;
using System.Xml.Schema;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruscottoMobilePage : MasterDetailPage
    {
        /// <summary>
        /// Static, so it is shared by every instance, and only the first appearance runs the
        /// startup work.
        /// </summary>
        static bool checkserver;

        public CruscottoMobilePage()
        {
            InitializeComponent();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            MessagingCenter.Subscribe<Exception>(this, "Error", SendError);
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as CruscottoMobilePageMenuItem;

            if (item == null)
                return;
            // TargetType needs a public parameterless constructor and must derive from Page, or
            // this line throws.
            var page = (Page)Activator.CreateInstance(item.TargetType);
            page.Title = item.Title;


            Detail = new Util.NavigationCleanupPage(page);

            IsPresented = false;

            // Clearing the selection lets the same item be chosen again, and the null selection
            // this raises stops at the guard above.
            MasterPage.ListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!checkserver)
                CheckServer();
        }

        public async void CheckServer()
        {
            // The flag is set before the work is queued, so appearing again cannot queue it twice.
            checkserver = true;
            Device.BeginInvokeOnMainThread(() => FunctionAfterUpdateCheck());
        }
        void LoadLoader()
        {
            // Runs only when Detail is a NavigationPage whose current page is a
            // CruscottoMobilePageDetail; otherwise nothing happens.
            if ((Detail as NavigationPage) is var tabind && tabind != null && (tabind.CurrentPage as CruscottoMobilePageDetail) != null && (tabind.CurrentPage as CruscottoMobilePageDetail) is var detail && detail != null)
                detail.LoadLoader();
        }

        async void SendError(Exception error)
        {
            AppManager.Logger.Log(LogLevel.Error, error);
            await DisplayAlert("Errore!", error.Message, "OK");
        }

        void FunctionAfterUpdateCheck()
        {
            AppManager.InitNoLoad();
            LoadLoader();
            BindingContext = this;
            this.AddCommonToolbar();
        }
    }
}
