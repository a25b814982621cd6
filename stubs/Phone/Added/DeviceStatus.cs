// Stand-in for Microsoft.Phone.Info.DeviceStatus (phone platform stand-in): the device this phone runs
// on is this machine, under the shell.
using System;

namespace Microsoft.Phone.Info
{
    public static partial class DeviceStatus
    {
        public static string DeviceName { get { return Environment.MachineName; } }
        public static string DeviceManufacturer { get { return "PhoneShell"; } }
        public static long ApplicationMemoryUsageLimit { get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; } }
    }
}
