// Stand-in for the maker's Garvora.Delivery.Tracking: the contract of a device position source.
using Garvora.Delivery.Models;

namespace Garvora.Delivery.Tracking;

public sealed record LocationFix(LatLng Position, double AccuracyM, float? Heading, float? SpeedMps, DateTimeOffset At);

public sealed record LocationRequest(TimeSpan Interval, double MinDistanceM);

public enum LocationStartResult { Started, AccessDenied, Unavailable }

public interface ILocationSource
{
    event Action<LocationFix>? PositionChanged;

    Task<LocationStartResult> StartAsync(LocationRequest request, CancellationToken ct = default);

    Task StopAsync();
}
