// Stand-in for Silverlight's Dispatcher and DispatcherTimer (phone platform stand-in): one UI
// thread's queue; the shell (or a test) runs it with DoEvents.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public partial class Dispatcher
    {
        public static readonly Dispatcher Current = new Dispatcher();
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        Thread uiThread;

        /// <summary>Makes the calling thread the UI thread.</summary>
        public static void AttachUIThread() { Current.uiThread = Thread.CurrentThread; SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext()); DispatcherSynchronizationContext.MarkUIThread(); }

        public bool CheckAccess() { return uiThread == null || uiThread == Thread.CurrentThread; }

        public void BeginInvoke(Action a) { lock (queue) queue.Enqueue(a); }

        public void BeginInvoke(Delegate d, params object[] args) { BeginInvoke(() => d.DynamicInvoke(args)); }

        /// <summary>Runs queued work and due timers on the UI thread until nothing is left for the given time:
        /// queued work, background work that posts back and async operations under way are waited for until
        /// done; timers (those due within it, e.g. a notice that closes after a second), up to the longest time given.</summary>
        public static void DoEvents(int quietMilliseconds = 50, int maxMilliseconds = 3000)
        {
            var watch = Diagnostics.Stopwatch.StartNew();
            DateTime until = DateTime.Now.AddMilliseconds(maxMilliseconds);
            long lastWork = 0;
            while (true)
            {
                bool late = watch.ElapsedMilliseconds >= maxMilliseconds;
                // Read first: an operation that ends after this has already posted its completion.
                bool pending = DispatcherSynchronizationContext.Pending || !late && Current.timers.Exists(t => t.IsEnabled && t.due <= until);
                bool ran = Current.RunOne() || (!late && Current.RunTimers());
                if (ran || pending) lastWork = watch.ElapsedMilliseconds;
                else if (late || watch.ElapsedMilliseconds - lastWork >= quietMilliseconds) break;
                if (!ran) Thread.Sleep(1);
            }
        }

        bool RunOne()
        {
            Action a = null;
            lock (queue) if (queue.Count > 0) a = queue.Dequeue();
            if (a == null) return false;
            a();
            return true;
        }

        bool RunTimers()
        {
            bool ran = false;
            foreach (var t in timers.ToArray())
                if (t.IsEnabled && DateTime.Now >= t.due) { t.due = DateTime.Now + t.Interval; t.RaiseTick(); ran = true; }
            return ran;
        }
    }

    public partial class DispatcherTimer
    {
        internal DateTime due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.Now + Interval;
            IsEnabled = true;
            if (!Dispatcher.Current.timers.Contains(this)) Dispatcher.Current.timers.Add(this);
        }

        public void Stop() { IsEnabled = false; Dispatcher.Current.timers.Remove(this); }

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
    }
}
