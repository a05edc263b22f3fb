/*
 * Renders every Xamarin.Forms Page on UWP and paints the native page background once, when the
 * renderer first gets an element. If AppManager.IsSlidingMenu is set and the OS has the
 * composition brush base type, the page gets a host-backdrop acrylic brush with a light gray tint
 * at low opacity. Otherwise it gets a solid brush of the same gray. Any exception from building
 * the brush goes to debug output, and the background stays unchanged.
 */
using System;
using System.Diagnostics;
using Windows.UI;
using Windows.UI.Xaml.Media;
using Xamarin.Forms.Platform.UWP;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Page), typeof(MelleZo.UWP.Renderer.MasterPageRenderer))]
namespace MelleZo.UWP.Renderer
{
    class MasterPageRenderer : PageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);
            // The background is set only on the first attachment. It is skipped when the renderer
            // is being re-targeted (an old element exists) or detached (there is no new element).
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            try
            {
                // AcrylicBrush derives from XamlCompositionBrushBase. Checking that type at
                // runtime keeps older OS builds on the solid-color path.
                if (AppManager.IsSlidingMenu && Windows.Foundation.Metadata.ApiInformation.IsTypePresent("Windows.UI.Xaml.Media.XamlCompositionBrushBase"))
                {
                    var brush = new AcrylicBrush();
                    brush.BackgroundSource = AcrylicBackgroundSource.HostBackdrop;
                    brush.TintColor = Color.FromArgb(255, 240, 240, 240);
                    brush.TintOpacity = 0.2;
                    Background = brush;
                }
                else
                {
                    var brush = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
                    Background = brush;
                }
            }
            catch (Exception x)
            {
                // Sandbox non sempre supporta la richiesta di blur alle finestre!
                Debug.WriteLine(x);
            }
        }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }
    }
}
