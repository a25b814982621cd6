// Stand-in for Microsoft.Phone.Tasks: choosers (PhotoChooserTask, CameraCaptureTask) and launchers
// (EmailComposeTask, MarketplaceDetailTask) (phone platform stand-in). A chooser's Show() waits in
// PhoneStandIn.Tasks.Pending until the shell answers it; launchers are recorded in Tasks.Launched.
using System;
using System.IO;
using System.Windows.Threading;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public partial class TaskEventArgs : EventArgs
    {
        public TaskEventArgs() { }
        public TaskEventArgs(TaskResult taskResult) { TaskResult = taskResult; }
        public Exception Error { get; set; }
        public TaskResult TaskResult { get; set; }
    }

    public partial class PhotoResult : TaskEventArgs
    {
        public PhotoResult() { }
        public PhotoResult(TaskResult taskResult) : base(taskResult) { }
        public Stream ChosenPhoto { get; internal set; }
        public string OriginalFileName { get; internal set; }
    }

    public abstract partial class ChooserBase<TTaskEventArgs> : PhoneStandIn.IChooser where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        /// <summary>Hands the chooser to the phone (the shell), which answers it later.</summary>
        public virtual void Show() { PhoneStandIn.Tasks.Pending = this; }

        string PhoneStandIn.IChooser.Name { get { return GetType().Name; } }

        void PhoneStandIn.IChooser.Answer(string file)
        {
            TaskEventArgs e;
            if (typeof(TTaskEventArgs) == typeof(PhotoResult))
            {
                var ms = new MemoryStream(File.ReadAllBytes(file));
                e = new PhotoResult(TaskResult.OK) { ChosenPhoto = ms, OriginalFileName = Path.GetFullPath(file) };
            }
            else e = new TaskEventArgs(TaskResult.OK);
            Complete((TTaskEventArgs)e);
        }

        void PhoneStandIn.IChooser.Cancel()
        {
            TaskEventArgs e = typeof(TTaskEventArgs) == typeof(PhotoResult) ? new PhotoResult(TaskResult.Cancel) : new TaskEventArgs(TaskResult.Cancel);
            Complete((TTaskEventArgs)e);
        }

        void Complete(TTaskEventArgs e)
        {
            if (PhoneStandIn.Tasks.Pending == this) PhoneStandIn.Tasks.Pending = null;
            Dispatcher.Current.BeginInvoke(() => Completed?.Invoke(this, e));
        }
    }

    public partial class PhotoChooserTask : ChooserBase<PhotoResult> { }

    public partial class CameraCaptureTask : ChooserBase<PhotoResult> { }

    public partial class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { PhoneStandIn.Tasks.Record("EmailComposeTask To=" + To + " Subject=" + Subject + " Body=" + Body); }
    }

    public partial class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public void Show() { PhoneStandIn.Tasks.Record("MarketplaceDetailTask ContentIdentifier=" + ContentIdentifier); }
    }
}

namespace PhoneStandIn
{
    /// <summary>A chooser waiting for the phone's answer.</summary>
    internal interface IChooser
    {
        string Name { get; }
        void Answer(string file);
        void Cancel();
    }

    /// <summary>What the app asked of the phone: the pending chooser, and the launchers and tile/lock
    /// screen updates (one line each), for the shell to answer and print.</summary>
    public static partial class Tasks
    {
        internal static IChooser Pending;
        public static readonly System.Collections.Generic.List<string> Launched = new System.Collections.Generic.List<string>();
        internal static void Record(string what) { lock (Launched) Launched.Add(what); }
    }
}
