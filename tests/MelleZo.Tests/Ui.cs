using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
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
            Assert.True(MainThread.PumpUntil(condition, TimeSpan.FromSeconds(seconds)), "condition not reached in time");
        }

        public static T Wait<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            return task.GetAwaiter().GetResult();
        }
    }

    // The test runs as on the Italian device the program was written for, as the console host does: numbers typed and shown as there
    sealed class ItalianoAttribute : BeforeAfterTestAttribute
    {
        CultureInfo _cultura;

        public override void Before(MethodInfo metodo)
        {
            _cultura = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        }

        public override void After(MethodInfo metodo) => CultureInfo.CurrentCulture = _cultura;
    }
}
