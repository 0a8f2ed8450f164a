using Garvora.Core.Net;
using Garvora.Delivery.Models;
using LifecycleAction = Garvora.Delivery.Lifecycle.CourierLifecycle.LifecycleAction;

namespace PelneVex.Core;

/// <summary>A one-off message for the courier, shown once as a toast and then consumed.</summary>
public enum CourierNotice
{
    OrderTakenByOther,
    OrderUnavailable,
    OrderHandedOver,
    ActionNotSaved,
    ActionVerifyUnknown,
    PaymentRejected,
    ActionPendingBlocked,
    LcRejStale,
    LcRejClosed,
    LcRejAttemptOpen,
    LcRejNoOpenAttempt,
    LcRejReturnOpen,
    LcRejNoOpenReturn,
    LcRejGeneric,
    LcRejForbidden,
    LcRejNoSession,
    ShiftNotOpened,
    ShiftNotClosed,
    PodPinMissing,
    PodPinWrong,
    LoadError,
}

/// <summary>What tracking publishes to the backend, when it cannot.</summary>
public enum TrackPublishState { Failed, Unsupported }

/// <summary>The writes whose request dropped before an answer came back.</summary>
public static class CourierPending
{
    public enum Kind { Take, PickedUp, Deliver, Release, Unavailable, ReturnToVenue }

    /// <param name="Order">The order as it was when the write was sent.</param>
    /// <param name="Sending">A recheck is under way.</param>
    /// <param name="PaymentUnchecked">The write carried a payment the backend has not confirmed.</param>
    public sealed record Entry(CourierOrder Order, Kind Action, bool Sending, bool PaymentUnchecked, long AtMs);
}

/// <summary>The whole courier state the screens render; every change makes a new one.</summary>
public sealed record CourierUiState
{
    public string MyId { get; init; } = "";
    public string MyName { get; init; } = "";
    public bool Online { get; init; }
    public bool Loading { get; init; }
    public IReadOnlyList<CourierOrder> Orders { get; init; } = [];
    /// <summary>Today's delivered orders (the first page).</summary>
    public IReadOnlyList<CourierOrder> History { get; init; } = [];
    public int HistoryDeferred { get; init; }
    public WsState Socket { get; init; }
    /// <summary>When the feed on screen was last confirmed by the backend.</summary>
    public long? FeedAtMs { get; init; }
    /// <summary>The feed on screen is the cached snapshot: the backend could not be reached.</summary>
    public bool Snapshot { get; init; }
    public SosState? Sos { get; init; }
    public CourierNotice? Notice { get; init; }
    public IReadOnlyDictionary<string, CourierPending.Entry> PendingActions { get; init; } =
        new Dictionary<string, CourierPending.Entry>();
    /// <summary>Lifecycle reports in flight or refused, by order.</summary>
    public IReadOnlyDictionary<string, LifecycleAction> Lifecycle { get; init; } =
        new Dictionary<string, LifecycleAction>();
    /// <summary>Orders with a write in flight.</summary>
    public IReadOnlySet<string> Busy { get; init; } = new HashSet<string>();

    public LatLng? LastLocation { get; init; }
    public bool TrackingDenied { get; init; }
    public bool TrackingBlocked { get; init; }
    public TrackPublishState? TrackPublish { get; init; }

    /// <summary>Orders picked for the route, in the order they were picked.</summary>
    public IReadOnlyList<string> RouteSelection { get; init; } = [];
    public RoutePlan? Route { get; init; }
    public bool RouteLoading { get; init; }
    /// <summary>"needs_stops", "failed" or "no_coords" when the last build failed.</summary>
    public string? RouteError { get; init; }

    /// <summary>An order a <c>courier:</c> link asked to open, not yet presented.</summary>
    public string? DeepLinkOrderId { get; init; }

    public CourierOrder? OrderById(string orderId) =>
        Orders.FirstOrDefault(o => o.OrderId == orderId) ?? History.FirstOrDefault(o => o.OrderId == orderId);
}
