/*
 * Projects the shared UI state into the home screen's order sections, today's delivered list and
 * the earnings totals, with OrderRules holding the ownership, navigation and stop rules the other
 * projections reuse. OrdersProjection.Of groups live orders into four sections, drops the empty
 * ones, builds each card through Card, and derives the feed alert from the snapshot flag and the
 * feed's age. Every time-dependent value comes from the nowMs the caller passes, so a later call
 * can change urgency, elapsed text and lifecycle lines with no change to the state.
 */
using System.Globalization;
using Garvora.Core.Net;
using Garvora.Delivery.Format;
using Garvora.Delivery.Lifecycle;
using Garvora.Delivery.Models;
using LifecycleAction = Garvora.Delivery.Lifecycle.CourierLifecycle.LifecycleAction;

namespace PelneVex.Core;

public enum CourierSectionKind { Mine, Ready, Preparing, Closed }

public enum CourierEmptyKind { NoOrders, Stale }

/// <summary>Offline: the feed on screen is the snapshot; Stale: the live feed has not been confirmed for a while.</summary>
public enum FeedAlert { Offline, Stale }

public enum CourierLifecycleLine { BackoffWait, WaitOver, Returning, ReturningCancelled, Offline }

public enum CourierPrimaryAction { Move, Open }

/// <summary>
/// Busy also covers orders still preparing; NeedsFix is chosen when the feed is the offline
/// snapshot.
/// </summary>
public enum CourierTakeState { Ready, Busy, NeedsFix }

public enum CourierPaymentBadge { Paid, Pending, CardOnDelivery, Cash, PaidCash }

public enum CourierAccent { Muted, AwaitingPickup, Delivering, Warn, Delivered }

public sealed record CourierOrderSection(CourierSectionKind Kind, IReadOnlyList<CourierOrderCard> Cards);

/// <summary>
/// One card's precomputed display data; phone, WhatsApp and route fields are filled only where
/// Card's ownership and status checks allow.
/// </summary>
public sealed record CourierOrderCard
{
    public required CourierOrder Order { get; init; }
    public required string Elapsed { get; init; }
    public DeliveryUrgency? Urgency { get; init; }
    public OrderStatus Status { get; init; }
    public CourierAccent Accent { get; init; }
    public CourierLifecycleLine? Lifecycle { get; init; }
    public long WaitUntil { get; init; }
    public LifecycleAction? LifecycleAction { get; init; }
    public bool Returning { get; init; }
    public string? VenueName { get; init; }
    public string? VenueAddress { get; init; }
    public bool VenueNoCoords { get; init; }
    public string? Address { get; init; }
    public double? DistanceKm { get; init; }
    public bool NoCoords { get; init; }
    public IReadOnlyList<string> Notes { get; init; } = [];
    public CourierPaymentBadge Payment { get; init; }
    public required string TotalText { get; init; }
    public string? CustomerName { get; init; }
    public string? ItemsPreview { get; init; }
    public bool Active { get; init; }
    public CourierPrimaryAction Primary { get; init; }
    public CourierTakeState TakeState { get; init; }
    public CourierNavTarget? Nav { get; init; }
    public string? TelUri { get; init; }
    public string? WhatsAppUrl { get; init; }
    public bool CanAddToRoute { get; init; }
    public bool InRoute { get; init; }
}

public sealed record CourierOrdersView
{
    public IReadOnlyList<CourierOrderSection> Sections { get; init; } = [];
    public IReadOnlyList<CourierOrderCard> DeliveredToday { get; init; } = [];
    public bool Empty { get; init; }
    public CourierEmptyKind EmptyKind { get; init; }
    public FeedAlert? Alert { get; init; }
    /// <summary>
    /// Set whenever the socket is connected, whatever the alert kind; the text keys use it only for
    /// the stale hint.
    /// </summary>
    public bool AlertHintIncomplete { get; init; }
    public bool HistoryPartial { get; init; }
    public int HistoryDeferred { get; init; }
    /// <summary>The partial-history note stands alone: it has neither the empty view nor today's list to sit in.</summary>
    public bool HistoryStandalone { get; init; }
    /// <summary>
    /// Null when the cash sum is not above zero, so the screen can hide the line.
    /// </summary>
    public string? CashToSettleText { get; init; }
    public bool SnapshotBanner { get; init; }
    public long? SnapshotAtMs { get; init; }
    public bool TrackingGrantCta { get; init; }
}

/// <summary>The rules shared by the projections: whose order it is, where the courier heads next.</summary>
internal static class OrderRules
{
    /// <summary>
    /// An empty MyId makes no order mine, so an order with an empty CourierId is never counted as
    /// mine.
    /// </summary>
    public static bool IsMine(CourierUiState ui, CourierOrder o) => ui.MyId != "" && o.CourierId == ui.MyId;

    public static bool IsMineActive(CourierUiState ui, CourierOrder o) =>
        IsMine(ui, o) && o.Status is OrderStatus.Taken or OrderStatus.PickedUp or OrderStatus.Returning;

    /// <summary>The orders a route is built over: the selected ones, else my active ones.</summary>
    public static List<CourierOrder> RouteOrders(CourierUiState ui) => ui.RouteSelection.Count > 0
        ? ui.RouteSelection.Select(id => ui.Orders.FirstOrDefault(o => o.OrderId == id)).OfType<CourierOrder>().ToList()
        : ui.Orders.Where(o => IsMineActive(ui, o)).ToList();

    /// <summary>
    /// Returning still counts as open; only Delivered, Returned and Cancelled close an order.
    /// </summary>
    public static bool IsOpen(CourierOrder o) =>
        o.Status is not (OrderStatus.Delivered or OrderStatus.Returned or OrderStatus.Cancelled);

    /// <summary>The venue before pickup and while returning, the customer after pickup.</summary>
    public static CourierNavTarget? NavOf(CourierOrder o) =>
        !IsOpen(o) ? null
        : (o.Status == OrderStatus.PickedUp ? o.Location : o.VenueLocation) is { } at ? new CourierNavTarget(at) : null;

    /// <summary>
    /// The stored action is passed through CourierLifecycle.At so its phase reflects nowMs; an
    /// order with no stored action gives null.
    /// </summary>
    public static LifecycleAction? ActionOf(CourierUiState ui, string orderId, long nowMs) =>
        ui.Lifecycle.TryGetValue(orderId, out var a) ? CourierLifecycle.At(a, nowMs) : null;

    /// <summary>
    /// Taking needs a Ready order, a live feed rather than the snapshot, and no write already in
    /// flight for that order.
    /// </summary>
    public static bool CanTakeNow(CourierUiState ui, CourierOrder o) =>
        o.Status == OrderStatus.Ready && !ui.Snapshot && !ui.Busy.Contains(o.OrderId);

    /// <summary>The map stops of one order: the venue unless it was picked up, the customer unless it is returning.</summary>
    public static IEnumerable<CourierMapStop> StopsOf(CourierOrder o, bool selected)
    {
        // A missing order number shows as "#—".
        string label = "#" + (o.OrderNumber?.ToString(CultureInfo.InvariantCulture) ?? "—");
        // The venue is a stop for every status except PickedUp, the customer for every status
        // except Returning, closed orders included.
        if (o.Status != OrderStatus.PickedUp && o.VenueLocation is { } v)
            yield return new(o.OrderId + "/pickup", v.Lat, v.Lng, CourierMapStopKind.Pickup, label, o.Status.ToString(), selected);
        if (o.Status != OrderStatus.Returning && o.Location is { } c)
            yield return new(o.OrderId + "/dropoff", c.Lat, c.Lng, CourierMapStopKind.Dropoff, label, o.Status.ToString(), selected);
    }

    /// <summary>
    /// Sums the totals of orders collected in cash, a null total counting as zero; the currency
    /// comes from the first cash order, else the first history entry, else GEL.
    /// </summary>
    public static string CashToSettle(IReadOnlyList<CourierOrder> history, out decimal sum)
    {
        var cash = history.Where(o => o.CollectedMethod == "cash").ToList();
        sum = cash.Sum(o => o.Total ?? 0);
        return DeliveryFormat.FormatPrice(sum, (cash.FirstOrDefault() ?? history.FirstOrDefault())?.Currency ?? "GEL");
    }
}

public static class OrdersProjection
{
    /// <summary>How old a live feed may get before it is flagged as stale.</summary>
    public const long StaleAfterMs = 3 * 60_000;
    /// <summary>Time left to the promised delivery below which an order is at risk.</summary>
    public const long RiskWithinMs = 10 * 60_000;

    public static CourierOrdersView Of(CourierUiState ui, long nowMs)
    {
        // Cards keep the order the feed lists them in.
        CourierOrderSection Section(CourierSectionKind kind, Func<CourierOrder, bool> pick) =>
            new(kind, ui.Orders.Where(pick).Select(o => Card(ui, o, nowMs)).ToList());
        // This array's order is the on-screen section order; a Ready order of mine falls in no
        // section, and Closed shows only my cancelled or returned orders.
        var sections = new[]
        {
            Section(CourierSectionKind.Mine, o => OrderRules.IsMineActive(ui, o)),
            Section(CourierSectionKind.Ready, o => o.Status == OrderStatus.Ready && !OrderRules.IsMine(ui, o)),
            Section(CourierSectionKind.Preparing, o => o.Status == OrderStatus.Preparing),
            Section(CourierSectionKind.Closed, o => OrderRules.IsMine(ui, o) && o.Status is OrderStatus.Cancelled or OrderStatus.Returned),
        }.Where(s => s.Cards.Count > 0).ToList();
        // Delivered history cards go through the same Card as live orders and its ownership and
        // status rules.
        var delivered = ui.History.Select(o => Card(ui, o, nowMs)).ToList();
        bool empty = sections.Count == 0 && delivered.Count == 0;
        // Deferred entries mean History holds only the first page of today's deliveries.
        bool partial = ui.HistoryDeferred > 0;
        string cash = OrderRules.CashToSettle(ui.History, out var cashSum);
        // The snapshot takes precedence over staleness, and a feed never confirmed (FeedAtMs null)
        // raises no alert; confirmed at 0 with now at 180 001 ms is Stale, at exactly 180 000 it
        // is not.
        FeedAlert? alert = ui.Snapshot ? FeedAlert.Offline
            : ui.FeedAtMs is { } at && nowMs - at > StaleAfterMs ? FeedAlert.Stale : null;
        return new CourierOrdersView
        {
            Sections = sections,
            DeliveredToday = delivered,
            Empty = empty,
            EmptyKind = ui.Snapshot ? CourierEmptyKind.Stale : CourierEmptyKind.NoOrders,
            Alert = alert,
            // The backend answers, yet the feed did not refresh: the list may lack orders rather than be unreachable.
            AlertHintIncomplete = ui.Socket == WsState.Connected,
            HistoryPartial = partial,
            HistoryDeferred = ui.HistoryDeferred,
            HistoryStandalone = partial && !empty && delivered.Count == 0,
            CashToSettleText = cashSum > 0 ? cash : null,
            SnapshotBanner = ui.Snapshot,
            SnapshotAtMs = ui.FeedAtMs,
            TrackingGrantCta = ui.TrackingDenied || ui.TrackingBlocked,
        };
    }

    static string Elapsed(long fromMs, long nowMs)
    {
        // A creation time later than now gives 0 rather than a negative count; integer division
        // truncates, and 125 minutes reads "2 h 05 min".
        long min = Math.Max(0, (nowMs - fromMs) / 60_000);
        return min < 60 ? min + " min" : $"{min / 60} h {min % 60:00} min";
    }

    /// <summary>
    /// Closed orders and orders with no deadline get no urgency; past the deadline is Late, and
    /// within 10 minutes of it inclusive is Risk, so 600 000 ms left is Risk and 600 001 is none.
    /// </summary>
    public static DeliveryUrgency? UrgencyOf(CourierOrder o, long nowMs) =>
        !OrderRules.IsOpen(o) || o.DeliverByMs is not { } by ? null
        : nowMs > by ? DeliveryUrgency.Late
        : by - nowMs <= RiskWithinMs ? DeliveryUrgency.Risk
        : null;

    static CourierOrderCard Card(CourierUiState ui, CourierOrder o, long nowMs)
    {
        bool mine = OrderRules.IsMine(ui, o);
        bool active = OrderRules.IsOpen(o);
        bool returning = o.Status == OrderStatus.Returning;
        var action = OrderRules.ActionOf(ui, o.OrderId, nowMs);
        // An Unconfirmed or Overdue report takes priority and shows the offline line; next comes
        // returning; then, for a picked-up order with an attempt, the line flips from BackoffWait
        // to WaitOver at the attempt's WaitUntilMs.
        CourierLifecycleLine? line =
            action?.Phase is CourierLifecycle.ActionPhase.Unconfirmed or CourierLifecycle.ActionPhase.Overdue ? CourierLifecycleLine.Offline
            : returning ? (o.Cancelled ? CourierLifecycleLine.ReturningCancelled : CourierLifecycleLine.Returning)
            : o.Status == OrderStatus.PickedUp && o.Attempt is { } at
                ? (nowMs < at.WaitUntilMs ? CourierLifecycleLine.BackoffWait : CourierLifecycleLine.WaitOver)
            : null;
        var plan = o.CodCollectionPlan();
        // Delivered orders show how they were settled; otherwise the cash-on-delivery plan
        // decides, card-on-delivery being told apart from cash only for a Collect plan, and any
        // plan other than AskCashier or Collect showing as paid.
        var payment = o.Status == OrderStatus.Delivered
            ? (o.CollectedMethod == "cash" ? CourierPaymentBadge.PaidCash : CourierPaymentBadge.Paid)
            : plan switch
            {
                CodCollection.AskCashier => CourierPaymentBadge.Pending,
                CodCollection.Collect => o.PaymentMethod == "card-on-delivery" ? CourierPaymentBadge.CardOnDelivery : CourierPaymentBadge.Cash,
                _ => CourierPaymentBadge.Paid,
            };
        // Only my open orders expose a phone: the customer's once picked up, the venue's
        // otherwise; WhatsApp is offered only for the customer's number.
        string? phone = !mine || !active ? null : o.Status == OrderStatus.PickedUp ? o.CustomerPhone : o.VenuePhone;
        bool mineActive = OrderRules.IsMineActive(ui, o);
        return new CourierOrderCard
        {
            Order = o,
            Elapsed = Elapsed(o.CreatedAtMs, nowMs),
            Urgency = UrgencyOf(o, nowMs),
            Status = o.Status,
            Accent = o.Status switch
            {
                OrderStatus.Returning => CourierAccent.Warn,
                OrderStatus.PickedUp => o.Attempt is null ? CourierAccent.Delivering : CourierAccent.Warn,
                OrderStatus.Taken or OrderStatus.Ready => CourierAccent.AwaitingPickup,
                OrderStatus.Delivered => CourierAccent.Delivered,
                _ => CourierAccent.Muted,
            },
            Lifecycle = line,
            WaitUntil = o.Attempt?.WaitUntilMs ?? 0,
            LifecycleAction = action,
            Returning = returning,
            VenueName = o.VenueName,
            VenueAddress = o.VenueAddress,
            VenueNoCoords = returning && o.VenueLocation is null,
            Address = o.Address,
            DistanceKm = o.DistanceKm,
            NoCoords = active && !returning && o.Location is null,
            Notes = o.Notes,
            Payment = payment,
            TotalText = DeliveryFormat.FormatPrice(o.Total, o.Currency),
            CustomerName = o.CustomerName,
            ItemsPreview = o.ItemsPreview.Count == 0 ? null
                : string.Join(", ", o.ItemsPreview) + (o.ItemsCount > o.ItemsPreview.Count ? $" …+{o.ItemsCount - o.ItemsPreview.Count}" : ""),
            Active = active,
            Primary = mine ? CourierPrimaryAction.Open : CourierPrimaryAction.Move,
            TakeState = o.Status == OrderStatus.Preparing || ui.Busy.Contains(o.OrderId) ? CourierTakeState.Busy
                : ui.Snapshot ? CourierTakeState.NeedsFix
                : CourierTakeState.Ready,
            Nav = OrderRules.NavOf(o),
            TelUri = phone is null ? null : DeliveryIntents.TelUri(phone),
            WhatsAppUrl = o.Status == OrderStatus.PickedUp && phone is not null ? DeliveryIntents.WhatsAppUrl(phone) : null,
            CanAddToRoute = mineActive && OrderRules.StopsOf(o, false).Any(),
            InRoute = ui.RouteSelection.Contains(o.OrderId),
        };
    }
}

public sealed record CourierEarningsView(
    int DeliveredCount,
    string TipsText,
    double DistanceKm,
    string CashToSettleText,
    bool HistoryPartial,
    int HistoryDeferred,
    IReadOnlyList<CourierOrder> History);

/// <summary>
/// Tips use the first history order's currency, else GEL; CashToSettleText here is the formatted
/// sum even when it is zero, unlike the orders view, which hides a zero sum.
/// </summary>
public static class EarningsProjection
{
    /// <summary>Today's numbers; the count includes the deferred deliveries, the sums cover the loaded page.</summary>
    public static CourierEarningsView Of(CourierUiState ui) => new(
        ui.History.Count + ui.HistoryDeferred,
        DeliveryFormat.FormatPrice(ui.History.Sum(o => o.Tip), ui.History.FirstOrDefault()?.Currency ?? "GEL"),
        ui.History.Sum(o => o.DistanceKm ?? 0),
        OrderRules.CashToSettle(ui.History, out _),
        ui.HistoryDeferred > 0,
        ui.HistoryDeferred,
        ui.History);
}
