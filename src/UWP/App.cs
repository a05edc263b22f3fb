/*
 * UWP entry point: on launch it creates the root frame and starts Xamarin.Forms once, shows
 * MainPage if the frame is empty, and activates the window.
 */
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MelleZo.UWP
{
    /// <summary>
    /// The UWP start: starts Xamarin.Forms and shows MainPage, which loads MelleZo.App.
    /// </summary>
    sealed class App : Application
    {
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            var rootFrame = Window.Current.Content as Frame;
            // Forms.Init runs only when the frame is first created, so a launch into a window that
            // already has content does not start it again.
            if (rootFrame == null)
            {
                rootFrame = new Frame();
                Xamarin.Forms.Forms.Init(e);
                Window.Current.Content = rootFrame;
            }
            // Navigation happens only on an empty frame, so a relaunch keeps the page already
            // shown.
            if (rootFrame.Content == null)
                rootFrame.Navigate(typeof(MainPage), e.Arguments);
            Window.Current.Activate();
        }
    }
}
