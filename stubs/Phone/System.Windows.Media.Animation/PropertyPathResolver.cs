// Part of the stand-in for Silverlight's storyboards (phone platform stand-in): resolves a PropertyPath
// (System.Windows.PropertyPath) such as "Opacity", "(Canvas.Left)", "(UIElement.RenderTransform).(CompositeTransform.TranslateX)" or
// "(RenderTransform).(Children)[0].ScaleX", resolved step by step against an object (for storyboards).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Windows.Media.Animation
{
    internal static class PropertyPathResolver
    {
        /// <summary>The object and property the path ends on.</summary>
        internal sealed class Slot
        {
            internal object Target; internal DependencyProperty Property; internal PropertyInfo Clr;
            internal object Get() { return Property != null ? ((DependencyObject)Target).GetValue(Property) : Clr.GetValue(Target); }
            internal void Set(object v)
            {
                Type t = Property != null ? Property.PropertyType : Clr.PropertyType;
                Type u = Nullable.GetUnderlyingType(t) ?? t;
                if (v != null && !t.IsInstanceOfType(v) && v is IConvertible) v = Convert.ChangeType(v, u);
                if (Property != null) ((DependencyObject)Target).SetValue(Property, v); else Clr.SetValue(Target, v);
            }
        }

        internal static Slot Resolve(PropertyPath path, object root)
        {
            if (path.Property != null) return Step(root, path.Property.OwnerType, path.Property.Name, path.Property);
            string Path = path.Path;
            var steps = Parse(Path);
            object obj = root;
            for (int i = 0; ; i++)
            {
                var (owner, name, index) = steps[i];
                Slot s = Step(obj, owner == null ? null : FindType(owner), name, null);
                if (i == steps.Count - 1 && index == null) return s;
                obj = s.Get();
                if (index != null) obj = ((IList)obj)[index.Value];
                if (obj == null) throw new InvalidOperationException("Cannot resolve TargetProperty " + Path + ": " + name + " is null");
                if (i == steps.Count - 1) throw new InvalidOperationException("TargetProperty " + Path + " ends on an indexer");
            }
        }

        static Slot Step(object obj, Type owner, string name, DependencyProperty dp)
        {
            if (dp == null && obj is DependencyObject) dp = DependencyProperty.Find(owner ?? obj.GetType(), name) ?? (owner != null ? DependencyProperty.Find(obj.GetType(), name) : null);
            if (dp != null && obj is DependencyObject) return new Slot { Target = obj, Property = dp };
            PropertyInfo p = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (p == null) throw new InvalidOperationException("Cannot resolve property " + name + " on " + obj.GetType().Name);
            return new Slot { Target = obj, Clr = p };
        }

        /// <summary>Steps: (owner type or null, property name, index or null).</summary>
        static List<(string, string, int?)> Parse(string path)
        {
            var steps = new List<(string, string, int?)>();
            int i = 0;
            while (i < path.Length)
            {
                string token;
                if (path[i] == '(') { int e = path.IndexOf(')', i); token = path.Substring(i + 1, e - i - 1); i = e + 1; }
                else { int e = i; while (e < path.Length && path[e] != '.' && path[e] != '[') e++; token = path.Substring(i, e - i); i = e; }
                int? index = null;
                if (i < path.Length && path[i] == '[') { int e = path.IndexOf(']', i); index = int.Parse(path.Substring(i + 1, e - i - 1).Trim()); i = e + 1; }
                if (i < path.Length && path[i] == '.') i++;
                token = token.Trim();
                int dot = token.LastIndexOf('.');
                steps.Add((dot < 0 ? null : token.Substring(0, dot), dot < 0 ? token : token.Substring(dot + 1), index));
            }
            return steps;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            // A namespace prefix such as "local:" is dropped, and the type is looked up by its
            // short name among the loaded assemblies. If two DependencyObject types share that
            // name, the first one found is used. The platform instead resolves the prefix through
            // the XAML namespace mapping.
            if (name.Contains(':')) name = name.Substring(name.IndexOf(':') + 1);
            lock (types)
            {
                if (types.TryGetValue(name, out Type t)) return t;
                var assemblies = new[] { typeof(PropertyPath).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
                t = assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .FirstOrDefault(x => x.Name == name && typeof(DependencyObject).IsAssignableFrom(x));
                return types[name] = t ?? throw new InvalidOperationException("Unknown type in property path: " + name);
            }
        }
    }
}
