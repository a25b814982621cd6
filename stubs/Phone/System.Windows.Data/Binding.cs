// Stand-in for Silverlight's System.Windows.Data (phone platform stand-in): Binding, IValueConverter, BindingMode and
// the expression that keeps a target property in step with its source (DataContext, Source or ElementName).
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public partial class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public string ElementName { get; set; }
        public object Source { get; set; }
    }

    public partial class BindingExpression
    {
        readonly FrameworkElement target;
        internal readonly DependencyProperty Property;
        public Binding ParentBinding { get; private set; }
        object source;
        bool writing;

        internal BindingExpression(FrameworkElement target, DependencyProperty dp, Binding binding) { this.target = target; Property = dp; ParentBinding = binding; }

        string[] Steps { get { var p = ParentBinding.Path?.Path; return string.IsNullOrWhiteSpace(p) || p.Trim() == "." ? new string[0] : p.Split('.'); } }

        object Source()
        {
            var b = ParentBinding;
            if (b.Source != null) return b.Source;
            if (b.ElementName != null) return target.FindName(b.ElementName);
            return Property == FrameworkElement.DataContextProperty ? (target.Parent as FrameworkElement)?.DataContext : target.DataContext;
        }

        /// <summary>Reads the source along the path and sets the target property (listening to the source for changes).</summary>
        internal void Update()
        {
            if (writing) return;
            Detach();
            source = Source();
            object v = source;
            var steps = Steps;
            int i = 0;
            for (; i < steps.Length && v != null; i++)
            {
                // Only the source object itself is listened to. A change to a property further
                // along a dotted path does not update the target here. The platform's binding
                // listens at each step of the path.
                if (i == 0) Attach(v);
                v = v.GetType().GetProperty(steps[i].Trim(), BindingFlags.Public | BindingFlags.Instance)?.GetValue(v);
            }
            var b = ParentBinding;
            // A path that does not reach its end (no DataContext yet) gives the default without the converter.
            if (b.Converter != null && source != null && i == steps.Length) v = b.Converter.Convert(v, Property.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
            writing = true;
            try { target.SetValue(Property, v == null ? Property.DefaultValue : Style.ConvertTo(v, Property.PropertyType)); }
            finally { writing = false; }
        }

        object listened;
        void Attach(object o)
        {
            listened = o;
            if (o is INotifyPropertyChanged n) n.PropertyChanged += OnSourceChanged;
            else if (o is UIElement u) u.Observers += OnElementChanged;
        }

        internal void Detach()
        {
            if (listened is INotifyPropertyChanged n) n.PropertyChanged -= OnSourceChanged;
            else if (listened is UIElement u) u.Observers -= OnElementChanged;
            listened = null;
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            var steps = Steps;
            if (steps.Length > 0 && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == steps[0].Trim())) Update();
        }

        void OnElementChanged(DependencyPropertyChangedEventArgs e)
        {
            var steps = Steps;
            if (steps.Length > 0 && e.Property.Name == steps[0].Trim()) Update();
        }

        /// <summary>TwoWay: a new target value goes back to the source property.</summary>
        internal void WriteBack(object value)
        {
            var b = ParentBinding;
            var steps = Steps;
            if (writing || b.Mode != BindingMode.TwoWay || steps.Length == 0) return;
            object o = source;
            for (int i = 0; i < steps.Length - 1 && o != null; i++) o = o.GetType().GetProperty(steps[i].Trim())?.GetValue(o);
            var p = o?.GetType().GetProperty(steps[steps.Length - 1].Trim());
            if (p == null || !p.CanWrite) return;
            if (b.Converter != null) value = b.Converter.ConvertBack(value, p.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
            writing = true;
            try { p.SetValue(o, Style.ConvertTo(value, p.PropertyType)); }
            finally { writing = false; }
        }
    }
}
