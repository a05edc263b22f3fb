/*
 * Shows the page picked from the menu in the detail pane and alerts on exceptions published under
 * "Error". On its first appearance in the process it queues server setup on the main thread.
 */
using System;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using MelleZo.Views.BW;

namespace MelleZo.Views.BW
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CruscottoBWPage : MasterDetailPage
    {
        private static bool checkserver = false;

        public CruscottoBWPage()
        {
            InitializeComponent();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            MessagingCenter.Subscribe<Exception>(this, "Error", HandleException);
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as CruscottoMobilePageMenuItem;
            if (item != null)
            {
                // The menu item's TargetType must have a public parameterless constructor for
                // Activator to build the page.
                Page page = (Page)Activator.CreateInstance(item.TargetType);
                page.Title = item.Title;
                if (Detail != null)
                {
                    // The old detail stack is popped to its root before the detail pane is
                    // replaced.
                    if (Detail is NavigationPage detailNavPage)
                        await detailNavPage.GoRootAsync();
                }
                Detail = new Util.NavigationCleanupPage(page);
                if (AppManager.IsSlidingMenu) IsPresented = false;
                // Clearing the selection lets a second tap on the same entry raise ItemSelected
                // again.
                MasterPage.ListView.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!checkserver)
                CheckServer();
        }

        public void CheckServer()
        {
            // The flag is static and set before the queued work runs, so later appearances and new
            // instances skip setup.
            checkserver = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                AppManager.Init(true);
                BindingContext = this;
                this.AddCommonToolbar();
            });
        }
        async void HandleException(Exception error)
        {
            AppManager.Logger.Log(LogLevel.Error, error);
            await DisplayAlert("Errore!", error.Message, "OK");
        }
    }
}
