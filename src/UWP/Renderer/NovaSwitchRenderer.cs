/*
 * Registers a renderer for every Switch that behaves exactly like the default SwitchRenderer. The
 * empty block is where the native control would be customized once it exists.
 */
using Windows.UI.Text;
using Windows.UI.Xaml.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

[assembly: ExportRenderer(typeof(Switch), typeof(MelleZo.UWP.Renderer.NovaSwitchRenderer))]
namespace MelleZo.UWP.Renderer
{
    class NovaSwitchRenderer : SwitchRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
            
            }
        }
    }
}
