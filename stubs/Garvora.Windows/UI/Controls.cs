// Stand-in for the maker's Garvora.UI.Controls (WPF): screen scaffold, commands, dialogs, toasts,
// check boxes that report user clicks only, loading widgets, icons and the test-id helper.
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Garvora.UI.Controls;

public static class TestIdExtensions
{
    /// <summary>Sets the automation id the UI tests (and focus restore) find the element by.</summary>
    public static T TestId<T>(this T element, string id) where T : FrameworkElement
    {
        AutomationProperties.SetAutomationId(element, id);
        return element;
    }
}

/// <summary>A control whose look is a fixed tree of its own (<see cref="Chrome"/>), shown through a one-presenter template.</summary>
public abstract class ChromeControl : ContentControl
{
    static readonly ControlTemplate ChromeTemplate = MakeTemplate();

    protected ChromeControl()
    {
        Template = ChromeTemplate;
        Focusable = false;
        IsTabStop = false;
    }

    public abstract UIElement Chrome { get; }

    /// <summary>A presenter of this control's own Content, for the chrome.</summary>
    protected ContentPresenter ContentHost()
    {
        var host = new ContentPresenter();
        host.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
        return host;
    }

    static ControlTemplate MakeTemplate()
    {
        var f = new FrameworkElementFactory(typeof(ContentPresenter));
        f.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Chrome)) { RelativeSource = RelativeSource.TemplatedParent });
        return new ControlTemplate(typeof(ChromeControl)) { VisualTree = f };
    }
}

/// <summary>A screen: header with back button, title and actions, then banners, then the content.</summary>
public sealed class ScreenScaffold : ChromeControl
{
    readonly DockPanel _root = new();
    readonly Button _back = new() { Content = "\uE72B", FontFamily = GarvoraIcon.Font, MinWidth = 40, MinHeight = 40, Margin = new(0, 0, 8, 0), Visibility = Visibility.Collapsed };
    readonly TextBlock _title = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
    readonly ContentControl _actions = new() { Focusable = false, IsTabStop = false };
    readonly ContentControl _banners = new() { Focusable = false, IsTabStop = false };

    public ScreenScaffold()
    {
        _title.SetResourceReference(StyleProperty, "Garvora.Text.Title");
        AutomationProperties.SetName(_back, "Back");
        _back.TestId("scaffold-back");
        var header = new DockPanel { Margin = new(12, 8, 12, 8) };
        DockPanel.SetDock(_back, Dock.Left);
        DockPanel.SetDock(_actions, Dock.Right);
        header.Children.Add(_back);
        header.Children.Add(_actions);
        header.Children.Add(_title);
        DockPanel.SetDock(header, Dock.Top);
        DockPanel.SetDock(_banners, Dock.Top);
        _root.Children.Add(header);
        _root.Children.Add(_banners);
        _root.Children.Add(ContentHost());
    }

    public override UIElement Chrome => _root;

    public string Title { get => _title.Text; set => _title.Text = value; }

    public ICommand? BackCommand
    {
        get => _back.Command;
        set
        {
            _back.Command = value;
            _back.Visibility = value is null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public UIElement? Actions { get => _actions.Content as UIElement; set => _actions.Content = value; }

    public UIElement? Banners { get => _banners.Content as UIElement; set => _banners.Content = value; }
}

public sealed class RelayCommand(Action execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute();
}

/// <summary>The body and buttons of a modal dialog; shown by <see cref="GarvoraDialogs.ShowAsync"/>.</summary>
public sealed class GarvoraDialog : ContentControl
{
    public GarvoraDialog() => Focusable = false;

    public string Title { get; set; } = "";
    public string PrimaryText { get; set; } = "OK";
    public string? SecondaryText { get; set; }
    public string? PrimaryTestId { get; set; }
    public string? SecondaryTestId { get; set; }
    /// <summary>The primary action destroys or alarms: it is drawn red and is not the default button.</summary>
    public bool IsDestructive { get; set; }
}

public static class GarvoraDialogs
{
    /// <summary>Shows the dialog modally over the owner's window; true when the primary button was chosen.</summary>
    public static Task<bool> ShowAsync(ScreenScaffold owner, GarvoraDialog dialog)
    {
        var window = new Window
        {
            Title = dialog.Title,
            Owner = Window.GetWindow(owner),
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            MinWidth = 320,
            MaxWidth = 560,
        };
        window.SetResourceReference(Window.BackgroundProperty, "Garvora.Background");
        window.SetResourceReference(Window.ForegroundProperty, "Garvora.Foreground");
        window.SetResourceReference(Window.FontSizeProperty, "Garvora.FontSize");
        var primary = new Button { Content = dialog.PrimaryText, MinWidth = 96, MinHeight = 36, Margin = new(8, 0, 0, 0), IsDefault = !dialog.IsDestructive };
        if (dialog.IsDestructive)
            primary.Foreground = Brushes.Firebrick;
        if (dialog.PrimaryTestId is { } pid) primary.TestId(pid);
        primary.Click += (_, _) => window.DialogResult = true;
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new(0, 16, 0, 0) };
        if (dialog.SecondaryText is { } st)
        {
            var secondary = new Button { Content = st, MinWidth = 96, MinHeight = 36, IsCancel = true };
            if (dialog.SecondaryTestId is { } sid) secondary.TestId(sid);
            buttons.Children.Add(secondary);
        }
        buttons.Children.Add(primary);
        var title = new TextBlock { Text = dialog.Title, Margin = new(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
        title.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Text.Title");
        var body = new DockPanel { Margin = new(20) };
        DockPanel.SetDock(title, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        body.Children.Add(title);
        body.Children.Add(buttons);
        if (dialog.Parent is Panel old) old.Children.Remove(dialog);
        body.Children.Add(dialog);
        window.Content = body;
        var chosen = window.ShowDialog() == true;
        body.Children.Remove(dialog);
        return Task.FromResult(chosen);
    }
}

public static class GarvoraToasts
{
    static Popup? _open;

    /// <summary>A short message near the bottom of the anchor that goes away by itself.</summary>
    public static void Show(ScreenScaffold anchor, string text)
    {
        _open?.SetCurrentValue(Popup.IsOpenProperty, false);
        var label = new TextBlock { Text = text, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 };
        var popup = new Popup
        {
            PlacementTarget = anchor,
            Placement = PlacementMode.Relative,
            HorizontalOffset = 16,
            VerticalOffset = Math.Max(0, anchor.ActualHeight - 72),
            AllowsTransparency = true,
            StaysOpen = true,
            Child = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x30, 0x30, 0x30)),
                CornerRadius = new(6),
                Padding = new(14, 10, 14, 10),
                Child = label,
            }.TestId("toast"),
        };
        AutomationProperties.SetLiveSetting(label, AutomationLiveSetting.Polite);
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            popup.IsOpen = false;
        };
        popup.IsOpen = true;
        _open = popup;
        timer.Start();
    }
}

/// <summary>A check box that calls back on the user's clicks only, not when the app sets IsChecked.</summary>
public sealed class ActionCheckBox(Action<bool> onToggle) : CheckBox
{
    protected override void OnClick()
    {
        base.OnClick();
        onToggle(IsChecked == true);
    }
}

/// <summary>A toggle button that calls back on the user's clicks only.</summary>
public sealed class ActionToggle(Action<bool> onToggle) : ToggleButton
{
    protected override void OnClick()
    {
        base.OnClick();
        onToggle(IsChecked == true);
    }
}

public sealed class LoadingButton : Button
{
    string _label = "";
    bool _loading;

    public string Label { get => _label; set { _label = value; Update(); } }

    /// <summary>Shows a spinner and ignores clicks while true.</summary>
    public bool IsLoading { get => _loading; set { _loading = value; Update(); } }

    protected override void OnClick()
    {
        if (!_loading) base.OnClick();
    }

    void Update()
    {
        if (!_loading)
        {
            Content = _label;
            return;
        }
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(new Spinner { Width = 16, Height = 16, Margin = new(0, 0, 8, 0) });
        row.Children.Add(new TextBlock { Text = _label, VerticalAlignment = VerticalAlignment.Center });
        Content = row;
    }
}

/// <summary>A turning arc.</summary>
public sealed class Spinner : ContentControl
{
    public Spinner()
    {
        Width = Height = 20;
        Focusable = false;
        IsTabStop = false;
        var rotate = new RotateTransform();
        var arc = new Ellipse
        {
            StrokeThickness = 2.5,
            StrokeDashArray = [4, 3],
            RenderTransformOrigin = new(0.5, 0.5),
            RenderTransform = rotate,
        };
        arc.SetResourceReference(Shape.StrokeProperty, "Garvora.Muted");
        Content = arc;
        rotate.BeginAnimation(RotateTransform.AngleProperty,
            new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        AutomationProperties.SetName(this, "Loading");
    }
}

/// <summary>A spinner in the middle of the space it is given.</summary>
public sealed class LoadingBox : ContentControl
{
    public LoadingBox()
    {
        Focusable = false;
        IsTabStop = false;
        Content = new Spinner { Width = 36, Height = 36, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
    }
}

/// <summary>A Segoe MDL2 Assets glyph.</summary>
public sealed class GarvoraIcon : TextBlock
{
    internal static readonly FontFamily Font = new("Segoe MDL2 Assets");

    public GarvoraIcon()
    {
        FontFamily = Font;
        FontSize = 16;
    }

    public string Glyph { get => Text; set => Text = value; }
}
