// Stand-in for the delivery platform's backend: its in-memory state and rules (accounts, sessions, orders, couriers, inbox).
using System.Security.Cryptography;
using System.Text.Json;
using Garvora.Auth;
using Garvora.Delivery.Models;
using static Garvora.Delivery.Models.OrderStatus;

namespace Server;

sealed class Refusal(int status, string code) : Exception(code)
{
    public int Status { get; } = status;
    public string Code { get; } = code;
}

sealed record InboxItem(string Id, Dictionary<string, string> Data);

sealed class Courier(string id, string name)
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public bool Online { get; set; }
    public SosState? Sos { get; set; }
    public LocationReport? Location { get; set; }
    public List<InboxItem> Inbox { get; } = [];
}

sealed class DeliveryStore
{
    const long Minute = 60_000;
    readonly object _gate = new();
    readonly string _ownerId;
    readonly List<SeedAccount> _accounts;
    readonly Dictionary<string, Courier> _couriers;
    readonly Dictionary<string, string> _sessions = [];
    readonly OrderedDictionary<string, CourierOrder> _orders = [];
    readonly Dictionary<string, string> _pins = [];

    DeliveryStore(Seed seed)
    {
        _ownerId = seed.OwnerId;
        _accounts = seed.Accounts;
        _couriers = seed.Accounts.ToDictionary(a => a.CourierId, a => new Courier(a.CourierId, a.Name));
        var venues = seed.Venues.ToDictionary(v => v.Id);
        var now = Now;
        long? Ago(double? min) => min is { } m ? now - (long)(m * Minute) : null;
        foreach (var s in seed.Orders)
        {
            var v = venues[s.Venue];
            LatLng? venueAt = v is { Lat: { } vlat, Lng: { } vlng } ? new(vlat, vlng) : null;
            LatLng? customerAt = s is { Lat: { } lat, Lng: { } lng } ? new(lat, lng) : null;
            if (s.Pin is not null)
                _pins[s.Id] = s.Pin;
            _orders[s.Id] = new CourierOrder
            {
                OrderId = s.Id, OrderNumber = s.Number, Status = s.Status, Version = 1, CourierId = s.Courier,
                VenueName = v.Name, VenueAddress = v.Address, VenuePhone = v.Phone, VenueLocation = venueAt,
                CustomerName = s.CustomerName, CustomerPhone = s.CustomerPhone, Address = s.Address, Location = customerAt,
                DistanceKm = venueAt is { } from && customerAt is { } to ? Math.Round(Km(from, to), 2) : null,
                Notes = s.Notes ?? [], ItemsPreview = s.Items ?? [], ItemsCount = s.ItemsCount ?? s.Items?.Count ?? 0,
                Total = s.Total, Currency = s.Currency ?? "GEL", Tip = s.Tip, PaymentMethod = s.Payment ?? "online",
                Paid = s.Paid ?? (s.Payment ?? "online") == "online", PinRequired = s.Pin is not null,
                CreatedAtMs = now - (long)(s.CreatedMinAgo * Minute), ReadyAtMs = Ago(s.ReadyMinAgo),
                DeliverByMs = s.DeliverByMin is { } by ? now + (long)(by * Minute) : null,
                TakenAtMs = Ago(s.TakenMinAgo), PickedUpAtMs = Ago(s.PickedUpMinAgo), DeliveredAtMs = Ago(s.DeliveredMinAgo),
                CollectedMethod = s.Collected, Recipient = s.Recipient,
            };
        }
    }

    public static DeliveryStore Load(string path) =>
        new(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), JsonSerializerOptions.Web)
            ?? throw new InvalidDataException($"empty seed {path}"));

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>Runs one call under the lock: a result is 200 JSON, null is 204, a refusal is its ApiError.</summary>
    public IResult Run(Func<object?> action)
    {
        try
        {
            lock (_gate)
                return action() is { } result ? Results.Json(result) : Results.NoContent();
        }
        catch (Refusal r)
        {
            return Results.Json(new ApiError(r.Code), statusCode: r.Status);
        }
    }

    public StaffSession SignIn(string? email, string? password)
    {
        var account = _accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase) && a.Password == password)
            ?? throw new Refusal(401, "invalid_credentials");
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        _sessions[token] = account.CourierId;
        return new StaffSession(token, _ownerId, account.CourierId, account.Name);
    }

    /// <summary>The courier an <c>Authorization: Bearer …</c> header belongs to.</summary>
    public string? CourierOf(string authorization)
    {
        if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;
        lock (_gate)
            return _sessions.GetValueOrDefault(authorization[7..].Trim());
    }

    public CourierFeed Feed(string me)
    {
        var courier = _couriers[me];
        var orders = _orders.Values.Where(o => o.CourierId is null
            ? o.Status is Preparing or Ready
            : InHand(o, me)).ToList();
        var today = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero).ToUnixTimeMilliseconds();
        var history = _orders.Values.Where(o => o.CourierId == me && o.Status == Delivered && o.DeliveredAtMs >= today)
            .OrderByDescending(o => o.DeliveredAtMs).ToList();
        return new CourierFeed(me, courier.Name, courier.Online, courier.Sos, orders, history.Take(10).ToList(), Math.Max(0, history.Count - 10), Now);
    }

    public CourierOrder Order(string id, string me)
    {
        var o = Find(id);
        if (o.CourierId is { } holder && holder != me || o.Status == Cancelled && o.CourierId != me)
            throw new Refusal(404, "unavailable");
        return o;
    }

    public CourierOrder Take(string id, string me)
    {
        var o = Find(id);
        if (o.CourierId is { } holder && holder != me)
            throw new Refusal(409, "taken_by_other");
        if (Closed(o))
            throw new Refusal(409, "closed");
        if (o.CourierId == me)
            return o;
        if (o.Status == Preparing)
            throw new Refusal(409, "not_ready");
        return Save(o with { Status = Taken, CourierId = me, TakenAtMs = Now });
    }

    public CourierOrder PickedUp(string id, string me)
    {
        var o = Held(id, me);
        if (o.Status != Taken)
            throw new Refusal(409, "not_taken");
        return Save(o with { Status = OrderStatus.PickedUp, PickedUpAtMs = Now });
    }

    public CourierOrder Deliver(string id, string me, DeliveryProof proof)
    {
        var o = Held(id, me);
        if (o.Status != OrderStatus.PickedUp)
            throw new Refusal(409, "not_picked_up");
        if (_pins.TryGetValue(id, out var pin))
        {
            if (string.IsNullOrWhiteSpace(proof.Pin))
                throw new Refusal(409, "pin_missing");
            if (proof.Pin.Trim() != pin)
                throw new Refusal(409, "pin_wrong");
        }
        string[] methods = o.CodCollectionPlan() switch
        {
            CodCollection.Collect => ["cash", "card-on-delivery"],
            CodCollection.AskCashier => ["ask-cashier", "cash", "card-on-delivery"],
            CodCollection.Nothing { Paid: true } => ["prepaid"],
            _ => ["none"],
        };
        if (!methods.Contains(proof.Method))
            throw new Refusal(409, "method_invalid");
        return Save(o with
        {
            Status = Delivered, DeliveredAtMs = Now, CollectedMethod = proof.Method, Recipient = proof.Recipient,
            LeftAtDoor = proof.LeftAtDoor, HasPhoto = !string.IsNullOrEmpty(proof.PhotoBase64), Attempt = null,
        });
    }

    public CourierOrder Release(string id, string me)
    {
        var o = Held(id, me);
        if (o.Status != Taken)
            throw new Refusal(409, "not_taken");
        var released = Save(o with { Status = Ready, CourierId = null, TakenAtMs = null });
        Notify("new", released, _couriers.Values.Where(c => c.Id != me));
        return released;
    }

    public CourierOrder Unavailable(string id, string me, LifecycleReport report)
    {
        var o = Reported(id, me, report);
        if (o.Attempt is not null)
            throw new Refusal(409, "attempt_open");
        if (o.Status != OrderStatus.PickedUp)
            throw new Refusal(409, "not_picked_up");
        var now = Now;
        return Save(o with { Attempt = new UnavailableAttempt(report.Reason, report.Note, now, now + 10 * Minute) });
    }

    public CourierOrder ReturnToVenue(string id, string me, LifecycleReport report)
    {
        var o = Reported(id, me, report);
        if (report.Reason == "no-answer" && o.Attempt is null)
            throw new Refusal(409, "no_open_attempt");
        if (o.Status != OrderStatus.PickedUp)
            throw new Refusal(409, "not_picked_up");
        return Save(o with { Status = Returning, ReturnReason = report.Reason, Attempt = null });
    }

    public object Shift(string me, bool online)
    {
        if (!online && _orders.Values.Any(o => InHand(o, me)))
            throw new Refusal(409, "orders_in_hand");
        _couriers[me].Online = online;
        return new { online };
    }

    public SosState? Sos(string me, bool active) => _couriers[me].Sos = active ? new SosState(true, Now) : null;

    public object? Location(string me, LocationReport report)
    {
        var courier = _couriers[me];
        if (!courier.Online)
            throw new Refusal(409, "off_shift");
        courier.Location = report;
        return null;
    }

    /// <summary>The latest <paramref name="max"/> items, oldest first; the client dedupes by id.</summary>
    public List<InboxItem> Inbox(string me, int max) => _couriers[me].Inbox.TakeLast(Math.Max(0, max)).ToList();

    public CourierOrder MakeReady(string id)
    {
        var o = Find(id);
        if (o.Status != Preparing)
            throw new Refusal(409, "not_preparing");
        var ready = Save(o with { Status = Ready, ReadyAtMs = Now });
        Notify("new", ready, _couriers.Values);
        return ready;
    }

    /// <summary>The venue took a returned order back.</summary>
    public CourierOrder TakeBack(string id)
    {
        var o = Find(id);
        if (o.Status != Returning)
            throw new Refusal(409, "not_returning");
        return Save(o with { Status = OrderStatus.Returned });
    }

    public CourierOrder Cancel(string id)
    {
        var o = Find(id);
        var cancelled = Save(o.Status switch
        {
            Preparing or Ready or Taken => o with { Status = Cancelled },
            OrderStatus.PickedUp => o with { Status = Returning, Cancelled = true, Attempt = null },
            _ => throw new Refusal(409, "closed"),
        });
        Notify("cancelled", cancelled, cancelled.CourierId is { } holder ? [_couriers[holder]] : _couriers.Values);
        return cancelled;
    }

    /// <summary>Straight legs over the stops (from <see cref="RouteRequest.From"/> when given); optimizing
    /// visits the nearest stop next, starting from From or the first stop.</summary>
    public static RoutePlan Route(RouteRequest request)
    {
        if (request.Stops is not { Count: > 0 })
            throw new Refusal(400, "needs_stops");
        var stops = request.Stops.ToList();
        if (request.Optimize)
        {
            var left = stops;
            stops = [];
            var at = request.From ?? left[0].Position;
            while (left.Count > 0)
            {
                var next = left.MinBy(s => Km(at, s.Position))!;
                stops.Add(next);
                left.Remove(next);
                at = next.Position;
            }
        }
        List<LatLng> points = [.. request.From is { } from ? [from] : Array.Empty<LatLng>(), .. stops.Select(s => s.Position)];
        var km = points.Zip(points.Skip(1), Km).Sum();
        return new RoutePlan(stops.Select(s => s.Id).ToList(), points, km, (int)Math.Ceiling(km / 25 * 60));
    }

    static double Km(LatLng a, LatLng b)
    {
        static double Rad(double deg) => deg * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Rad(b.Lat - a.Lat) / 2), 2)
            + Math.Cos(Rad(a.Lat)) * Math.Cos(Rad(b.Lat)) * Math.Pow(Math.Sin(Rad(b.Lng - a.Lng) / 2), 2);
        return 2 * 6371.0 * Math.Asin(Math.Sqrt(h));
    }

    static bool InHand(CourierOrder o, string me) => o.CourierId == me && o.Status is Taken or OrderStatus.PickedUp or Returning;

    static bool Closed(CourierOrder o) => o.Cancelled || o.Status is Delivered or Returned or Cancelled;

    CourierOrder Find(string id) => _orders.GetValueOrDefault(id) ?? throw new Refusal(404, "unavailable");

    /// <summary>An open order this courier holds.</summary>
    CourierOrder Held(string id, string me)
    {
        var o = Find(id);
        if (o.CourierId != me)
            throw new Refusal(403, "forbidden");
        if (Closed(o))
            throw new Refusal(409, "closed");
        return o;
    }

    /// <summary>A held order a lifecycle report may change: made on its current version, no return under way.</summary>
    CourierOrder Reported(string id, string me, LifecycleReport report)
    {
        var o = Held(id, me);
        if (report.BaseVersion != o.Version)
            throw new Refusal(409, "stale");
        if (o.Status == Returning)
            throw new Refusal(409, "return_open");
        return o;
    }

    CourierOrder Save(CourierOrder o) => _orders[o.OrderId] = o with { Version = o.Version + 1 };

    void Notify(string kind, CourierOrder o, IEnumerable<Courier> to)
    {
        foreach (var courier in to)
            courier.Inbox.Add(new InboxItem(Guid.NewGuid().ToString("N"), new()
            {
                ["kind"] = kind, ["orderId"] = o.OrderId, ["orderNumber"] = o.OrderNumber?.ToString() ?? "",
            }));
    }
}

sealed record Seed(string OwnerId, List<SeedVenue> Venues, List<SeedAccount> Accounts, List<SeedOrder> Orders);

sealed record SeedVenue(string Id, string Name, string? Address = null, string? Phone = null, double? Lat = null, double? Lng = null);

sealed record SeedAccount(string Email, string Password, string CourierId, string Name);

/// <summary>An order in the seed; times are minutes before (…MinAgo) or after (DeliverByMin) the load.</summary>
sealed record SeedOrder(
    string Id, int? Number, string Venue, OrderStatus Status, string? Courier = null,
    string? CustomerName = null, string? CustomerPhone = null, string? Address = null, double? Lat = null, double? Lng = null,
    List<string>? Notes = null, List<string>? Items = null, int? ItemsCount = null,
    decimal? Total = null, string? Currency = null, decimal Tip = 0, string? Payment = null, bool? Paid = null, string? Pin = null,
    double CreatedMinAgo = 0, double? ReadyMinAgo = null, double? DeliverByMin = null, double? TakenMinAgo = null,
    double? PickedUpMinAgo = null, double? DeliveredMinAgo = null, string? Collected = null, string? Recipient = null);
