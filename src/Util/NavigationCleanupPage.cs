/*
 * A NavigationPage with the app's Primary bar color and white bar text that calls CleanUp on pages
 * as they are popped. A popped page implementing ICleanUp is cleaned directly. A popped TabbedPage
 * that does not implement it instead has each child that implements ICleanUp cleaned.
 */
using MelleZo.Views;
using Xamarin.Forms;

namespace MelleZo.Util
{
    public class NavigationCleanupPage : NavigationPage
    {
        public NavigationCleanupPage(Page content) : base(content)
        {
            Init();
            // The resource is read through the indexer and cast to Color, so it must exist and
            // hold a Color.
            this.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"];
            this.BarTextColor = Color.White;
            SetHasNavigationBar(this, true);
        }
        private void Init()
        {
            Popped += (sender, e) => {
                var model = e.Page as ICleanUp;
                if (model != null)
                    model.CleanUp();
                else
                {
                    var m = e.Page as TabbedPage;
                    if (m != null)
                        foreach (var page in ((TabbedPage)e.Page).Children)
                        {
                            model = page as ICleanUp;
                            if (model != null)
                                model.CleanUp();
                        }
                }
            };
        }
    }
}
