/*
 * Replaces the default UWP renderer for every Entry. Spell checking is turned off, and all text is
 * selected whenever the box gets focus. Pressing Enter moves keyboard focus to the next focusable
 * element instead of letting the text box handle the key.
 */
using MelleZo.Util;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using KeyboardNavigationMode = Windows.UI.Xaml.Input.KeyboardNavigationMode;

[assembly: ExportRenderer(typeof(Entry), typeof(MelleZo.UWP.Renderer.NovaEntryRenderer))]
namespace MelleZo.UWP.Renderer
{
    public class NovaEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The handlers and the spell-check setting apply only once a native text box exists
            // for the element.
            if (Control != null)
            {
                Control.KeyDown += Control_KeyDown;
                Control.GotFocus += Control_GotFocus;
                Control.IsSpellCheckEnabled = false;
            }
        }

        private void Control_GotFocus(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            if (Control == null) return;
            ((TextBox)Control).SelectAll();
        }

        private void Control_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Only Enter is intercepted. Every other key reaches the text box unchanged.
            switch (e.Key)
            {
                case (VirtualKey.Enter):
                {
                    Windows.UI.Xaml.Input.FocusManager.TryMoveFocus(FocusNavigationDirection.Next);
                    // Marking the key handled stops the text box and its parents from also
                    // processing this Enter after focus has moved.
                    e.Handled = true;
                    break;
                }
            }
        }
    }
}
