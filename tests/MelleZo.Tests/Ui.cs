using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Xunit.Sdk;

namespace MelleZo.Tests
{
    // Runs the test on the program's main thread: awaits come back to it and the queue is pumped while waiting.
    static class Ui
    {
        // Within a test method: xunit restores its own context when the method returns
        public static void Start()
        {
            SynchronizationContext.SetSynchronizationContext(MainThread.Context);
        }

        public static void Until(Func<bool> condition, int seconds = 15)
        {
            // Pumps the main thread's queue while polling, so continuations posted to it still
            // run; blocking would leave them queued.
            Assert.True(MainThread.PumpUntil(condition, TimeSpan.FromSeconds(seconds)), "condition not reached in time");
        }

        public static T Wait<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            // The task is already complete here, and GetResult rethrows its exception unwrapped.
            return task.GetAwaiter().GetResult();
        }

        // La pagina mostrata in una NavigationPage: come radice, o sopra una radice come la apre un menu
        public static NavigationPage Apri(Page page, bool sopraUnaRadice = false)
        {
            // The page is pushed over a root page so it has a page to go back to.
            var nav = new NavigationPage(sopraUnaRadice ? new ContentPage() : page);
            nav.SendAppearing();
            if (sopraUnaRadice)
                nav.PushAsync(page);
            return nav;
        }

        public static T Vista<T>(Element el, Func<T, bool> quale) where T : Element => el.Descendants().OfType<T>().First(quale);

        // L'Entry per placeholder o per nome (x:Name)
        public static Entry Campo(Element el, string nome) => Vista<Entry>(el, e => e.StyleId == nome || e.Placeholder == nome);

        public static Button Bottone(Element el, string testo) => Vista<Button>(el, b => b.Text == testo);

        public static void Tocca(Page page, string testo) => page.ToolbarItems.First(t => t.Text == testo).Activate();

        // L'azione con i dialoghi confermati
        public static void Accetta(Action azione)
        {
            // r.Accept confirms every dialog. The finally restores cancelling even if the action
            // throws.
            Dialogs.Handler = r => Task.FromResult(r.Accept);
            try { azione(); }
            finally { Dialogs.Handler = Dialogs.CancelAtOnce; }
        }
    }

    // The test runs as on the Italian device the program was written for, as the console host does: numbers typed and shown as there
    sealed class ItalianoAttribute : BeforeAfterTestAttribute
    {
        CultureInfo _cultura;

        public override void Before(MethodInfo metodo)
        {
            // Kept so After can restore it.
            _cultura = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        }

        public override void After(MethodInfo metodo) => CultureInfo.CurrentCulture = _cultura;
    }
}
