/*
 * Builds the open order's detail view, the proof-of-delivery view and the lifecycle form's reason
 * lists. DeliveryFlowProjection.Of picks the step from ownership and status, then derives every
 * visibility flag from that step and from the order's lifecycle action at nowMs;
 * ReasonFormSnapshot reuses it so the form only opens on the Deliver step.
 */
using Garvora.Delivery.Format;
using Garvora.Delivery.Lifecycle;
using Garvora.Delivery.Models;
using Garvora.Delivery.Pod;
using LifecycleAction = Garvora.Delivery.Lifecycle.CourierLifecycle.LifecycleAction;

namespace PelneVex.Core;

/// <summary>
/// Take covers any order not mine as well as my orders in a status with no step of its own.
/// </summary>
public enum CourierFlowStep { Take, Confirm, Deliver, Returning }

/// <param name="AddressText">The venue's name and address.</param>
public sealed record CourierVenueNav(string? AddressText, bool CanNavigate, bool ShowNoCoordsHint);

public sealed record CourierFlowView
{
    public required CourierOrder Order { get; init; }
    public required CourierFlowStep Step { get; init; }
    public TrackPublishState? TrackBanner { get; init; }
    public IReadOnlyList<CourierMapStop> Stops { get; init; } = [];
    public LifecycleAction? LifecycleAction { get; init; }
    public bool CanRecheckLifecycle { get; init; }
    public bool CanDismissLifecycle { get; init; }
    public bool LifecycleBusy { get; init; }
    public bool Unavailable { get; init; }
    public bool Overdue { get; init; }
    public long WaitUntil { get; init; }
    public string? VenuePhone { get; init; }
    public bool ReturningCancelled { get; init; }
    public required CourierVenueNav VenueNav { get; init; }
    public bool ShowAddress { get; init; }
    public IReadOnlyList<string> Notes { get; init; } = [];
    public bool CustomerContact { get; init; }
    public string? Phone { get; init; }
    public required CodCollection Cod { get; init; }
    public required string CodAmountText { get; init; }
    public bool CanTake { get; init; }
    public CourierNavTarget? Nav { get; init; }
    public bool ShowComplete { get; init; }
    public bool ShowLifecycleButtons { get; init; }
    public bool ShowLegacyReturn { get; init; }
}

public static class DeliveryFlowProjection
{
    /// <summary>The open order's detail; null once it left the feed or closed.</summary>
    public static CourierFlowView? Of(CourierUiState ui, string orderId, long nowMs)
    {
        // Only an open order in the live list qualifies; History is not searched, so a delivered
        // order gives null even though OrderById would find it.
        if (ui.Orders.FirstOrDefault(o => o.OrderId == orderId) is not { } o || !OrderRules.IsOpen(o)) return null;
        bool mine = OrderRules.IsMine(ui, o);
        var step = !mine ? CourierFlowStep.Take : o.Status switch
        {
            OrderStatus.Taken => CourierFlowStep.Confirm,
            OrderStatus.PickedUp => CourierFlowStep.Deliver,
            OrderStatus.Returning => CourierFlowStep.Returning,
            _ => CourierFlowStep.Take,
        };
        var action = OrderRules.ActionOf(ui, orderId, nowMs);
        // Any lifecycle action not yet Failed counts as open, which marks the lifecycle as busy
        // and hides the Complete button.
        bool open = action is { Phase: not CourierLifecycle.ActionPhase.Failed };
        // A picked-up order with an attempt recorded is flagged unavailable; Overdue below
        // compares nowMs with the attempt's WaitUntilMs, so now 1000 against a deadline of 1000 is
        // already overdue.
        bool unavailable = o.Status == OrderStatus.PickedUp && o.Attempt is not null;
        // Blank name or address parts are dropped; with both blank the nav address text is null,
        // otherwise the parts join with " · ".
        string[] venue = new[] { o.VenueName, o.VenueAddress }.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray()!;
        return new CourierFlowView
        {
            Order = o,
            Step = step,
            TrackBanner = mine ? ui.TrackPublish : null,
            Stops = OrderRules.StopsOf(o, ui.RouteSelection.Contains(orderId)).ToList(),
            LifecycleAction = action,
            CanRecheckLifecycle = action?.Phase is CourierLifecycle.ActionPhase.Unconfirmed or CourierLifecycle.ActionPhase.Overdue,
            CanDismissLifecycle = action?.Phase == CourierLifecycle.ActionPhase.Failed,
            LifecycleBusy = open || ui.Busy.Contains(orderId),
            Unavailable = unavailable,
            Overdue = unavailable && nowMs >= o.Attempt!.WaitUntilMs,
            WaitUntil = o.Attempt?.WaitUntilMs ?? 0,
            VenuePhone = o.VenuePhone,
            ReturningCancelled = o.Cancelled,
            VenueNav = new(venue.Length == 0 ? null : string.Join(" · ", venue), o.VenueLocation is not null,
                step == CourierFlowStep.Returning && o.VenueLocation is null),
            ShowAddress = step != CourierFlowStep.Returning,
            Notes = o.Notes,
            CustomerContact = step == CourierFlowStep.Deliver,
            Phone = step == CourierFlowStep.Deliver ? o.CustomerPhone : null,
            Cod = o.CodCollectionPlan(),
            CodAmountText = DeliveryFormat.FormatPrice(o.Total, o.Currency),
            CanTake = step == CourierFlowStep.Take && OrderRules.CanTakeNow(ui, o),
            Nav = OrderRules.NavOf(o),
            ShowComplete = step == CourierFlowStep.Deliver && !open,
            ShowLifecycleButtons = step == CourierFlowStep.Deliver,
            ShowLegacyReturn = step == CourierFlowStep.Confirm,
        };
    }

    /// <summary>The order a reason form reports on, as it is now: only my order on its way to the customer.</summary>
    public static CourierOrder? ReasonFormSnapshot(CourierUiState ui, string orderId, long nowMs) =>
        Of(ui, orderId, nowMs) is { Step: CourierFlowStep.Deliver } flow ? flow.Order : null;
}

public static class CourierReasons
{
    /// <summary>The note box's limit.</summary>
    public const int NoteMax = 280;

    /// <summary>
    /// The return list differs from this one by adding courier-issue and refused and leaving out
    /// access-denied.
    /// </summary>
    static readonly string[] Unavailable = ["no-answer", "wrong-address", "access-denied", "other"];
    static readonly string[] Return = ["courier-issue", "no-answer", "refused", "wrong-address", "other"];

    public static IReadOnlyList<string> For(bool unavailable) => unavailable ? Unavailable : Return;

    public static string? ClampNote(string? text)
    {
        string t = (text ?? "").Trim();
        // Null or whitespace-only input gives null; a longer note is cut to 280 characters and
        // trailing spaces at the cut are removed, so the result can be shorter than 280.
        return t.Length == 0 ? null : t.Length <= NoteMax ? t : t[..NoteMax].TrimEnd();
    }
}

public sealed record CourierPodView(CourierOrder Order, CodCollection Plan, string AmountText, bool HasPhoto, bool Busy, bool CanConfirm, string EmittedMethod);

public static class PodProjection
{
    public static CourierPodView Of(CourierOrder order, PodPayment.State state, bool hasPhoto, bool busy)
    {
        var plan = order.CodCollectionPlan();
        // With a Collect plan the shown amount is the plan's own amount and currency; for any
        // other plan it is the order total.
        string amount = plan is CodCollection.Collect c
            ? DeliveryFormat.FormatPrice(c.Amount, c.Currency)
            : DeliveryFormat.FormatPrice(order.Total, order.Currency);
        // Confirmation is offered only while not busy and when PodPayment accepts the plan and
        // payment state together.
        return new(order, plan, amount, hasPhoto, busy, !busy && PodPayment.CanConfirm(plan, state), PodPayment.EmittedMethod(plan, state));
    }
}
