// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService and its lifetime event args (phone
// platform stand-in). App.xaml declares one in Application.ApplicationLifetimeObjects; the shell raises
// Launching/Deactivated/Activated/Closing through the internal Raise* methods, as the phone does.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public partial class LaunchingEventArgs : EventArgs { }
    public partial class ClosingEventArgs : EventArgs { }
    public partial class DeactivatedEventArgs : EventArgs { }

    public partial class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }
        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public partial class PhoneApplicationService
    {
        // The phone keeps State across deactivation (also when the instance is not preserved).
        static readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get { return state; } }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }

        internal void RaiseActivated(bool isApplicationInstancePreserved)
        {
            Activated?.Invoke(this, new ActivatedEventArgs(isApplicationInstancePreserved));
        }

        /// <summary>Raises Deactivated, then saves the application settings as the phone does.</summary>
        internal void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
            IsolatedStorageSettings.SaveIfLoaded();
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
            IsolatedStorageSettings.SaveIfLoaded();
        }
    }
}
