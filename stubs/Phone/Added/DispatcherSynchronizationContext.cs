// Stand-in for Silverlight's System.Windows.Threading.DispatcherSynchronizationContext (phone platform
// stand-in): the UI thread's context; async work (WebClient, BackgroundWorker, await) completes through
// the dispatcher's queue, and DoEvents waits while operations it was told of are under way.
using System.Threading;

namespace System.Windows.Threading
{
    public partial class DispatcherSynchronizationContext : SynchronizationContext
    {
        static int pending;
        internal static bool Pending { get { return Volatile.Read(ref pending) > 0; } }

        public override void Post(SendOrPostCallback d, object state) { Dispatcher.Current.BeginInvoke(() => d(state)); }
        public override void OperationStarted() { Interlocked.Increment(ref pending); }
        public override void OperationCompleted() { Interlocked.Decrement(ref pending); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
