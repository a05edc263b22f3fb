// Stand-in for Xamarin.Forms (not the real library): Device, the main-thread queue and its pump.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        /// <summary>Set by the host (default UWP).</summary>
        public static string RuntimePlatform { get; set; } = UWP;
        /// <summary>Set by the host (default Desktop).</summary>
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Desktop;

        public static bool IsInvokeRequired => MainThread.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public static class Styles
        {
            public static readonly string TitleStyleKey = "TitleStyle";
            public static readonly string SubtitleStyleKey = "SubtitleStyle";
            public static readonly string BodyStyleKey = "BodyStyle";
            public static readonly string ListItemTextStyleKey = "ListItemTextStyle";
            public static readonly string ListItemDetailTextStyleKey = "ListItemDetailTextStyle";
            public static readonly string CaptionStyleKey = "CaptionStyle";
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class FontSizes
    {
        public static double Get(NamedSize size)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 14;
                case NamedSize.Large: return 18;
                case NamedSize.Body: return 14;
                case NamedSize.Header: return 46;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 20;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }
    }

    /// <summary>
    /// The UI thread's queue. Whatever thread calls <see cref="RunPending"/>, <see cref="PumpUntil"/> or
    /// <see cref="Run"/> is the main thread while it pumps; a SynchronizationContext posting to the queue is
    /// installed on it meanwhile so that awaits in queued work come back to the queue. Nobody pumping: posted
    /// actions just wait.
    /// </summary>
    public static class MainThread
    {
        static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent Signal = new AutoResetEvent(false);
        static int _pumpThread = -1;
        static int _depth;

        public static readonly SynchronizationContext Context = new MainThreadSynchronizationContext();

        /// <summary>Exceptions thrown by queued actions; by default they are rethrown by the pump. Set to handle them instead.</summary>
        public static Action<Exception> UnhandledException { get; set; }

        public static int PendingCount => Queue.Count;

        /// <summary>True on the thread currently pumping the queue.</summary>
        public static bool IsMainThread => _pumpThread == Thread.CurrentThread.ManagedThreadId;

        /// <summary>True when some other thread is pumping the queue (so work for the UI should be posted).</summary>
        public static bool IsInvokeRequired { get { var t = _pumpThread; return t != -1 && t != Thread.CurrentThread.ManagedThreadId; } }

        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            Queue.Enqueue(action);
            Signal.Set();
        }

        /// <summary>Runs action now if on the pumping thread or nobody pumps, otherwise posts it.</summary>
        public static void InvokeOrPost(Action action)
        {
            if (IsInvokeRequired) Post(action); else action();
        }

        /// <summary>Runs the queued actions (including those they queue) until the queue is empty; returns how many ran.</summary>
        public static int RunPending()
        {
            int n = 0;
            Enter(out var prevCtx, out var prevThread);
            try
            {
                while (Queue.TryDequeue(out var a)) { n++; Invoke(a); }
            }
            finally { Leave(prevCtx, prevThread); }
            return n;
        }

        /// <summary>Pumps the queue, sleeping briefly when empty, until cond() holds or timeout passes; returns cond().</summary>
        public static bool PumpUntil(Func<bool> cond, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            Enter(out var prevCtx, out var prevThread);
            try
            {
                while (true)
                {
                    while (Queue.TryDequeue(out var a)) { Invoke(a); if (cond()) return true; }
                    if (cond()) return true;
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return cond();
                    Signal.WaitOne(left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
                }
            }
            finally { Leave(prevCtx, prevThread); }
        }

        /// <summary>Pumps for the given time (e.g. to let queued work settle).</summary>
        public static void Pump(TimeSpan duration) => PumpUntil(() => false, duration);

        /// <summary>Host loop: pumps until the token is cancelled.</summary>
        public static void Run(CancellationToken token)
        {
            Enter(out var prevCtx, out var prevThread);
            try
            {
                using (token.Register(() => Signal.Set()))
                    while (!token.IsCancellationRequested)
                    {
                        while (!token.IsCancellationRequested && Queue.TryDequeue(out var a)) Invoke(a);
                        if (!token.IsCancellationRequested) Signal.WaitOne(100);
                    }
            }
            finally { Leave(prevCtx, prevThread); }
        }

        static void Invoke(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                var h = UnhandledException;
                if (h == null) throw;
                h(e);
            }
        }

        static void Enter(out SynchronizationContext prevCtx, out int prevThread)
        {
            prevCtx = SynchronizationContext.Current;
            prevThread = _pumpThread;
            _pumpThread = Thread.CurrentThread.ManagedThreadId;
            _depth++;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        static void Leave(SynchronizationContext prevCtx, int prevThread)
        {
            _depth--;
            _pumpThread = _depth > 0 ? prevThread : -1;
            SynchronizationContext.SetSynchronizationContext(prevCtx);
        }

        sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (!IsInvokeRequired) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    MainThread.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
