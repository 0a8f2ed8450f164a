// Stand-in for the maker's Garvora.Delivery.Windows.Map: the courier map as a plain canvas of stops,
// the route line and my location, with zoom; no map tiles are downloaded.
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Garvora.Delivery.Models;
using Garvora.UI.Controls;

namespace Garvora.Delivery.Windows.Map;

public enum MapStopKind { Explicit, Project }

/// <param name="Kind">Explicit: a stop the courier goes to first (pickup); Project: one of the deliveries.</param>
public sealed record MapStop(string Id, LatLng Position, MapStopKind Kind, string Label, string Status, bool Selected);

/// <summary>Where map tiles would be cached; this map draws none.</summary>
public sealed record MapTiles(string CacheFolder);

public sealed class CourierMap : UserControl
{
    const int MaxZoom = 6;
    static readonly Brush PickupBrush = Frozen(Color.FromRgb(0xF5, 0x7C, 0x00));
    static readonly Brush StopBrush = Frozen(Color.FromRgb(0x1E, 0x88, 0xE5));
    static readonly Brush MeBrush = Frozen(Color.FromRgb(0x00, 0x78, 0xD4));

    readonly Canvas _canvas = new() { ClipToBounds = true };
    readonly Button _zoomIn = MapButton();
    readonly Button _zoomOut = MapButton();
    readonly Button _myLocation = MapButton();
    IReadOnlyList<MapStop> _stops = [];
    IReadOnlyList<LatLng>? _route;
    LatLng? _me;
    LatLng? _center;
    int _zoom;

    public CourierMap(MapTiles tiles)
    {
        Tiles = tiles;
        _canvas.SetResourceReference(Panel.BackgroundProperty, "Garvora.Surface");
        _zoomIn.Click += (_, _) => Zoom(+1);
        _zoomOut.Click += (_, _) => Zoom(-1);
        _myLocation.Content = new GarvoraIcon { Glyph = "\uE81D" };
        _myLocation.Click += (_, _) =>
        {
            _center = _me;
            Draw();
            MyLocationRequested?.Invoke();
        };
        var tools = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new(8) };
        tools.Children.Add(_zoomIn.TestId("map-zoom-in"));
        tools.Children.Add(_zoomOut.TestId("map-zoom-out"));
        tools.Children.Add(_myLocation.TestId("map-my-location"));
        var root = new Grid { MinHeight = 160 };
        root.Children.Add(_canvas);
        root.Children.Add(tools);
        Content = root;
        SizeChanged += (_, _) => Draw();
    }

    public MapTiles Tiles { get; }
    public string ZoomInLabel { get => (string)_zoomIn.Content; set => Label(_zoomIn, value, value); }
    public string ZoomOutLabel { get => (string)_zoomOut.Content; set => Label(_zoomOut, value, value); }
    public string MyLocationLabel { get => AutomationProperties.GetName(_myLocation); set => Label(_myLocation, null, value); }
    public string StopTestIdPrefix { get; set; } = "map-stop-";

    public event Action<string>? StopClicked;

    public event Action? MyLocationRequested;

    public void SetStops(IReadOnlyList<MapStop> stops) { _stops = stops; Draw(); }

    public void SetRoute(IReadOnlyList<LatLng>? coordinates) { _route = coordinates; Draw(); }

    public void SetMyLocation(LatLng? location, double? accuracyM = null, double? headingDeg = null)
    {
        _me = location;
        Draw();
    }

    void Zoom(int step)
    {
        _zoom = Math.Clamp(_zoom + step, 0, MaxZoom);
        Draw();
    }

    void Draw()
    {
        _canvas.Children.Clear();
        double w = _canvas.ActualWidth, h = _canvas.ActualHeight;
        var points = _stops.Select(s => s.Position).Concat(_route ?? []).Concat(_me is { } m ? new[] { m } : []).ToList();
        if (w <= 0 || h <= 0 || points.Count == 0) return;

        // Equirectangular projection around the centre, fitted to the canvas, then zoomed.
        var center = _center ?? new LatLng((points.Min(p => p.Lat) + points.Max(p => p.Lat)) / 2, (points.Min(p => p.Lng) + points.Max(p => p.Lng)) / 2);
        var cos = Math.Cos(center.Lat * Math.PI / 180);
        var spanX = points.Max(p => Math.Abs(p.Lng - center.Lng)) * cos * 2;
        var spanY = points.Max(p => Math.Abs(p.Lat - center.Lat)) * 2;
        var fit = Math.Min((w - 48) / Math.Max(spanX, 1e-3), (h - 48) / Math.Max(spanY, 1e-3));
        var scale = fit * Math.Pow(2, _zoom);
        Point At(LatLng p) => new(w / 2 + (p.Lng - center.Lng) * cos * scale, h / 2 - (p.Lat - center.Lat) * scale);

        if (_route is { Count: > 1 } route)
        {
            var line = new Polyline { Stroke = StopBrush, StrokeThickness = 3, Opacity = 0.8 };
            foreach (var p in route) line.Points.Add(At(p));
            _canvas.Children.Add(line);
        }
        foreach (var stop in _stops)
        {
            var marker = new Button
            {
                Content = stop.Label,
                MinWidth = 28,
                MinHeight = 28,
                Padding = new(6, 2, 6, 2),
                Foreground = Brushes.White,
                Background = stop.Kind == MapStopKind.Explicit ? PickupBrush : StopBrush,
                BorderBrush = stop.Selected ? Brushes.Black : Brushes.White,
                BorderThickness = new(stop.Selected ? 3 : 1),
                ToolTip = stop.Status,
            };
            AutomationProperties.SetName(marker, stop.Label + " " + stop.Status);
            var id = stop.Id;
            marker.Click += (_, _) => StopClicked?.Invoke(id);
            Place(marker.TestId(StopTestIdPrefix + id), At(stop.Position), 14);
        }
        if (_me is { } me)
        {
            var dot = new Ellipse { Width = 16, Height = 16, Fill = MeBrush, Stroke = Brushes.White, StrokeThickness = 3 };
            AutomationProperties.SetName(dot, MyLocationLabel);
            Place(dot, At(me), 8);
        }
    }

    void Place(UIElement e, Point at, double half)
    {
        Canvas.SetLeft(e, at.X - half);
        Canvas.SetTop(e, at.Y - half);
        _canvas.Children.Add(e);
    }

    static void Label(Button b, string? content, string name)
    {
        if (content is not null) b.Content = content;
        b.ToolTip = name;
        AutomationProperties.SetName(b, name);
    }

    static Button MapButton() => new() { Width = 40, Height = 40, Margin = new(0, 0, 0, 4), FontSize = 18 };

    static SolidColorBrush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
