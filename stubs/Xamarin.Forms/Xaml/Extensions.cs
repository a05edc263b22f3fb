// Stand-in for Xamarin.Forms (not the real library): the runtime XAML loader's entry points.
using System;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        /// <summary>Loads the XAML registered for callingType (by the generator, or an embedded resource) into view.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, XamlLoader.FindXaml(callingType ?? view.GetType()));
            return view;
        }

        /// <summary>Loads the XAML text into view (view is the root element, x:Class).</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml);
            return view;
        }
    }
}
