/*
 * Adapts the Windows location source to ILocationSource: it starts and stops the source, converts
 * each platform fix into the tracking LocationFix and re-raises it through PositionChanged. The
 * source's status events change the bus's tracking block only between a successful start and the
 * next stop. The source is started on the UI dispatcher, and both source events are unsubscribed
 * on Dispose.
 */
using Garvora.Delivery.Models;
using Garvora.Delivery.Tracking;
using Garvora.Delivery.Windows.Location;
using LocationFix = Garvora.Delivery.Tracking.LocationFix;

namespace PelneVex.Platform;

/// <summary>
/// Позиция курьера из службы местоположения Windows (<see cref="WindowsLocationSource"/>).
/// Пока отслеживание запущено, выключенное или недоступное местоположение блокирует трекинг
/// в <see cref="CourierLocationBus"/>, а восстановленное снова его разрешает.
/// </summary>
public sealed class CourierLocation : ILocationSource, IDisposable
{
    private readonly System.Windows.Threading.Dispatcher _ui;
    private readonly CourierLocationBus _bus;
    private readonly WindowsLocationSource _source = new();
    /// <summary>
    /// True only after StartAsync got Ok and until StopAsync; OnStatus reads it to decide whether
    /// status events matter.
    /// </summary>
    private bool _running;

    public CourierLocation(System.Windows.Threading.Dispatcher ui, CourierLocationBus bus)
    {
        _ui = ui;
        _bus = bus;
        _source.PositionReceived += OnPosition;
        _source.StatusChanged += OnStatus;
    }

    public event Action<LocationFix>? PositionChanged;

    /// <summary>Открывает настройки местоположения Windows.</summary>
    public static bool OpenSettings() => WindowsLocationSource.OpenLocationSettings();

    public async Task<LocationStartResult> StartAsync(LocationRequest request, CancellationToken ct = default)
    {
        // The source is started on the UI dispatcher; InvokeAsync yields an operation wrapping the
        // inner task, so Task.Unwrap awaits that task's availability result rather than the
        // dispatch itself.
        var status = await _ui.InvokeAsync(() => _source.StartAsync(request.Interval, request.MinDistanceM, ct)).Task
            .Unwrap()
            .ConfigureAwait(false);
        _running = status == LocationAvailability.Ok;
        // Ok maps to Started and AccessDenied to AccessDenied; any other availability, such as
        // Disabled, becomes Unavailable.
        return status switch
        {
            LocationAvailability.Ok => LocationStartResult.Started,
            LocationAvailability.AccessDenied => LocationStartResult.AccessDenied,
            _ => LocationStartResult.Unavailable
        };
    }

    public Task StopAsync()
    {
        _running = false;
        _source.Stop();
        return Task.CompletedTask;
    }

    private void OnPosition(Garvora.Delivery.Windows.Location.LocationFix fix)
    {
        // The handler is copied to a local so an unsubscribe between the null check and the call
        // cannot cause a null call.
        var changed = PositionChanged;
        if (changed is null) return;
        // Heading and speed are narrowed to float when present and stay null otherwise.
        changed(new LocationFix(
            new LatLng(fix.Lat, fix.Lng),
            fix.AccuracyM,
            fix.Heading is { } h ? (float)h : null,
            fix.SpeedMps is { } s ? (float)s : null,
            fix.At));
    }

    private void OnStatus(LocationAvailability availability)
    {
        // After a failed start or a stop, status events are ignored; statuses other than Disabled,
        // Unavailable and Ok leave the block unchanged.
        if (!_running) return;
        if (availability is LocationAvailability.Disabled or LocationAvailability.Unavailable)
            _bus.SetTrackingBlocked(true);
        else if (availability == LocationAvailability.Ok)
            _bus.SetTrackingBlocked(false);
    }

    public void Dispose()
    {
        _source.PositionReceived -= OnPosition;
        _source.StatusChanged -= OnStatus;
        _source.Dispose();
    }
}
