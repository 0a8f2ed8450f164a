// Stand-in for the maker's Garvora.Delivery.Models: the delivery platform's records, shared by the
// courier app and the backend stand-in (JSON, camelCase).
using System.Text.Json.Serialization;

namespace Garvora.Delivery.Models;

public readonly record struct LatLng(double Lat, double Lng);

public enum DeliveryUrgency { Risk, Late }

[JsonConverter(typeof(JsonStringEnumConverter<OrderStatus>))]
public enum OrderStatus { Preparing, Ready, Taken, PickedUp, Returning, Delivered, Returned, Cancelled }

/// <summary>An open "customer unavailable" attempt: the courier waits until <see cref="WaitUntilMs"/>.</summary>
public sealed record UnavailableAttempt(string Reason, string? Note, long StartedAtMs, long WaitUntilMs);

public sealed record CourierOrder
{
    public string OrderId { get; init; } = "";
    public int? OrderNumber { get; init; }
    public OrderStatus Status { get; init; }
    /// <summary>Grows with every change; a lifecycle report names the version it was made on.</summary>
    public int Version { get; init; }
    public string? CourierId { get; init; }

    public string? VenueName { get; init; }
    public string? VenueAddress { get; init; }
    public string? VenuePhone { get; init; }
    public LatLng? VenueLocation { get; init; }

    public string? CustomerName { get; init; }
    public string? CustomerPhone { get; init; }
    public string? Address { get; init; }
    public LatLng? Location { get; init; }
    public double? DistanceKm { get; init; }
    public IReadOnlyList<string> Notes { get; init; } = [];
    public IReadOnlyList<string> ItemsPreview { get; init; } = [];
    public int ItemsCount { get; init; }

    /// <summary>Null when the amount is only known at the venue's till.</summary>
    public decimal? Total { get; init; }
    public string Currency { get; init; } = "GEL";
    public decimal Tip { get; init; }
    /// <summary>"cash", "card-on-delivery" or "online".</summary>
    public string PaymentMethod { get; init; } = "online";
    public bool Paid { get; init; }
    public bool PinRequired { get; init; }

    public long CreatedAtMs { get; init; }
    public long? ReadyAtMs { get; init; }
    public long? DeliverByMs { get; init; }
    public long? TakenAtMs { get; init; }
    public long? PickedUpAtMs { get; init; }
    public long? DeliveredAtMs { get; init; }

    public UnavailableAttempt? Attempt { get; init; }
    public string? ReturnReason { get; init; }
    /// <summary>Cancelled while the courier carried it: it goes back to the venue.</summary>
    public bool Cancelled { get; init; }

    public string? CollectedMethod { get; init; }
    public string? Recipient { get; init; }
    public bool LeftAtDoor { get; init; }
    public bool HasPhoto { get; init; }

    /// <summary>What the courier collects at the door.</summary>
    public CodCollection CodCollectionPlan() =>
        Paid || PaymentMethod == "online" ? new CodCollection.Nothing(true)
        : Total is not { } total ? new CodCollection.AskCashier()
        : total > 0 ? new CodCollection.Collect(total, Currency)
        : new CodCollection.Nothing(false);
}

public abstract record CodCollection
{
    public sealed record Collect(decimal Amount, string Currency) : CodCollection;
    public sealed record AskCashier : CodCollection;
    public sealed record Nothing(bool Paid) : CodCollection;
}

public sealed record SosState(bool Active, long AtMs);

/// <summary>What the courier sees: active and open orders, today's delivered history (the first
/// page; <see cref="HistoryDeferred"/> more are not sent), shift and SOS.</summary>
public sealed record CourierFeed(
    string CourierId,
    string Name,
    bool Online,
    SosState? Sos,
    IReadOnlyList<CourierOrder> Orders,
    IReadOnlyList<CourierOrder> History,
    int HistoryDeferred,
    long ServerTimeMs);

public sealed record DeliveryProof(string? PhotoBase64, string? Recipient, bool LeftAtDoor, string? Pin, string Method);

public sealed record LifecycleReport(string Reason, string? Note, int BaseVersion);

public sealed record ShiftRequest(bool Online);

public sealed record LocationReport(double Lat, double Lng, double AccuracyM, long AtMs);

public sealed record RouteStopRef(string Id, LatLng Position);

public sealed record RouteRequest(IReadOnlyList<RouteStopRef> Stops, bool Optimize, LatLng? From);

public sealed record RoutePlan(IReadOnlyList<string> StopOrder, IReadOnlyList<LatLng> Coordinates, double DistanceKm, int DurationMin);

/// <summary>A refused call: <c>{"code": "..."}</c>.</summary>
public sealed record ApiError(string Code);
