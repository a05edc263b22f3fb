/*
 * Renderer for NovaReturnEntry. It selects all text when the box gets focus. Instead of moving
 * focus, Enter calls FireEvent on the Forms element, so the element's own code decides what Enter
 * does. Spell checking is left at the platform default.
 */
using Windows.System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Xamarin.Forms.Platform.UWP;
using MelleZo.Util;

[assembly: Xamarin.Forms.ExportRenderer(typeof(NovaReturnEntry), typeof(MelleZo.UWP.Renderer.NovaReturnEntryRenderer))]
namespace MelleZo.UWP.Renderer
{
    public class NovaReturnEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.UWP.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.KeyDown += Control_KeyDown;
                Control.GotFocus += Control_GotFocus;
            }
        }

        private void Control_GotFocus(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            ((TextBox)Control).SelectAll();
        }

        private void Control_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            switch (e.Key)
            {
                case (VirtualKey.Enter):
                    {
                        // The cast relies on this renderer being registered for NovaReturnEntry.
                        // The null check covers the case where no element is attached.
                        var entry = (NovaReturnEntry)Element;
                        if (entry != null)
                        {
                            entry.FireEvent();
                            // Handled is set only after FireEvent runs. Without an element, Enter
                            // still reaches the text box.
                            e.Handled = true;
                        }
                    break;
                    }
            }
        }
    }
}
