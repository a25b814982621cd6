// Stand-in for Silverlight's System.Windows.Media.Animation.Storyboard (phone platform stand-in):
// Begin applies every child animation's final value to its target through the dispatcher's queue
// and then raises Completed; Stop puts back the values it applied (where nothing changed them since).
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public sealed partial class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), new PropertyMetadata(null));
        internal static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(TimelineCollection), typeof(Storyboard), new PropertyMetadata(null));

        int generation;
        readonly List<(PropertyPathResolver.Slot slot, object old, object now)> applied = new List<(PropertyPathResolver.Slot, object, object)>();

        public Storyboard() { Children = new TimelineCollection(); }

        public TimelineCollection Children { get { return (TimelineCollection)GetValue(ChildrenProperty); } set { SetValue(ChildrenProperty, value); } }

        /// <summary>The element whose resources hold this storyboard (set by the XAML loader): TargetName is looked up with its FindName.</summary>
        internal FrameworkElement NameScopeOwner { get; set; }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        public void Begin()
        {
            var work = new List<(Timeline, PropertyPathResolver.Slot)>();
            Collect(this, null, null, null, work);
            int g = ++generation;
            Dispatcher.Current.BeginInvoke(() =>
            {
                if (g != generation) return;
                foreach (var (t, slot) in work)
                {
                    object old = slot.Get();
                    if (!t.TryGetFinalValue(old, out object final)) continue;
                    slot.Set(final);
                    applied.Add((slot, old, slot.Get()));
                }
                // Completed is raised in the same dispatcher pass that set the final values. On
                // the platform it is raised only after the animations have run for their duration.
                foreach (var (t, _) in work) t.RaiseCompleted();
                RaiseCompleted();
            });
        }

        public void Stop()
        {
            generation++;
            for (int i = applied.Count - 1; i >= 0; i--)
                if (Equals(applied[i].slot.Get(), applied[i].now)) applied[i].slot.Set(applied[i].old);
            applied.Clear();
        }

        /// <summary>Resolves each animation's target and property now, as Begin does on the platform (it throws when one is missing).</summary>
        void Collect(Storyboard board, DependencyObject target, string name, PropertyPath path, List<(Timeline, PropertyPathResolver.Slot)> work)
        {
            foreach (Timeline t in board.Children)
            {
                var tTarget = (DependencyObject)t.GetValue(TargetProperty) ?? (GetTargetName(t) != null ? null : target);
                var tName = GetTargetName(t) ?? name;
                var tPath = GetTargetProperty(t) ?? path;
                if (t is Storyboard sb) { Collect(sb, tTarget, tName, tPath, work); continue; }
                object obj = tTarget;
                if (obj == null && tName != null)
                {
                    if (NameScopeOwner == null) throw new InvalidOperationException("Cannot resolve TargetName " + tName + ": the storyboard is not in an element's resources");
                    obj = NameScopeOwner.FindName(tName);
                }
                if (obj == null) throw new InvalidOperationException("Cannot resolve TargetName " + tName);
                if (tPath == null) throw new InvalidOperationException("Storyboard.TargetProperty is not set");
                work.Add((t, PropertyPathResolver.Resolve(tPath, obj)));
            }
        }
    }
}
