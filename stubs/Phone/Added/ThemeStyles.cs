// Stand-in for Silverlight's default styles (generic.xaml) and {TemplateBinding} (phone platform stand-in): a control
// whose DefaultStyleKey is a type gets the style for that type from Themes/Generic.xaml in the type's assembly (the
// platform's own controls from the theme below); a template's {TemplateBinding X} follows X on the templated control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public abstract partial class FrameworkTemplate
    {
        /// <summary>The control whose template is being built (the target of {TemplateBinding}).</summary>
        [ThreadStatic] internal static FrameworkElement BuildingFor;
    }
}

namespace System.Windows.Controls
{
    public partial class Slider
    {
        FrameworkElement thumb;

        public override void OnApplyTemplate()
        {
            thumb = GetTemplateChild("HorizontalCenterElement") as FrameworkElement;
            SizeChanged += (s, e) => PlaceThumb();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            PlaceThumb();
        }

        /// <summary>Moves the thumb along the track to the value.</summary>
        void PlaceThumb()
        {
            if (thumb == null || Maximum <= Minimum) return;
            double room = Math.Max(0, ActualWidth - (double.IsNaN(thumb.Width) ? 0 : thumb.Width));
            thumb.RenderTransform = new TranslateTransform { X = room * (Value - Minimum) / (Maximum - Minimum) };
        }
    }
}

namespace PhoneStandIn.Xaml
{
    internal partial class XamlLoader
    {
        const string PlatformGeneric = @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
  <Style TargetType=""Slider"">
    <Setter Property=""Template""><Setter.Value><ControlTemplate TargetType=""Slider"">
      <Grid x:Name=""HorizontalTemplate"" Background=""Transparent"">
        <Rectangle x:Name=""HorizontalTrack"" Height=""12"" Fill=""#FF555555"" VerticalAlignment=""Center""/>
        <Rectangle x:Name=""HorizontalCenterElement"" Width=""12"" Height=""36"" Fill=""#FFFFFFFF"" HorizontalAlignment=""Left"" VerticalAlignment=""Center""/>
      </Grid>
    </ControlTemplate></Setter.Value></Setter>
  </Style>
</ResourceDictionary>";

        XElement current;                          // the element whose attributes are being read
        static readonly Dictionary<Assembly, IDictionary> generic = new Dictionary<Assembly, IDictionary>();
        static readonly bool hooked = Hook();

        static bool Hook()
        {
            Control.ThemeStyle = FindThemeStyle;
            Style.ValueConverter = (v, t) => v is string s ? new XamlLoader(null, null).ConvertValue(s, t) : v;
            return true;
        }

        static Style FindThemeStyle(object key)
        {
            var t = key as Type;
            if (t == null) return null;
            IDictionary d;
            lock (generic)
                if (!generic.TryGetValue(t.Assembly, out d)) generic[t.Assembly] = d = LoadGeneric(t.Assembly);
            return d?[t] as Style;
        }

        static IDictionary LoadGeneric(Assembly a)
        {
            if (a == typeof(XamlLoader).Assembly) return (IDictionary)Load(PlatformGeneric);
            string name = a.GetManifestResourceNames().FirstOrDefault(n => n.Equals("Themes/Generic.xaml", StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (var r = new StreamReader(a.GetManifestResourceStream(name)))
                return (IDictionary)Load(r.ReadToEnd());
        }

        /// <summary>{TemplateBinding X}: the element follows X of the templated control.</summary>
        static object TemplateBinding(object obj, Type type, string prop, string source)
        {
            var parent = FrameworkTemplate.BuildingFor;
            if (parent == null) return null;
            DependencyProperty dp = DependencyProperty.Find(type, prop);
            if (dp != null && obj is FrameworkElement fe)
            {
                fe.SetBinding(dp, new System.Windows.Data.Binding(source) { Source = parent });
                return null;
            }
            return parent.GetType().GetProperty(source)?.GetValue(parent);
        }
    }
}
