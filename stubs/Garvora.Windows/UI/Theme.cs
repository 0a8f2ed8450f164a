// Stand-in for the maker's Garvora.UI.Theme (WPF): the shared text and divider styles and brushes,
// light or dark (System follows Windows' app mode), in two densities.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.UI.Controls;
using Garvora.UI.Preferences;
using Microsoft.Win32;

namespace Garvora.UI.Theme;

public static class GarvoraTheme
{
    static ResourceDictionary? _applied;

    /// <summary>Replaces the theme resources in the application's resources.</summary>
    public static void Apply(UiPreferences prefs)
    {
        if (Application.Current is not { } app) return;
        var dark = prefs.Theme switch
        {
            ThemeChoice.Dark => true,
            ThemeChoice.Light => false,
            _ => SystemUsesDark(),
        };
        var next = Build(dark, prefs.Density == UiDensity.Larger ? 1.2 : 1.0);
        if (_applied is not null) app.Resources.MergedDictionaries.Remove(_applied);
        app.Resources.MergedDictionaries.Add(next);
        _applied = next;
    }

    static bool SystemUsesDark()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            return key?.GetValue("AppsUseLightTheme") is int light && light == 0;
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return false;
        }
    }

    static ResourceDictionary Build(bool dark, double scale)
    {
        var d = new ResourceDictionary
        {
            ["Garvora.Background"] = Brush(dark ? "#1E1E1E" : "#F5F5F5"),
            ["Garvora.Surface"] = Brush(dark ? "#2B2B2B" : "#FFFFFF"),
            ["Garvora.Foreground"] = Brush(dark ? "#F0F0F0" : "#1B1B1B"),
            ["Garvora.Muted"] = Brush(dark ? "#A8A8A8" : "#666666"),
            ["Garvora.Border"] = Brush(dark ? "#444444" : "#DDDDDD"),
            ["Garvora.FontSize"] = 14 * scale,
        };
        d["Garvora.Text.Body"] = Text(14 * scale, FontWeights.Normal, "Garvora.Foreground");
        d["Garvora.Text.Title"] = Text(20 * scale, FontWeights.SemiBold, "Garvora.Foreground");
        d["Garvora.Text.Caption"] = Text(12 * scale, FontWeights.Normal, "Garvora.Muted");
        d["Garvora.Text.Section"] = Text(16 * scale, FontWeights.SemiBold, "Garvora.Foreground");
        var divider = new Style(typeof(Border));
        divider.Setters.Add(new Setter(FrameworkElement.HeightProperty, 1.0));
        divider.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("Garvora.Border")));
        d["Garvora.Divider"] = divider;
        // Check and radio boxes draw their text in the control colour: follow the theme instead.
        foreach (var type in new[] { typeof(CheckBox), typeof(ActionCheckBox), typeof(RadioButton) })
        {
            var s = new Style(type);
            s.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension("Garvora.Foreground")));
            d[type] = s;
        }
        return d;
    }

    static Style Text(double size, FontWeight weight, string foreground)
    {
        var s = new Style(typeof(TextBlock));
        s.Setters.Add(new Setter(TextBlock.FontSizeProperty, size));
        s.Setters.Add(new Setter(TextBlock.FontWeightProperty, weight));
        s.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(foreground)));
        return s;
    }

    static SolidColorBrush Brush(string hex)
    {
        var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        b.Freeze();
        return b;
    }
}
