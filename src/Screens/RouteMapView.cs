/*
 * Shows the route tab: a card of route details and controls docked above a map with an empty-state
 * overlay. Each Render call rebuilds the card from RouteMapProjection and pushes the stops, route
 * line and last known location into the map. Clicking a map stop resolves the stop id to an order
 * through the same projection and opens that order.
 */
namespace PelneVex.Screens;

using System.Windows.Automation;
using PelneVex;
using PelneVex.Core;
using PelneVex.Strings;
using PelneVex.Ui;
using System.Windows;
using System.Windows.Controls;
using Garvora.Delivery.Windows.Map;
using Garvora.UI.Controls;

// Route screen: the core's CourierMap renders the active stops; the
// route list + host controls (build/optimize/clear) stay beside it.
public sealed class RouteMapView : UserControl
{
    readonly CourierHome _home;
    readonly CourierMap _map;
    readonly UserControl _mapHost;
    readonly StackPanel _panel;
    readonly Grid _stage;
    readonly ContentControl _empty;

    public RouteMapView(CourierHome home)
    {
        _home = home;
        _panel = new StackPanel();
        _empty = new ContentControl { Focusable = false, IsTabStop = false };
        // The map draws tiles from the host's tile source; each stop's test id starts with the
        // given prefix.
        _map = new CourierMap(home.Host.Tiles)
        {
            ZoomInLabel = "+",
            ZoomOutLabel = "−",
            MyLocationLabel = CourierStrings.MyLocation,
            StopTestIdPrefix = "courier-map-stop-"
        };
        _map.StopClicked += OpenStop;
        // Asking for the courier's location turns on tracking through home.
        _map.MyLocationRequested += () => _home.EnsureTracking();

        // Leaf test/automation wrapper: owns the automation name and
        // test id of the map surface.
        _mapHost = new UserControl { Content = _map, IsTabStop = false };
        AutomationProperties.SetName(_mapHost, CourierStrings.TabMap);
        _mapHost.TestId("courier-map");

        var card = Kit.Card(_panel);
        card.Margin = new Thickness(8);
        var cardHost = new DockPanel();
        // The card docks to the top and the stage, added last, fills the remaining space.
        DockPanel.SetDock(card, Dock.Top);
        cardHost.Children.Add(card);
        // Map and overlay share one grid cell; the overlay, added second, draws over the map when
        // visible.
        _stage = new Grid();
        _stage.Children.Add(_mapHost);
        _stage.Children.Add(_empty);
        cardHost.Children.Add(_stage);
        Content = cardHost;
    }

    public void Render(CourierUiState ui)
    {
        var m = RouteMapProjection.Of(ui);
        // The card's contents are cleared and rebuilt on every render.
        _panel.Children.Clear();
        _panel.Children.Add(Kit.Row(
            8,
            Kit.Text("🧭 " + CourierStrings.RouteTitle, "Garvora.Text.Body", null, true, true),
            Kit.Caption($"{m.StopCount} {CourierStrings.RouteStops}")));
        var buttons = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        // Shows an ellipsis while a route is loading. Build passes false and optimize passes true
        // to the same BuildRoute call.
        var build = Kit.Button(m.Loading ? "…" : CourierStrings.BuildRoute, () =>
            _home.Controller.BuildRoute(false), ButtonKind.Primary, m.CanBuild);
        buttons.Children.Add(build);
        // Optimizing is offered only when there are at least two stops.
        if (m.StopCount >= 2)
        {
            buttons.Children.Add(Kit.Button("✨ " + CourierStrings.OptimizeRoute, () =>
                _home.Controller.BuildRoute(true), ButtonKind.Normal, m.CanOptimize));
        }
        if (m.CanClear)
        {
            buttons.Children.Add(Kit.Button(CourierStrings.ClearRoute, _home.Controller.ClearRoute));
        }
        // Gives every button the same right and bottom spacing so wrapped rows stay apart.
        foreach (UIElement child in buttons.Children)
        {
            ((FrameworkElement)child).Margin = new Thickness(0, 0, 8, 4);
        }
        _panel.Children.Add(buttons);
        if (m.Route is { } route)
        {
            _panel.Children.Add(Kit.Text(
                CourierStrings.RouteSummary(
                    route.DistanceKm.ToString("0.0", System.Globalization.CultureInfo.CurrentCulture),
                    route.DurationMin),
                "Garvora.Text.Title",
                Kit.Delivering,
                false,
                true));
        }
        if (m.Error is { } err)
        {
            _panel.Children.Add(Kit.Text(
                CourierStrings.Table.Get(CourierTextKeys.RouteError(err)),
                "Garvora.Text.Caption",
                Kit.Late,
                false,
                true));
        }

        _map.SetStops(MapStops.Of(m.Stops));
        // With no route, null coordinates are passed.
        _map.SetRoute(m.Route?.Coordinates);
        _map.SetMyLocation(ui.LastLocation, null, null);

        // When there are no active stops, a centred message card covers the map; otherwise the
        // overlay is collapsed.
        if (m.Empty)
        {
            var none = Kit.Muted(CourierStrings.EmptyActive);
            none.HorizontalAlignment = HorizontalAlignment.Center;
            none.VerticalAlignment = VerticalAlignment.Center;
            _empty.Content = Kit.Card(none);
            _empty.HorizontalAlignment = HorizontalAlignment.Center;
            _empty.VerticalAlignment = VerticalAlignment.Center;
            _empty.Visibility = Visibility.Visible;
        }
        else
        {
            _empty.Visibility = Visibility.Collapsed;
        }
    }

    void OpenStop(string id)
    {
        // A stop id that resolves to no order is ignored.
        var target = RouteMapProjection.OrderToOpen(_home.Controller.Ui, id);
        if (target is not null)
        {
            _home.OpenOrder(target);
        }
    }
}
