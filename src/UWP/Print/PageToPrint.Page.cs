#pragma warning disable 1591

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : global::Windows.UI.Xaml.Controls.Page {
    }
}
