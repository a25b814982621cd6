/*
 * Disposes each non-null argument that implements IDisposable and re-registers each non-null
 * argument for finalization. It then forces collections around a wait for pending finalizers.
 */
using System;

namespace Pritavo.Phone.WpDsp.Utils
{
    public static class GcUtils
    {
        public static void Collect(params object[] objs)
        {
            foreach (var item in objs)
            {
                if (item != null)
                {
                    if (item is IDisposable)
                    {
                        (item as IDisposable).Dispose();
                    }
                    GC.ReRegisterForFinalize(item);
                }
            }
            GC.Collect();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Clears only the params array's slots; variables the caller passed individually keep
            // their references.
            for (int i = 0; i < objs.Length; i++)
            {
                objs[i] = null;
            }
            GC.Collect();
            GC.Collect();
        }
    }
}
