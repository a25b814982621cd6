// Stand-in for Silverlight's System.Windows value types, enums and small classes (phone platform stand-in):
// Point, Size, Rect, Thickness, CornerRadius, Duration, GridLength, alignments, fonts, MessageBox, routed event args.
using System.Collections.Generic;
using System.Globalization;

namespace System.Windows
{
    public partial struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point p && p == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    public partial struct Size
    {
        /// <summary>
        /// A negative width or height is kept as given, whereas Silverlight's Size constructor
        /// throws ArgumentException for it.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size s && s == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode() * 31; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height); }
    }

    public partial struct Rect
    {
        /// <summary>
        /// A negative width or height is kept as given, whereas Silverlight's Rect constructor
        /// throws ArgumentException for it.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point p1, Point p2) : this(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y)) { }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool Contains(Point p) { return p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom; }
        public static bool operator ==(Rect a, Rect b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object o) { return o is Rect r && r == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Width.GetHashCode() * 31 ^ Height.GetHashCode() * 131; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height); }
    }

    public partial struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static bool operator ==(Thickness a, Thickness b) { return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom; }
        public static bool operator !=(Thickness a, Thickness b) { return !(a == b); }
        public override bool Equals(object o) { return o is Thickness t && t == this; }
        public override int GetHashCode() { return Left.GetHashCode() ^ Top.GetHashCode() * 7 ^ Right.GetHashCode() * 31 ^ Bottom.GetHashCode() * 131; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom); }
    }

    public partial struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft) { TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public partial struct Duration
    {
        readonly int kind; // 0 timespan, 1 automatic, 2 forever
        readonly TimeSpan span;
        public Duration(TimeSpan timeSpan) { span = timeSpan; kind = 0; }
        Duration(int k) { span = TimeSpan.Zero; kind = k; }
        public static Duration Automatic { get { return new Duration(1); } }
        public static Duration Forever { get { return new Duration(2); } }
        public TimeSpan TimeSpan { get { if (kind != 0) throw new InvalidOperationException("Duration has no TimeSpan."); return span; } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
        public static bool operator ==(Duration a, Duration b) { return a.kind == b.kind && a.span == b.span; }
        public static bool operator !=(Duration a, Duration b) { return !(a == b); }
        public override bool Equals(object o) { return o is Duration d && d == this; }
        public override int GetHashCode() { return span.GetHashCode() + kind; }
        public override string ToString() { return kind == 1 ? "Automatic" : kind == 2 ? "Forever" : span.ToString(); }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public partial struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = type == GridUnitType.Auto ? 1 : value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return GridUnitType == GridUnitType.Pixel; } }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public override string ToString() { return IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture); }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { NoWrap = 1, Wrap = 2 }

    public partial struct FontWeight
    {
        internal int Weight;
        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }
        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }
        public override bool Equals(object o) { return o is FontWeight w && w == this; }
        public override int GetHashCode() { return Weight; }
        public override string ToString() { return Weight >= 700 ? "Bold" : Weight >= 600 ? "SemiBold" : Weight <= 300 ? "Light" : "Normal"; }
    }

    public static partial class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Weight = 600 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static partial class MessageBox
    {
        /// <summary>Set by the shell: (text, caption, button) → the user's answer. Default: OK.</summary>
        internal static Func<string, string, MessageBoxButton, MessageBoxResult> Asker;
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // With no Asker set, nothing is shown and OK comes back even for OKCancel, whereas
            // Silverlight shows a modal box and returns the button the user chose.
            return Asker != null ? Asker(messageBoxText, caption ?? "", button) : MessageBoxResult.OK;
        }
    }

    public partial class RoutedEventArgs : EventArgs
    {
        internal bool handled;
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed partial class RoutedEvent
    {
        internal readonly string Name;
        internal readonly bool Bubbles;
        internal RoutedEvent(string name, bool bubbles = true) { Name = name; Bubbles = bubbles; }
        public override string ToString() { return Name; }
    }

    public partial class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public partial class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    /// <summary>A property path: a string ("(Canvas.Top)", "(UIElement.RenderTransform).(CompositeTransform.TranslateX)") or one property.</summary>
    public sealed partial class PropertyPath : DependencyObject
    {
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public PropertyPath(object parameter)
        {
            Property = parameter as DependencyProperty;
            Path = Property != null ? "(" + Property.OwnerType.Name + "." + Property.Name + ")" : Convert.ToString(parameter, CultureInfo.InvariantCulture);
        }
        public string Path { get; private set; }
        /// <summary>Set when made from a DependencyProperty.</summary>
        internal DependencyProperty Property { get; private set; }
        public override string ToString() { return Path; }
    }

    public partial class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    /// <summary>Holds resources by key (styles, brushes, storyboards, converters); a missing key reads as null.</summary>
    public partial class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out var v) ? v : null; }
            set { base[key] = value; }
        }
        public bool Contains(object key) { return ContainsKey(key); }
    }

    public abstract partial class SetterBase : DependencyObject { }

    public sealed partial class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed partial class SetterBaseCollection : PresentationFrameworkCollection<SetterBase> { }

    public sealed partial class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();

        /// <summary>Converts a setter's value (e.g. a XAML string) to the property's type; the XAML loader sets it.</summary>
        internal static Func<object, Type, object> ValueConverter;

        /// <summary>Sets each setter's value on the element where it has no local value of its own.</summary>
        internal void Apply(FrameworkElement e)
        {
            // The base style runs first and stores its values as local values, so the loop below
            // then skips any property the base already set. For a property both styles set, the
            // BasedOn value stays, unlike Silverlight, where the derived style's setter wins.
            BasedOn?.Apply(e);
            foreach (var sb in Setters)
            {
                if (!(sb is Setter s)) continue;
                var dp = s.Property;
                if (dp == null || e.ReadLocalValue(dp) != DependencyProperty.UnsetValue) continue;
                // The style's value is written as a local value here. Silverlight keeps style
                // values below local ones, so there ReadLocalValue still gives UnsetValue,
                // ClearValue leaves the style's value in place, and a later style could still set
                // the property.
                e.SetValue(dp, ConvertTo(s.Value, dp.PropertyType));
            }
        }

        internal static object ConvertTo(object v, Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (ValueConverter != null && v is string) return ValueConverter(v, t);
            if (t.IsEnum && v is string s) return Enum.Parse(t, s, true);
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            if (t == typeof(string)) return v.ToString();
            return v;
        }
    }

    /// <summary>Base of the templates: the XAML loader fills Factory, which builds a fresh copy of the template's tree.</summary>
    public abstract partial class FrameworkTemplate : DependencyObject
    {
        internal Func<object> Factory;
        internal DependencyObject Build() { return Factory?.Invoke() as DependencyObject; }
    }

    public partial class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return Build(); }
    }
}

namespace System.Windows.Media
{
    /// <summary>Stand-in for Silverlight's FontFamily: a font name.</summary>
    public partial class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public override string ToString() { return Source; }
    }
}
