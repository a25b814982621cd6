// Stand-in for Silverlight's XAML parser behind Application.LoadComponent (phone platform stand-in):
// creates the elements by reflection, sets attributes through type converters, property elements,
// attached properties, resources, {StaticResource} and {Binding}, wires events to the root's methods
// by name and registers x:Names for FindName.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Builds object trees from XAML text by reflection: LoadInto fills an existing root and Load
    /// makes a new one, both through Build, which resolves each element's type, applies its
    /// attributes, then recurses into property elements and content. A stack of the objects being
    /// built serves StaticResource lookup, which then tries the application's resources and last
    /// the theme keys parsed from ThemeXaml on first use. Each load registers names in its own
    /// scope, and each template instance gets a fresh one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// Carries only a message and an inner exception; Silverlight's XamlParseException also reports
    /// LineNumber and LinePosition, and no throw here gives a place in the text.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }
}

namespace PhoneStandIn.Xaml
{
    internal partial class XamlLoader
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Data", "System.Windows"
        };
        static readonly Dictionary<string, string> ContentProperties = new Dictionary<string, string>
        {
            { "Panel", "Children" }, { "ItemsControl", "Items" }, { "ContentControl", "Content" }, { "UserControl", "Content" },
            { "Border", "Child" }, { "Popup", "Child" }, { "Storyboard", "Children" }, { "TransformGroup", "Children" },
            { "GeometryGroup", "Children" }, { "DoubleAnimationUsingKeyFrames", "KeyFrames" },
            { "ObjectAnimationUsingKeyFrames", "KeyFrames" }, { "GradientBrush", "GradientStops" }, { "PathGeometry", "Figures" },
            { "PathFigure", "Segments" }, { "ApplicationBar", "Buttons" }, { "EasingDoubleKeyFrame", "EasingFunction" },
            { "Application", "Resources" }, { "Style", "Setters" }
        };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static IDictionary themeResources;

        readonly object component;                 // the root whose methods handle the events
        readonly Dictionary<string, object> nameScope;
        readonly List<object> stack = new List<object>();
        readonly HashSet<string> ignorable = new HashSet<string>();

        XamlLoader(object component, Dictionary<string, object> nameScope)
        {
            this.component = component;
            this.nameScope = nameScope;
        }

        /// <summary>Loads XAML text into an existing root object (Application.LoadComponent).</summary>
        public static void LoadInto(object component, string xaml)
        {
            XElement root = XDocument.Parse(xaml).Root;
            var scope = new Dictionary<string, object>();
            SetNameScope(component, scope);
            new XamlLoader(component, scope).Build(root, component);
        }

        /// <summary>Parses XAML into a new object tree (XamlReader.Load).</summary>
        public static object Load(string xaml)
        {
            var scope = new Dictionary<string, object>();
            object o = new XamlLoader(null, scope).Build(XDocument.Parse(xaml).Root, null);
            SetNameScope(o, scope);
            return o;
        }

        static void SetNameScope(object o, Dictionary<string, object> scope)
        {
            if (o is FrameworkElement fe) fe.NameScope = scope;
        }

        object Build(XElement e, object existing)
        {
            foreach (XAttribute a in e.Attributes())
                if (a.Name.LocalName == "Ignorable" && a.Name.NamespaceName.Contains("markup-compatibility"))
                    foreach (string p in a.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        ignorable.Add(e.GetNamespaceOfPrefix(p)?.NamespaceName ?? p);

            Type type = existing != null ? existing.GetType() : ResolveType(e.Name);
            if (existing == null && typeof(FrameworkTemplate).IsAssignableFrom(type))
                return BuildTemplate(e, type);

            object obj = existing;
            if (obj == null)
            {
                bool onlyText = !e.HasElements && !e.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.Namespace != XNs);
                if (onlyText && (type.IsPrimitive || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) == null))
                    return ConvertValue(e.Value.Trim(), type);
                obj = Activator.CreateInstance(type);
            }
            stack.Add(obj);
            try
            {
                current = e;
                foreach (XAttribute a in e.Attributes())
                    ApplyAttribute(obj, type, e, a);
                foreach (XNode n in e.Nodes())
                {
                    if (n is XElement child)
                    {
                        if (ignorable.Contains(child.Name.NamespaceName)) continue;
                        if (child.Name.LocalName.Contains('.')) ApplyPropertyElement(obj, type, child);
                        else AddContent(obj, type, Build(child, null), child);
                    }
                    else if (n is XText text && text.Value.Trim().Length > 0)
                        SetText(obj, type, text.Value.Trim());
                }
                if (obj is Setter setter && setter.Value is string s && setter.Property != null && setter.Property.PropertyType != typeof(string))
                    setter.Value = ConvertValue(s, setter.Property.PropertyType);
            }
            finally { stack.RemoveAt(stack.Count - 1); }
            return obj;
        }

        object BuildTemplate(XElement e, Type type)
        {
            var template = (FrameworkTemplate)Activator.CreateInstance(type);
            XElement content = e.Elements().FirstOrDefault();
            if (content != null)
            {
                object owner = component;
                var inherited = new List<object>(stack);
                Func<object> factory = () =>
                {
                    var scope = new Dictionary<string, object>();
                    var loader = new XamlLoader(owner, scope);
                    loader.stack.AddRange(inherited);
                    object o = loader.Build(content, null);
                    SetNameScope(o, scope);
                    return o;
                };
                template.Factory = factory;
            }
            return template;
        }

        void ApplyAttribute(object obj, Type type, XElement e, XAttribute a)
        {
            if (a.IsNamespaceDeclaration || ignorable.Contains(a.Name.NamespaceName)) return;
            string name = a.Name.LocalName, value = a.Value;
            if (a.Name.Namespace == XNs)
            {
                if (name == "Name") RegisterName(obj, type, value);
                return;                                        // x:Class, x:Key are read elsewhere
            }
            if (a.Name.NamespaceName.Length > 0 && !name.Contains('.')) return;
            if (name.Contains('.'))
            {
                int dot = name.IndexOf('.');
                Type owner = ResolveType(XName.Get(name.Substring(0, dot), a.Name.NamespaceName.Length > 0 ? a.Name.NamespaceName : e.GetDefaultNamespace().NamespaceName));
                string prop = name.Substring(dot + 1);
                if (owner.IsAssignableFrom(type) && FindProperty(type, prop) != null) SetProperty(obj, type, prop, value);
                else SetAttached(obj, owner, prop, value);
                return;
            }
            if (name == "Name") { RegisterName(obj, type, value); return; }
            EventInfo ev = type.GetEvent(name);
            if (ev != null) { WireEvent(obj, ev, value); return; }
            SetProperty(obj, type, name, value);
        }

        void RegisterName(object obj, Type type, string name)
        {
            PropertyInfo p = type.GetProperty("Name");
            if (p != null && p.CanWrite && p.PropertyType == typeof(string)) p.SetValue(obj, name);
            if (nameScope != null) nameScope[name] = obj;
        }

        void WireEvent(object obj, EventInfo ev, string handler)
        {
            if (component == null) throw new System.Windows.Markup.XamlParseException("Event " + ev.Name + " needs a root object");
            MethodInfo m = null;
            for (Type t = component.GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethod(handler, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (m == null) throw new System.Windows.Markup.XamlParseException("Failed to assign to property '" + ev.Name + "': no method " + handler);
            Delegate d;
            try { d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m) : Delegate.CreateDelegate(ev.EventHandlerType, component, m); }
            catch (ArgumentException x) { throw new System.Windows.Markup.XamlParseException("Failed to assign to property '" + ev.DeclaringType.Name + "." + ev.Name + "': " + handler + " has the wrong signature", x); }
            ev.AddEventHandler(obj, d);
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            try { return t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance); }
            catch (AmbiguousMatchException) { return t.GetProperties(BindingFlags.Public | BindingFlags.Instance).First(p => p.Name == name); }
        }

        void SetProperty(object obj, Type type, string name, string value)
        {
            PropertyInfo p = FindProperty(type, name);
            if (p == null) throw new System.Windows.Markup.XamlParseException("Unknown attribute " + name + " on element " + type.Name);
            if (value.StartsWith("{") && !value.StartsWith("{}"))
            {
                object ext = Extension(obj, type, name, p.PropertyType, value);
                if (ext == null) return;
                p.SetValue(obj, ext);
                return;
            }
            p.SetValue(obj, ConvertValue(value, p.PropertyType));
        }

        void SetAttached(object obj, Type owner, string prop, string value)
        {
            MethodInfo set = owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
            if (set != null && set.GetParameters().Length == 2)
            {
                Type vt = set.GetParameters()[1].ParameterType;
                set.Invoke(null, new[] { obj, value.StartsWith("{") ? Extension(obj, owner, prop, vt, value) : ConvertValue(value, vt) });
                return;
            }
            DependencyProperty dp = DependencyProperty.Find(owner, prop);
            if (dp == null || !(obj is DependencyObject d)) throw new System.Windows.Markup.XamlParseException("Unknown attached property " + owner.Name + "." + prop);
            d.SetValue(dp, ConvertValue(value, dp.PropertyType));
        }

        object Extension(object obj, Type type, string prop, Type propType, string text)
        {
            string inner = text.Trim('{', '}', ' ');
            int sp = inner.IndexOf(' ');
            string kind = sp < 0 ? inner : inner.Substring(0, sp);
            string arg = sp < 0 ? "" : inner.Substring(sp + 1).Trim();
            switch (kind)
            {
                case "StaticResource":
                    object r = FindResource(arg);
                    if (r == null) throw new System.Windows.Markup.XamlParseException("Cannot find a Resource with the Name/Key " + arg);
                    return r is string s && propType != typeof(string) && propType != typeof(object) ? ConvertValue(s, propType) : r;
                // Only the path and Converter are read; Silverlight honours Mode, ElementName,
                // ConverterParameter and the rest, which are ignored here. For example, "{Binding
                // ElementName=box, Path=Text}" gives parts[0] = "ElementName=box", which does not
                // start with "Path=", so that whole string becomes the path.
                case "Binding":
                    // {Binding Path[, Converter={StaticResource Key}]}
                    string[] parts = arg.Split(',');
                    string path = parts[0].Trim().StartsWith("Path=") ? parts[0].Trim().Substring(5) : parts[0].Trim();
                    DependencyProperty dp = DependencyProperty.Find(type, prop);
                    string converter = parts.Skip(1).Select(a => a.Trim()).FirstOrDefault(a => a.StartsWith("Converter="));
                    // The binding is set only on a FrameworkElement target with a dependency
                    // property of that name. Otherwise it is dropped without error and the
                    // property keeps its value, whereas Silverlight reports a parse error for a
                    // binding on a property that is not a dependency property.
                    if (dp != null && obj is FrameworkElement fe)
                        fe.SetBinding(dp, new System.Windows.Data.Binding(path) { Converter = converter == null ? null : (System.Windows.Data.IValueConverter)FindResource(converter.Substring(converter.LastIndexOf(' ') + 1)) });
                    return null;
                case "x:Null":
                    return null;
                case "TemplateBinding":
                    return TemplateBinding(obj, type, prop, arg);
                default:
                    throw new System.Windows.Markup.XamlParseException("Unknown markup extension " + kind);
            }
        }

        object FindResource(string key)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                object r = ResourcesOf(stack[i]);
                if (r is IDictionary d && d.Contains(key)) return d[key];
            }
            if (Application.Current != null && Application.Current.Resources is IDictionary app && app.Contains(key)) return app[key];
            IDictionary theme = ThemeResources();
            return theme.Contains(key) ? theme[key] : null;
        }

        static object ResourcesOf(object o)
        {
            PropertyInfo p = o.GetType().GetProperty("Resources", BindingFlags.Public | BindingFlags.Instance);
            return p?.GetValue(o);
        }

        static IDictionary ThemeResources()
        {
            if (themeResources == null)
                themeResources = (IDictionary)Load(ThemeXaml.Text);
            return themeResources;
        }

        void ApplyPropertyElement(object obj, Type type, XElement pe)
        {
            string local = pe.Name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = ResolveType(XName.Get(local.Substring(0, dot), pe.Name.NamespaceName));
            string prop = local.Substring(dot + 1);
            var values = pe.Elements().Where(c => !ignorable.Contains(c.Name.NamespaceName)).ToList();
            PropertyInfo p = owner.IsAssignableFrom(type) ? FindProperty(type, prop) : null;
            if (p == null)
            {
                foreach (XElement v in values)
                    SetAttachedObject(obj, owner, prop, Build(v, null));
                return;
            }
            object current = p.CanRead ? p.GetValue(obj) : null;
            bool isCollection = current is IList || current is IDictionary;
            if (isCollection && !(values.Count == 1 && p.PropertyType.IsAssignableFrom(ResolveType(values[0].Name))))
            {
                foreach (XElement v in values) AddToCollection(current, Build(v, null), v);
                return;
            }
            if (values.Count == 0) { SetProperty(obj, type, prop, pe.Value.Trim()); return; }
            p.SetValue(obj, Build(values[0], null));
        }

        static void SetAttachedObject(object obj, Type owner, string prop, object value)
        {
            MethodInfo set = owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
            if (set != null) { set.Invoke(null, new[] { obj, value }); return; }
            DependencyProperty dp = DependencyProperty.Find(owner, prop);
            if (dp == null) throw new System.Windows.Markup.XamlParseException("Unknown attached property " + owner.Name + "." + prop);
            ((DependencyObject)obj).SetValue(dp, value);
        }

        void AddToCollection(object collection, object item, XElement source)
        {
            if (collection is IDictionary d)
            {
                string key = (string)source.Attribute(XName.Get("Key", XNs)) ?? (string)source.Attribute(XName.Get("Name", XNs)) ?? (string)source.Attribute("Name");
                object k = key ?? (object)(item as Style)?.TargetType;
                if (k == null) throw new System.Windows.Markup.XamlParseException("A resource needs an x:Key: " + source.Name.LocalName);
                d[k] = item;
                if (stack.Count > 0 && stack[stack.Count - 1] is FrameworkElement owner && item is System.Windows.Media.Animation.Storyboard sb)
                    sb.NameScopeOwner = owner;
            }
            else ((IList)collection).Add(item);
        }

        void AddContent(object obj, Type type, object child, XElement source)
        {
            if (obj is IList list && !(obj is DependencyObject && ContentPropertyName(type) != null)) { list.Add(child); return; }
            if (obj is IDictionary) { AddToCollection(obj, child, source); return; }
            string cp = ContentPropertyName(type);
            if (cp == null) throw new System.Windows.Markup.XamlParseException(type.Name + " does not support direct content");
            PropertyInfo p = FindProperty(type, cp);
            object current = p.CanRead ? p.GetValue(obj) : null;
            if ((current is IList || current is IDictionary) && !p.PropertyType.IsInstanceOfType(child)) AddToCollection(current, child, source);
            else p.SetValue(obj, child);
        }

        void SetText(object obj, Type type, string text)
        {
            string cp = FindProperty(type, "Text") != null ? "Text" : ContentPropertyName(type);
            if (cp == null) throw new System.Windows.Markup.XamlParseException(type.Name + " does not support text content");
            SetProperty(obj, type, cp, text);
        }

        static string ContentPropertyName(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                var attr = t.GetCustomAttribute<System.Windows.Markup.ContentPropertyAttribute>(false);
                if (attr != null) return attr.Name;
                if (ContentProperties.TryGetValue(t.Name, out string n)) return n;
            }
            return null;
        }

        // ---- types ----

        Type ResolveType(XName name)
        {
            string key = name.NamespaceName + "|" + name.LocalName;
            lock (typeCache)
                if (typeCache.TryGetValue(key, out Type cached)) return cached;
            Type t = null;
            string ns = name.NamespaceName;
            // The presentation namespace, or no namespace, is searched through the fixed CLR
            // namespace list in order, and the first match wins; Silverlight maps that namespace
            // through the assemblies' XmlnsDefinition attributes instead.
            if (ns == PresentationNs || ns.Length == 0)
            {
                foreach (string clr in PresentationClrNamespaces)
                    if ((t = FindType(clr + "." + name.LocalName)) != null) break;
                if (t == null && name.LocalName == "PhoneApplicationPage") t = typeof(Microsoft.Phone.Controls.PhoneApplicationPage);
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                // The part after ';' (such as assembly=...) is dropped, and FindType searches only
                // assemblies already loaded, so a type in an assembly not yet loaded is not found;
                // Silverlight loads the assembly that the mapping names.
                string clr = ns.Substring("clr-namespace:".Length).Split(';')[0];
                t = FindType(clr + "." + name.LocalName);
            }
            if (t == null) throw new System.Windows.Markup.XamlParseException("The type '" + name.LocalName + "' was not found (" + ns + ")");
            lock (typeCache) typeCache[key] = t;
            return t;
        }

        static Type FindType(string fullName)
        {
            Type t = Type.GetType(fullName);
            if (t != null) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = a.GetType(fullName)) != null) return t;
            return null;
        }

        // ---- type converters ----

        object ConvertValue(string s, Type t)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            Type under = Nullable.GetUnderlyingType(t);
            if (under != null) return ConvertValue(s, under);
            if (t.IsEnum) return Enum.Parse(t, s.Trim(), true);
            if (t == typeof(double) || t == typeof(float))
            {
                if (s == "Auto" || s == "*") return t == typeof(double) ? double.NaN : (object)float.NaN;
                return Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), t);
            }
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(Type)) return ResolveType(XName.Get(s.Contains(':') ? s.Substring(s.IndexOf(':') + 1) : s, (s.Contains(':') ? current?.GetNamespaceOfPrefix(s.Substring(0, s.IndexOf(':')))?.NamespaceName : null) ?? PresentationNs));
            if (t == typeof(DependencyProperty))
            {
                Type target = stack.OfType<Style>().LastOrDefault()?.TargetType;
                return DependencyProperty.Find(target ?? typeof(FrameworkElement), s) ?? throw new System.Windows.Markup.XamlParseException("Unknown property " + s);
            }
            double[] nums = null;
            string[] parts = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.All(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                nums = parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            switch (t.Name)
            {
                case "Thickness":
                case "CornerRadius":
                    if (nums.Length == 1) return Activator.CreateInstance(t, nums[0]);
                    if (nums.Length == 2) return Activator.CreateInstance(t, nums[0], nums[1], nums[0], nums[1]);
                    return Activator.CreateInstance(t, nums[0], nums[1], nums[2], nums[3]);
                case "Point":
                case "Size":
                case "Rect":
                    return Activator.CreateInstance(t, nums.Cast<object>().ToArray());
                case "GridLength":
                    return ParseGridLength(s);
                case "Color":
                    return ParseColor(s);
                case "Brush":
                case "SolidColorBrush":
                    return new System.Windows.Media.SolidColorBrush(ParseColor(s));
                case "ImageSource":
                case "BitmapSource":
                case "BitmapImage":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                case "Duration":
                    if (s == "Automatic" || s == "Forever") return t.GetProperty(s, BindingFlags.Public | BindingFlags.Static).GetValue(null);
                    return Activator.CreateInstance(t, TimeSpan.Parse(s, CultureInfo.InvariantCulture));
                case "KeyTime":
                    return t.GetMethod("FromTimeSpan").Invoke(null, new object[] { TimeSpan.Parse(s, CultureInfo.InvariantCulture) });
                case "FontWeight":
                    return typeof(FontWeights).GetProperty(s).GetValue(null);
                case "PointCollection":
                case "DoubleCollection":
                    object coll = Activator.CreateInstance(t);
                    var list = (IList)coll;
                    if (t.Name == "DoubleCollection") foreach (double d in nums) list.Add(d);
                    else for (int i = 0; i + 1 < nums.Length; i += 2) list.Add(new Point(nums[i], nums[i + 1]));
                    return coll;
            }
            MethodInfo parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            ConstructorInfo ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length >= 1 && c.GetParameters()[0].ParameterType == typeof(string)
                && c.GetParameters().Skip(1).All(pp => pp.IsOptional || pp.GetCustomAttribute<ParamArrayAttribute>() != null));
            if (ctor != null)
                return ctor.Invoke(ctor.GetParameters().Select((pp, i) => i == 0 ? s : pp.GetCustomAttribute<ParamArrayAttribute>() != null ? Array.CreateInstance(pp.ParameterType.GetElementType(), 0) : pp.DefaultValue).ToArray());
            throw new System.Windows.Markup.XamlParseException("Cannot convert '" + s + "' to " + t.Name);
        }

        static GridLength ParseGridLength(string s)
        {
            if (s == "Auto") return new GridLength(1.0, GridUnitType.Auto);
            if (s.EndsWith("*"))
            {
                string n = s.TrimEnd('*');
                return new GridLength(n.Length == 0 ? 1.0 : double.Parse(n, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture), GridUnitType.Pixel);
        }

        internal static System.Windows.Media.Color ParseColor(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                string h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
                if (h.Length == 6) h = "FF" + h;
                uint v = uint.Parse(h, NumberStyles.HexNumber);
                return System.Windows.Media.Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo named = typeof(System.Windows.Media.Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named != null) return (System.Windows.Media.Color)named.GetValue(null);
            throw new System.Windows.Markup.XamlParseException("Unknown colour " + s);
        }
    }
}
