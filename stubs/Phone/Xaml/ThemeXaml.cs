// Stand-in for the phone's dark theme resources (the Phone* keys that {StaticResource} finds last).
namespace PhoneStandIn.Xaml
{
    /// <summary>
    /// A fixed dark theme with few Phone* keys; a phone's theme and accent brush follow the user's
    /// settings, and it defines many more keys.
    /// </summary>
    internal static class ThemeXaml
    {
        public const string Text = @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:sys=""clr-namespace:System;assembly=mscorlib"">
  <FontFamily x:Key=""PhoneFontFamilyNormal"">Segoe WP</FontFamily>
  <FontFamily x:Key=""PhoneFontFamilySemiLight"">Segoe WP SemiLight</FontFamily>
  <sys:Double x:Key=""PhoneFontSizeNormal"">20</sys:Double>
  <sys:Double x:Key=""PhoneFontSizeMedium"">22.667</sys:Double>
  <sys:Double x:Key=""PhoneFontSizeLarge"">32</sys:Double>
  <SolidColorBrush x:Key=""PhoneForegroundBrush"" Color=""#FFFFFFFF""/>
  <SolidColorBrush x:Key=""PhoneBackgroundBrush"" Color=""#FF000000""/>
  <SolidColorBrush x:Key=""PhoneAccentBrush"" Color=""#FF1BA1E2""/>
  <SolidColorBrush x:Key=""PhoneSubtleBrush"" Color=""#99FFFFFF""/>
  <Style x:Key=""PhoneTextNormalStyle"" TargetType=""TextBlock"">
    <Setter Property=""FontSize"" Value=""20""/><Setter Property=""Foreground"" Value=""#FFFFFFFF""/><Setter Property=""Margin"" Value=""12,0,12,0""/>
  </Style>
  <Style x:Key=""PhoneTextTitle1Style"" TargetType=""TextBlock"">
    <Setter Property=""FontSize"" Value=""72""/><Setter Property=""Foreground"" Value=""#FFFFFFFF""/><Setter Property=""Margin"" Value=""9,-7,0,0""/>
  </Style>
  <Style x:Key=""PhoneTextTitle2Style"" TargetType=""TextBlock"">
    <Setter Property=""FontSize"" Value=""48""/><Setter Property=""Foreground"" Value=""#FFFFFFFF""/><Setter Property=""Margin"" Value=""10,-2,0,0""/>
  </Style>
</ResourceDictionary>";
    }
}
