// Stand-in for XNA's Microsoft.Xna.Framework.Input.Touch (TouchPanel, GestureSample, GestureType)
// (phone platform stand-in). The shell feeds the gesture queue through TouchPanel.AddGesture.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input.Touch
{
    [Flags]
    public enum GestureType
    {
        None = 0, Tap = 1, DoubleTap = 2, Hold = 4, HorizontalDrag = 8, VerticalDrag = 16, FreeDrag = 32,
        Pinch = 64, Flick = 128, DragComplete = 256, PinchComplete = 512
    }

    public partial struct GestureSample
    {
        public GestureSample(GestureType gestureType, TimeSpan timestamp, Vector2 position, Vector2 position2, Vector2 delta, Vector2 delta2)
        {
            GestureType = gestureType; Timestamp = timestamp; Position = position; Position2 = position2; Delta = delta; Delta2 = delta2;
        }
        public GestureType GestureType { get; private set; }
        public TimeSpan Timestamp { get; private set; }
        public Vector2 Position { get; private set; }
        public Vector2 Position2 { get; private set; }
        public Vector2 Delta { get; private set; }
        public Vector2 Delta2 { get; private set; }
    }

    public static partial class TouchPanel
    {
        static readonly Queue<GestureSample> queue = new Queue<GestureSample>();

        public static GestureType EnabledGestures { get; set; }

        public static bool IsGestureAvailable { get { lock (queue) return queue.Count > 0; } }

        public static GestureSample ReadGesture()
        {
            lock (queue)
            {
                if (queue.Count == 0) throw new InvalidOperationException("No gesture is available.");
                return queue.Dequeue();
            }
        }

        /// <summary>For the shell: a touch gesture; queued only when its type is enabled, as in XNA.</summary>
        internal static bool AddGesture(GestureSample sample)
        {
            if ((EnabledGestures & sample.GestureType) == 0) return false;
            lock (queue) queue.Enqueue(sample);
            return true;
        }

        internal static bool AddGesture(GestureType type, Vector2 position, Vector2 delta)
        {
            return AddGesture(new GestureSample(type, TimeSpan.FromTicks(DateTime.Now.Ticks), position, default, delta, default));
        }
    }
}
