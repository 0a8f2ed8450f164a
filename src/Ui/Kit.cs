/*
 * Builds WPF controls in code for the courier screens and formats distances and times for display.
 * Text and surfaces take their styles and colours from theme resources by key through resource
 * references, so the looks follow the theme. Explicit values such as accent brushes, weight or
 * foreground are set on top of those styles. The status brushes are static and frozen so every
 * screen can share them. The layout helpers drop null children, which lets callers pass optional
 * elements inline.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelneVex.Ui;

/// <summary>Виджеты и цвета курьерского интерфейса; тексты берут стили Garvora.Text.* из темы.</summary>
public static class Kit
{
    /// <summary>
    /// Shared by every caller; Frozen makes each brush read-only, so the one instance can be used
    /// from any thread.
    /// </summary>
    public static readonly Brush Delivering = Frozen(0x1E, 0x88, 0xE5);
    public static readonly Brush Late = Frozen(0xD3, 0x2F, 0x2F);
    public static readonly Brush Warn = Frozen(0xEF, 0x6C, 0x00);
    public static readonly Brush AwaitingPickup = Frozen(0x7E, 0x57, 0xC2);
    public static readonly Brush Delivered = Frozen(0x2E, 0x7D, 0x32);
    public static readonly Brush Offline = Frozen(0x9E, 0x9E, 0x9E);
    public static readonly Brush Online = Frozen(0x43, 0xA0, 0x47);
    public static readonly Brush Sos = Frozen(0xC6, 0x28, 0x28);

    /// <summary>
    /// Local values set here override the matching setters of the referenced style; weight only
    /// switches to SemiBold, and a null foreground leaves the style's colour.
    /// </summary>
    public static TextBlock Text(string text, string styleKey, Brush? foreground = null, bool weight = false, bool wrap = false)
    {
        var t = new TextBlock { Text = text, TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap };
        // A resource reference is looked up at run time and tracks later changes to the key,
        // unlike a one-off assignment of the style.
        t.SetResourceReference(FrameworkElement.StyleProperty, styleKey);
        if (foreground is not null) t.Foreground = foreground;
        if (weight) t.FontWeight = FontWeights.SemiBold;
        return t;
    }

    public static TextBlock Caption(string text) => Text(text, "Garvora.Text.Caption", wrap: true);

    public static TextBlock Muted(string text)
    {
        var t = Text(text, "Garvora.Text.Body", wrap: true);
        // A resource reference for the foreground overrides the Body style's own colour and still
        // updates when Garvora.Muted changes.
        t.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Muted");
        return t;
    }

    public static TextBlock Title(string text) => Text(text, "Garvora.Text.Title", wrap: true);

    public static TextBlock Section(string text) => Text(text, "Garvora.Text.Section", wrap: true);

    /// <param name="stretch">Fills the width it is given; false keeps the button to its text.</param>
    public static Button Button(string text, Action onClick, ButtonKind kind = ButtonKind.Normal, bool enabled = true, bool stretch = true)
    {
        // With stretch false the button sits at the left and is only as wide as its text plus
        // padding.
        var b = new Button
        {
            Content = text,
            IsEnabled = enabled,
            MinHeight = 40,
            Padding = new Thickness(14, 4, 14, 4),
            HorizontalAlignment = stretch ? HorizontalAlignment.Stretch : HorizontalAlignment.Left,
        };
        // Danger gives red Sos text; any other non-Normal kind gives blue Delivering text. Both
        // are SemiBold, and Normal keeps the theme's look.
        if (kind != ButtonKind.Normal)
        {
            b.Foreground = kind == ButtonKind.Danger ? Sos : Delivering;
            b.FontWeight = FontWeights.SemiBold;
        }
        // The visible text doubles as the accessible name.
        AutomationProperties.SetName(b, text);
        b.Click += (_, _) => onClick();
        return b;
    }

    public static Button IconButton(string glyph, string label, Action onClick)
    {
        // The glyph is a character in the Segoe MDL2 Assets icon font, so label supplies both the
        // tooltip and the accessible name.
        var b = new Button
        {
            Content = new TextBlock { Text = glyph, FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 16 },
            MinWidth = 40,
            MinHeight = 40,
            ToolTip = label,
        };
        AutomationProperties.SetName(b, label);
        b.Click += (_, _) => onClick();
        return b;
    }

    public static Border Card(UIElement content, Brush? accent = null)
    {
        // With an accent the left edge is 4 wide in the accent colour and the other edges are 1;
        // without one, all edges are 1 in the theme's Garvora.Border.
        var card = new Border
        {
            Child = content,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 8),
            BorderThickness = accent is null ? new Thickness(1) : new Thickness(4, 1, 1, 1),
        };
        card.SetResourceReference(Border.BackgroundProperty, "Garvora.Surface");
        if (accent is not null) card.BorderBrush = accent;
        else card.SetResourceReference(Border.BorderBrushProperty, "Garvora.Border");
        return card;
    }

    public static UIElement Banner(UIElement content, Brush accent)
    {
        // Clone returns a modifiable copy even of a frozen brush, so the shared accent stays
        // opaque. Example: Late becomes a red fill at 14% opacity behind the content, while the
        // left bar stays full red.
        var tint = accent.Clone();
        tint.Opacity = 0.14;
        tint.Freeze();
        return new Border
        {
            Child = content,
            Background = tint,
            BorderBrush = accent,
            BorderThickness = new Thickness(4, 0, 0, 0),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 0, 8),
        };
    }

    /// <summary>
    /// The text is always white at size 12, whatever the theme, so the accent needs enough
    /// contrast.
    /// </summary>
    public static UIElement Pill(string text, Brush accent) => new Border
    {
        Background = accent,
        CornerRadius = new CornerRadius(10),
        Padding = new Thickness(8, 2, 8, 2),
        VerticalAlignment = VerticalAlignment.Center,
        Child = new TextBlock { Text = text, Foreground = Brushes.White, FontSize = 12 },
    };

    public static UserControl Group(UIElement content, string? automationName = null)
    {
        // Not focusable and not a tab stop, so keyboard focus passes straight to the controls
        // inside; the optional name labels the group for assistive tools.
        var g = new UserControl { Content = content, Focusable = false, IsTabStop = false };
        if (automationName is not null) AutomationProperties.SetName(g, automationName);
        return g;
    }

    /// <summary>
    /// Spacing is added to the existing left margin of each child after the first one actually
    /// added. Example: spacing 8 with (a, null, b) gives b an extra 8 on its left and leaves a
    /// alone.
    /// </summary>
    public static StackPanel Row(double spacing, params UIElement?[] children)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var child in children)
        {
            if (child is null) continue;
            // Checking the panel's count rather than the loop position stops a leading null from
            // giving the first real child a gap; children that are not FrameworkElements get no
            // gap.
            if (row.Children.Count > 0 && child is FrameworkElement fe)
                fe.Margin = new Thickness(fe.Margin.Left + spacing, fe.Margin.Top, fe.Margin.Right, fe.Margin.Bottom);
            row.Children.Add(child);
        }
        return row;
    }

    public static StackPanel Column(params UIElement?[] children)
    {
        var column = new StackPanel();
        foreach (var child in children)
            if (child is not null) column.Children.Add(child);
        return column;
    }

    public static DockPanel Split(UIElement left, UIElement right)
    {
        var split = new DockPanel();
        // The right element goes in first because a DockPanel fills its remaining space with the
        // last child, so left takes whatever width is left over.
        DockPanel.SetDock(right, Dock.Right);
        // Ensures a gap of at least 8: a left margin of 2 becomes 8, and 12 stays 12.
        if (right is FrameworkElement fe) fe.Margin = new Thickness(Math.Max(fe.Margin.Left, 8), fe.Margin.Top, fe.Margin.Right, fe.Margin.Bottom);
        split.Children.Add(right);
        split.Children.Add(left);
        return split;
    }

    public static ScrollViewer Page(UIElement content, double maxWidth = 640)
    {
        // This replaces any margin the content already had, and only FrameworkElements get the
        // width cap.
        if (content is FrameworkElement fe)
        {
            fe.MaxWidth = maxWidth;
            fe.Margin = new Thickness(16, 12, 16, 24);
        }
        // With horizontal scrolling disabled the content is limited to the viewport's width, so
        // wrapping text wraps instead of running off the side.
        return new ScrollViewer
        {
            Content = content,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
    }

    /// <summary>
    /// One decimal in the user's culture: 12.345 gives "12.3 km" under English and "12,3 km" under
    /// Russian.
    /// </summary>
    public static string Km(double km) => km.ToString("0.0", CultureInfo.CurrentCulture) + " km";

    /// <summary>
    /// The input is milliseconds since the Unix epoch in UTC, shown as a 24-hour local time: epoch
    /// 0 on a UTC+3 machine gives "03:00".
    /// </summary>
    public static string Clock(long epochMs) =>
        DateTimeOffset.FromUnixTimeMilliseconds(epochMs).ToLocalTime().ToString("HH:mm", CultureInfo.CurrentCulture);

    static SolidColorBrush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }
}
