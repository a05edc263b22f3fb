// Stand-in for Xamarin.Forms.Platform.UWP (not the real library): the base classes the app's UWP renderers derive from,
// ExportRenderer, WindowsPage.LoadApplication and Forms.Init. Compile-only: plain, no behaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Empty here; Xamarin.Forms' Init sets up the UWP platform and its renderers.
        /// </summary>
        public static void Init(IActivatedEventArgs launchActivatedEventArgs, IEnumerable<Assembly> rendererAssemblies = null) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { Handler = handler; Target = target; }
        public Type Handler { get; }
        public Type Target { get; }
    }
}

namespace Xamarin.Forms.Platform.UWP
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement, TNativeElement> : Panel
        where TElement : VisualElement where TNativeElement : FrameworkElement
    {
        public TElement Element { get; private set; }
        public TNativeElement Control { get; private set; }
        /// <summary>
        /// Never raised here, and Element and Control stay null, unlike Xamarin.Forms.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public class ViewRenderer<TElement, TNativeElement> : VisualElementRenderer<TElement, TNativeElement>
        where TElement : View where TNativeElement : FrameworkElement
    {
    }

    public class PageRenderer : VisualElementRenderer<Page, FrameworkElement> { }

    public class FormsTextBox : TextBox { }

    public class EntryRenderer : ViewRenderer<Entry, FormsTextBox> { }

    public class SwitchRenderer : ViewRenderer<Switch, ToggleSwitch> { }

    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(FrameworkElement nativeElement) { NativeElement = nativeElement; }
        public FrameworkElement NativeElement { get; }
    }

    public class WindowsPage : Windows.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Empty here; Xamarin.Forms builds the platform and shows the application's MainPage.
        /// </summary>
        public void LoadApplication(Application application) { }
    }
}
