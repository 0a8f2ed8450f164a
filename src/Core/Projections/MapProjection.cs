/*
 * Produces map markers, navigator launch URIs, the route-map view and the navigator settings list.
 * Stop ids take the form orderId/pickup or orderId/dropoff, which OrderToOpen splits back; the
 * courier's own marker uses the id "me".
 */
using System.Globalization;
using Garvora.Delivery.Models;

namespace PelneVex.Core;

public enum CourierMapStopKind { Pickup, Dropoff, Courier }

/// <param name="Status">The order status name, as the map marker shows it.</param>
public sealed record CourierMapStop(string Id, double Lat, double Lng, CourierMapStopKind Kind, string Label, string Status, bool Selected);

/// <summary>Where to drive: the URIs a navigator app accepts, the chosen app first, then the other apps' web pages.</summary>
public sealed record CourierNavTarget(LatLng Destination)
{
    /// <summary>
    /// Also feeds SettingsProjection, so each entry here becomes a selectable navigator option.
    /// </summary>
    internal static readonly (string Id, string Label)[] Apps = [("google", "Google Maps"), ("waze", "Waze"), ("bing", "Bing Maps")];

    public IEnumerable<string> Candidates(string navApp)
    {
        string ll = Num(Destination.Lat) + "," + Num(Destination.Lng);
        string pos = Num(Destination.Lat) + "_" + Num(Destination.Lng);
        string[] Of(string app) => app switch
        {
            "waze" => ["waze://?ll=" + ll + "&navigate=yes", "https://waze.com/ul?ll=" + ll + "&navigate=yes"],
            "bing" => ["bingmaps:?rtp=~pos." + pos, "https://www.bing.com/maps?rtp=~pos." + pos],
            _ => ["https://www.google.com/maps/dir/?api=1&destination=" + ll],
        };
        string first = Apps.Any(a => a.Id == navApp) ? navApp : "google";
        return Of(first).Concat(Apps.Where(a => a.Id != first).Select(a => Of(a.Id)[^1]));
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in any locale; up to six decimals are
    /// kept and trailing zeros dropped.
    /// </summary>
    static string Num(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);
}

public sealed record CourierRouteMapView(
    IReadOnlyList<CourierMapStop> Stops,
    int StopCount,
    bool Loading,
    bool CanBuild,
    bool CanOptimize,
    bool CanClear,
    RoutePlan? Route,
    string? Error,
    bool Empty);

public static class RouteMapProjection
{
    /// <summary>My active orders' stops plus my own position; the route is built over the selected orders, or all of them.</summary>
    public static CourierRouteMapView Of(CourierUiState ui)
    {
        var mine = ui.Orders.Where(o => OrderRules.IsMineActive(ui, o)).ToList();
        var stops = mine.SelectMany(o => OrderRules.StopsOf(o, ui.RouteSelection.Contains(o.OrderId))).ToList();
        // Counts the route's orders, which are the selection when any is picked, not the stops on
        // the map.
        int count = OrderRules.RouteOrders(ui).Count;
        // The courier marker is added only when a location is known and never counts toward the
        // route.
        if (ui.LastLocation is { } me)
            stops.Add(new("me", me.Lat, me.Lng, CourierMapStopKind.Courier, ui.MyName, "", false));
        return new(
            stops,
            count,
            ui.RouteLoading,
            count >= 1 && !ui.RouteLoading,
            count >= 2 && !ui.RouteLoading,
            ui.RouteSelection.Count > 0 || ui.Route is not null || ui.RouteError is not null,
            ui.Route,
            ui.RouteError,
            mine.Count == 0);
    }

    /// <summary>The order behind a map stop, while it is still in the feed.</summary>
    public static string? OrderToOpen(CourierUiState ui, string stopId)
    {
        int slash = stopId.IndexOf('/');
        // Strips the /pickup or /dropoff suffix; the "me" marker has no slash and matches no
        // order, so it gives null.
        string orderId = slash < 0 ? stopId : stopId[..slash];
        return ui.Orders.Any(o => o.OrderId == orderId) ? orderId : null;
    }
}

public sealed record NavAppOption(string Id, string Label, bool Selected);

public sealed record CourierSettingsView(IReadOnlyList<NavAppOption> NavApps);

public static class SettingsProjection
{
    public static CourierSettingsView Of(CourierPrefs prefs, CourierUiState ui) => new(
        CourierNavTarget.Apps
            .Select(a => new NavAppOption(a.Id, a.Label, prefs.NavApp == a.Id))
            .ToList());
}
