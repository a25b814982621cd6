// Stand-in for Silverlight's System.Windows.Threading.DispatcherSynchronizationContext (phone platform
// stand-in): the UI thread's context; async work (WebClient, BackgroundWorker, await) completes through
// the dispatcher's queue, and DoEvents waits while operations it was told of are under way, and while
// work the UI thread started runs on the thread pool (e.g. HttpWebRequest's Begin/End callbacks).
using System.Threading;

namespace System.Windows.Threading
{
    public partial class DispatcherSynchronizationContext : SynchronizationContext
    {
        static int pending, running;
        [ThreadStatic] static bool counted;
        // Work started on the UI thread carries this in its execution context; a pool thread running it is counted.
        static readonly AsyncLocal<object> fromUI = new AsyncLocal<object>(e => Count(e.CurrentValue != null && Thread.CurrentThread.IsThreadPoolThread && !Dispatcher.Current.CheckAccess()));
        internal static bool Pending { get { return Volatile.Read(ref pending) > 0 || Volatile.Read(ref running) > 0; } }

        internal static void MarkUIThread() { fromUI.Value = fromUI; }

        static void Count(bool now)
        {
            if (now == counted) return;
            counted = now;
            Interlocked.Add(ref running, now ? 1 : -1);
        }

        public override void Post(SendOrPostCallback d, object state) { Dispatcher.Current.BeginInvoke(() => d(state)); }
        public override void OperationStarted() { Interlocked.Increment(ref pending); }
        public override void OperationCompleted() { Interlocked.Decrement(ref pending); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
