/*
 * Hosts the shared Xamarin.Forms application in a UWP page by loading a new MelleZo.App.
 */
namespace MelleZo.UWP
{
    public sealed class MainPage : Xamarin.Forms.Platform.UWP.WindowsPage
    {
        public MainPage()
        {
            LoadApplication(new MelleZo.App());
        }
    }
}
