// Stand-in for the maker's Garvora.Delivery.Windows.Location: the device position from the Windows
// location service (Windows.Devices.Geolocation).
using System.Diagnostics;
using Windows.Devices.Geolocation;

namespace Garvora.Delivery.Windows.Location;

public sealed record LocationFix(double Lat, double Lng, double AccuracyM, double? Heading, double? SpeedMps, DateTimeOffset At);

public enum LocationAvailability { Ok, AccessDenied, Disabled, Unavailable }

public sealed class WindowsLocationSource : IDisposable
{
    Geolocator? _geo;

    /// <summary>Raised on a background thread.</summary>
    public event Action<LocationFix>? PositionReceived;

    public event Action<LocationAvailability>? StatusChanged;

    public async Task<LocationAvailability> StartAsync(TimeSpan interval, double minDistanceM, CancellationToken ct)
    {
        var access = await Geolocator.RequestAccessAsync().AsTask(ct);
        if (access == GeolocationAccessStatus.Denied) return LocationAvailability.AccessDenied;
        if (access != GeolocationAccessStatus.Allowed) return LocationAvailability.Unavailable;
        Stop();
        var geo = new Geolocator
        {
            DesiredAccuracy = PositionAccuracy.High,
            ReportInterval = (uint)Math.Max(0, interval.TotalMilliseconds),
            MovementThreshold = minDistanceM,
        };
        geo.PositionChanged += OnPosition;
        geo.StatusChanged += OnStatus;
        _geo = geo;
        return Map(geo.LocationStatus);
    }

    public void Stop()
    {
        if (_geo is not { } geo) return;
        geo.PositionChanged -= OnPosition;
        geo.StatusChanged -= OnStatus;
        _geo = null;
    }

    /// <summary>Opens Windows' location privacy settings; false when they could not be opened.</summary>
    public static bool OpenLocationSettings()
    {
        try
        {
            using var _ = Process.Start(new ProcessStartInfo("ms-settings:privacy-location") { UseShellExecute = true });
            return true;
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }

    public void Dispose() => Stop();

    void OnPosition(Geolocator sender, PositionChangedEventArgs args)
    {
        var c = args.Position.Coordinate;
        var p = c.Point.Position;
        PositionReceived?.Invoke(new LocationFix(p.Latitude, p.Longitude, c.Accuracy, c.Heading, c.Speed, c.Timestamp));
    }

    void OnStatus(Geolocator sender, StatusChangedEventArgs args) => StatusChanged?.Invoke(Map(args.Status));

    static LocationAvailability Map(PositionStatus status) => status switch
    {
        PositionStatus.Disabled => LocationAvailability.Disabled,
        PositionStatus.NotAvailable => LocationAvailability.Unavailable,
        _ => LocationAvailability.Ok,
    };
}
