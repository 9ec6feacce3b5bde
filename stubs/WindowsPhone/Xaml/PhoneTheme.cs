// Stand-in for the Windows Phone 8 theme resources (dark theme, blue accent) that {StaticResource Phone...} finds last.
using System;
using System.Collections.Generic;

namespace System.Windows.Markup
{
    internal static class PhoneTheme
    {
        static ResourceDictionary resources;
        static bool loading;
        static readonly object gate = new object();

        internal static bool TryGet(object key, out object value)
        {
            value = null;
            ResourceDictionary d = Resources;
            return d != null && ((IDictionary<object, object>)d).TryGetValue(key, out value);
        }

        /// <summary>The theme dictionary (null while it is being built).</summary>
        internal static ResourceDictionary Resources
        {
            get
            {
                lock (gate)
                {
                    if (resources == null && !loading)
                    {
                        loading = true;
                        try { resources = (ResourceDictionary)XamlLoader.Load(Xaml); }
                        finally { loading = false; }
                    }
                    return resources;
                }
            }
        }

        /// <summary>
        /// The phone defines many more Phone resources, PhoneTextBoxBrush among them, and follows
        /// the user's light or dark theme and accent colour; this dictionary is fixed to the dark
        /// theme with a blue accent, and TryGet returns false for any key it lacks.
        /// </summary>
        const string Xaml = @"<ResourceDictionary
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    xmlns:system=""clr-namespace:System;assembly=mscorlib"">
  <FontFamily x:Key=""PhoneFontFamilyNormal"">Segoe WP</FontFamily>
  <FontFamily x:Key=""PhoneFontFamilyLight"">Segoe WP Light</FontFamily>
  <FontFamily x:Key=""PhoneFontFamilySemiLight"">Segoe WP SemiLight</FontFamily>
  <FontFamily x:Key=""PhoneFontFamilySemiBold"">Segoe WP Semibold</FontFamily>
  <FontFamily x:Key=""PhoneFontFamilyBold"">Segoe WP Bold</FontFamily>
  <FontFamily x:Key=""PhoneFontFamilyBlack"">Segoe WP Black</FontFamily>
  <system:Double x:Key=""PhoneFontSizeSmall"">18.667</system:Double>
  <system:Double x:Key=""PhoneFontSizeNormal"">20</system:Double>
  <system:Double x:Key=""PhoneFontSizeMedium"">22.667</system:Double>
  <system:Double x:Key=""PhoneFontSizeMediumLarge"">25.333</system:Double>
  <system:Double x:Key=""PhoneFontSizeLarge"">32</system:Double>
  <system:Double x:Key=""PhoneFontSizeExtraLarge"">42.667</system:Double>
  <system:Double x:Key=""PhoneFontSizeExtraExtraLarge"">72</system:Double>
  <system:Double x:Key=""PhoneFontSizeHuge"">186.667</system:Double>
  <Thickness x:Key=""PhoneHorizontalMargin"">12,0</Thickness>
  <Thickness x:Key=""PhoneVerticalMargin"">0,12</Thickness>
  <Thickness x:Key=""PhoneMargin"">12</Thickness>
  <Thickness x:Key=""PhoneTouchTargetOverhang"">12</Thickness>
  <Thickness x:Key=""PhoneBorderThickness"">3</Thickness>
  <Color x:Key=""PhoneForegroundColor"">#FFFFFFFF</Color>
  <Color x:Key=""PhoneBackgroundColor"">#FF000000</Color>
  <Color x:Key=""PhoneContrastForegroundColor"">#FF000000</Color>
  <Color x:Key=""PhoneContrastBackgroundColor"">#FFFFFFFF</Color>
  <Color x:Key=""PhoneAccentColor"">#FF1BA1E2</Color>
  <Color x:Key=""PhoneChromeColor"">#FF1F1F1F</Color>
  <Color x:Key=""PhoneSubtleColor"">#99FFFFFF</Color>
  <Color x:Key=""PhoneDisabledColor"">#66FFFFFF</Color>
  <Color x:Key=""PhoneBorderColor"">#BFFFFFFF</Color>
  <Color x:Key=""PhoneInactiveColor"">#33FFFFFF</Color>
  <Color x:Key=""PhoneSemitransparentColor"">#AA000000</Color>
  <SolidColorBrush x:Key=""PhoneForegroundBrush"" Color=""{StaticResource PhoneForegroundColor}""/>
  <SolidColorBrush x:Key=""PhoneBackgroundBrush"" Color=""{StaticResource PhoneBackgroundColor}""/>
  <SolidColorBrush x:Key=""PhoneContrastForegroundBrush"" Color=""{StaticResource PhoneContrastForegroundColor}""/>
  <SolidColorBrush x:Key=""PhoneContrastBackgroundBrush"" Color=""{StaticResource PhoneContrastBackgroundColor}""/>
  <SolidColorBrush x:Key=""PhoneAccentBrush"" Color=""{StaticResource PhoneAccentColor}""/>
  <SolidColorBrush x:Key=""PhoneChromeBrush"" Color=""{StaticResource PhoneChromeColor}""/>
  <SolidColorBrush x:Key=""PhoneSubtleBrush"" Color=""{StaticResource PhoneSubtleColor}""/>
  <SolidColorBrush x:Key=""PhoneDisabledBrush"" Color=""{StaticResource PhoneDisabledColor}""/>
  <SolidColorBrush x:Key=""PhoneBorderBrush"" Color=""{StaticResource PhoneBorderColor}""/>
  <SolidColorBrush x:Key=""PhoneInactiveBrush"" Color=""{StaticResource PhoneInactiveColor}""/>
  <SolidColorBrush x:Key=""PhoneSemitransparentBrush"" Color=""{StaticResource PhoneSemitransparentColor}""/>
  <SolidColorBrush x:Key=""PhoneTransparentBrush"" Color=""Transparent""/>
  <Style x:Key=""PhoneTextBlockBase"" TargetType=""TextBlock"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilyNormal}""/>
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeNormal}""/>
    <Setter Property=""Foreground"" Value=""{StaticResource PhoneForegroundBrush}""/>
    <Setter Property=""Margin"" Value=""{StaticResource PhoneHorizontalMargin}""/>
  </Style>
  <Style x:Key=""PhoneTextNormalStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}""/>
  <Style x:Key=""PhoneTextSmallStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeSmall}""/>
    <Setter Property=""Foreground"" Value=""{StaticResource PhoneSubtleBrush}""/>
  </Style>
  <Style x:Key=""PhoneTextSubtleStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""Foreground"" Value=""{StaticResource PhoneSubtleBrush}""/>
  </Style>
  <Style x:Key=""PhoneTextAccentStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilySemiBold}""/>
    <Setter Property=""Foreground"" Value=""{StaticResource PhoneAccentBrush}""/>
  </Style>
  <Style x:Key=""PhoneTextLargeStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilySemiLight}""/>
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeLarge}""/>
  </Style>
  <Style x:Key=""PhoneTextExtraLargeStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilySemiLight}""/>
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeExtraLarge}""/>
  </Style>
  <Style x:Key=""PhoneTextGroupHeaderStyle"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilySemiLight}""/>
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeLarge}""/>
    <Setter Property=""Foreground"" Value=""{StaticResource PhoneSubtleBrush}""/>
  </Style>
  <Style x:Key=""PhoneTextTitle1Style"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilySemiLight}""/>
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeExtraExtraLarge}""/>
  </Style>
  <Style x:Key=""PhoneTextTitle2Style"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontFamily"" Value=""{StaticResource PhoneFontFamilySemiLight}""/>
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeLarge}""/>
  </Style>
  <Style x:Key=""PhoneTextTitle3Style"" TargetType=""TextBlock"" BasedOn=""{StaticResource PhoneTextBlockBase}"">
    <Setter Property=""FontSize"" Value=""{StaticResource PhoneFontSizeMedium}""/>
  </Style>
</ResourceDictionary>";
    }
}
