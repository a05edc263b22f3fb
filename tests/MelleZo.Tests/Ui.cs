using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xunit;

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
}
