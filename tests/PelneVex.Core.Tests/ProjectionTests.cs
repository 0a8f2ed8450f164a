/*
 * Unit tests pin down how the courier screen's projections turn a CourierUiState plus a current
 * time into view models: order sections and cards, delivery flow steps, proof-of-delivery payment,
 * route map, earnings, screen navigation, push notifications and text keys. Each test builds state
 * through the shared Order and Ui helpers, which fix a clock (Now) and a one-minute unit (Min).
 * The time-aware Of methods take an explicit time, so staleness, urgency and overdue waits are
 * deterministic. CourierScreenNav tests differ because the navigator keeps state across calls, so
 * the order of OpenOrder, Sync, OpenPod, BeginPod and EndPod in them matters.
 */
using Garvora.Delivery.Lifecycle;
using Garvora.Delivery.Models;
using Garvora.Delivery.Pod;
using Garvora.Sync;
using PelneVex.Strings;

namespace PelneVex.Core.Tests;

public class ProjectionTests
{
    /// <summary>
    /// Fixed clock in milliseconds, passed as the current time to the time-aware projections so
    /// ages and deadlines compare against a known point.
    /// </summary>
    const long Now = 1_000_000_000;
    /// <summary>
    /// One minute in milliseconds; offsets such as 12 * Min express ages and deadlines in minutes.
    /// </summary>
    const long Min = 60_000;
    /// <summary>
    /// Venue is the pickup point and Home the customer point; the flow tests check which of them
    /// navigation targets at each step.
    /// </summary>
    static readonly LatLng Venue = new(41.7, 44.8), Home = new(41.72, 44.78);

    /// <summary>
    /// Every order is created 12 minutes before Now with a total of 30 and cash payment, which the
    /// "12 min" elapsed check and the cash-to-settle checks rely on; the courier defaults to null,
    /// and "me" marks the order as the current courier's.
    /// </summary>
    static CourierOrder Order(string id, OrderStatus status, string? courier = null) => new()
    {
        OrderId = id, OrderNumber = 12, Status = status, CourierId = courier, CreatedAtMs = Now - 12 * Min,
        VenueLocation = Venue, Location = Home, Total = 30m, PaymentMethod = "cash", CustomerPhone = "+995 555 12 34 56",
    };

    /// <summary>
    /// MyId is "me" and the feed counts as refreshed at Now, so the feed is fresh unless a later
    /// time is passed to the projection.
    /// </summary>
    static CourierUiState Ui(params CourierOrder[] orders) => new() { MyId = "me", Orders = orders, FeedAtMs = Now };

    /// <summary>
    /// Single throws if the id is in no section or in more than one, so each lookup also checks
    /// that the order lands in exactly one card.
    /// </summary>
    static CourierOrderCard CardOf(CourierOrdersView v, string id) => v.Sections.SelectMany(s => s.Cards).Single(c => c.Order.OrderId == id);

    [Fact]
    public void CardsGoToTheirSectionWithTheirTakeState()
    {
        // The second ready order "b" is put in Busy to check that it is not takeable while the
        // first ready order is.
        var ui = Ui(Order("r", OrderStatus.Ready), Order("p", OrderStatus.Preparing), Order("m", OrderStatus.PickedUp, "me"),
            Order("x", OrderStatus.Cancelled, "me"), Order("b", OrderStatus.Ready)) with { Busy = new HashSet<string> { "b" } };
        var v = OrdersProjection.Of(ui, Now);

        // Expected section order for this mix of orders.
        Assert.Equal([CourierSectionKind.Mine, CourierSectionKind.Ready, CourierSectionKind.Preparing, CourierSectionKind.Closed], v.Sections.Select(s => s.Kind));
        Assert.Equal((CourierPrimaryAction.Open, true), (CardOf(v, "m").Primary, CardOf(v, "m").CanAddToRoute));
        Assert.Equal((CourierPrimaryAction.Move, CourierTakeState.Ready), (CardOf(v, "r").Primary, CardOf(v, "r").TakeState));
        Assert.Equal(CourierTakeState.Busy, CardOf(v, "p").TakeState);
        Assert.Equal(CourierTakeState.Busy, CardOf(v, "b").TakeState);
        Assert.False(CardOf(v, "x").Active);
        // In snapshot mode the same ready order reports NeedsFix instead of Ready.
        Assert.Equal(CourierTakeState.NeedsFix, CardOf(OrdersProjection.Of(ui with { Snapshot = true }, Now), "r").TakeState);
        // Elapsed is Now minus CreatedAtMs: 12 * Min gives "12 min".
        Assert.Equal("12 min", CardOf(v, "r").Elapsed);
    }

    [Fact]
    public void UrgencyComesFromTheDeliveryDeadline()
    {
        DeliveryUrgency? At(long? by) => OrdersProjection.UrgencyOf(Order("a", OrderStatus.PickedUp, "me") with { DeliverByMs = by }, Now);
        Assert.Equal(DeliveryUrgency.Late, At(Now - 1));
        // A deadline exactly 10 minutes away is Risk while 11 minutes away has no urgency, and a
        // deadline already past is Late.
        Assert.Equal(DeliveryUrgency.Risk, At(Now + 10 * Min));
        Assert.Null(At(Now + 11 * Min));
        Assert.Null(At(null));
    }

    [Fact]
    public void FeedAlertAndEmptyStateFollowTheFeedsAge()
    {
        // An hour-old feed in snapshot mode with no orders gives an Offline alert, a Stale empty
        // state and a banner carrying the feed time.
        var snapshot = OrdersProjection.Of(new CourierUiState { Snapshot = true, FeedAtMs = Now - 60 * Min }, Now);
        Assert.Equal((FeedAlert.Offline, true, CourierEmptyKind.Stale, true), (snapshot.Alert!.Value, snapshot.Empty, snapshot.EmptyKind, snapshot.SnapshotBanner));
        Assert.Equal(Now - 60 * Min, snapshot.SnapshotAtMs);

        var ui = Ui(Order("r", OrderStatus.Ready));
        // Outside snapshot mode a feed 4 minutes old raises Stale while one 2 minutes old raises
        // nothing.
        Assert.Equal(FeedAlert.Stale, OrdersProjection.Of(ui, Now + 4 * Min).Alert);
        Assert.Null(OrdersProjection.Of(ui, Now + 2 * Min).Alert);
        Assert.Equal(CourierEmptyKind.NoOrders, OrdersProjection.Of(new CourierUiState(), Now).EmptyKind);
    }

    [Fact]
    public void CardLifecycleLineFollowsTheAttemptReturnAndUnconfirmedReport()
    {
        // The attempt's wait ends at Now + 9 min, which the card exposes as WaitUntil.
        var waiting = Order("w", OrderStatus.PickedUp, "me") with { Attempt = new("no-answer", null, Now - Min, Now + 9 * Min) };
        // A cancelled order coming back with no venue coordinates, to check the ReturningCancelled
        // line and the no-coordinates flag.
        var returning = Order("c", OrderStatus.Returning, "me") with { Cancelled = true, VenueLocation = null };
        var reported = Order("u", OrderStatus.PickedUp, "me");
        var ui = Ui(waiting, returning, reported) with
        {
            Lifecycle = new Dictionary<string, CourierLifecycle.LifecycleAction>
            {
                ["u"] = new("u", CourierLifecycle.ActionKind.Unavailable, CourierLifecycle.ActionPhase.Pending, Now - 3 * Min),
            },
        };
        var v = OrdersProjection.Of(ui, Now);

        Assert.Equal((CourierLifecycleLine.BackoffWait, Now + 9 * Min), (CardOf(v, "w").Lifecycle!.Value, CardOf(v, "w").WaitUntil));
        // At exactly the wait end the line has already switched to WaitOver.
        Assert.Equal(CourierLifecycleLine.WaitOver, CardOf(OrdersProjection.Of(ui, Now + 9 * Min), "w").Lifecycle);
        Assert.Equal((CourierLifecycleLine.ReturningCancelled, true), (CardOf(v, "c").Lifecycle!.Value, CardOf(v, "c").VenueNoCoords));
        // A pending Unavailable report sent 3 minutes ago puts the Offline line on the card.
        Assert.Equal(CourierLifecycleLine.Offline, CardOf(v, "u").Lifecycle);
        Assert.Null(CourierTextKeys.LifecycleLine(null));
    }

    [Fact]
    public void FlowStepFollowsTheOrderState()
    {
        var ui = Ui(Order("r", OrderStatus.Ready), Order("t", OrderStatus.Taken, "me"), Order("d", OrderStatus.PickedUp, "me"),
            Order("b", OrderStatus.Returning, "me") with { VenueLocation = null });
        // The null-forgiving operator assumes the id is present; the "gone" case calls the
        // projection directly instead.
        CourierFlowView F(string id, CourierUiState? state = null) => DeliveryFlowProjection.Of(state ?? ui, id, Now)!;

        // An unassigned ready order is at Take and navigates to the venue.
        Assert.Equal((CourierFlowStep.Take, true, Venue), (F("r").Step, F("r").CanTake, F("r").Nav!.Destination));
        Assert.False(F("r", ui with { Snapshot = true }).CanTake);
        Assert.Equal((CourierFlowStep.Confirm, true, false), (F("t").Step, F("t").ShowLegacyReturn, F("t").CustomerContact));
        // After pickup the customer contact appears and navigation switches to the customer
        // location.
        Assert.Equal((CourierFlowStep.Deliver, true, true, Home), (F("d").Step, F("d").ShowComplete, F("d").CustomerContact, F("d").Nav!.Destination));
        // A return with no venue coordinates has no navigation target and shows the no-coordinates
        // hint instead.
        Assert.Equal((CourierFlowStep.Returning, true, null), (F("b").Step, F("b").VenueNav.ShowNoCoordsHint, F("b").Nav));
        // An id not in the state yields null.
        Assert.Null(DeliveryFlowProjection.Of(ui, "gone", Now));
    }

    [Fact]
    public void AnOpenLifecycleReportHidesCompletionAndOffersRecheckOrDismiss()
    {
        CourierFlowView With(CourierLifecycle.ActionPhase phase, long sentAt) => DeliveryFlowProjection.Of(Ui(Order("d", OrderStatus.PickedUp, "me")) with
        {
            Lifecycle = new Dictionary<string, CourierLifecycle.LifecycleAction> { ["d"] = new("d", CourierLifecycle.ActionKind.Unavailable, phase, sentAt) },
        }, "d", Now)!;

        // A pending report sent exactly OverdueAfterMs ago already counts as Overdue; an open
        // report hides completion and marks the flow busy while offering a recheck.
        var overdue = With(CourierLifecycle.ActionPhase.Pending, Now - CourierLifecycle.OverdueAfterMs);
        Assert.Equal((CourierLifecycle.ActionPhase.Overdue, true, false, true), (overdue.LifecycleAction!.Phase, overdue.CanRecheckLifecycle, overdue.ShowComplete, overdue.LifecycleBusy));
        // A failed report can be dismissed but not rechecked, and completion stays hidden.
        var failed = With(CourierLifecycle.ActionPhase.Failed, Now);
        Assert.Equal((true, false, true), (failed.CanDismissLifecycle, failed.CanRecheckLifecycle, failed.ShowComplete));
    }

    [Fact]
    public void UnavailableAttemptTurnsOverdueAtItsWaitEnd()
    {
        var ui = Ui(Order("d", OrderStatus.PickedUp, "me") with { Attempt = new("no-answer", null, Now, Now + 10 * Min) });
        Assert.Equal((true, false), (DeliveryFlowProjection.Of(ui, "d", Now)!.Unavailable, DeliveryFlowProjection.Of(ui, "d", Now)!.Overdue));
        // Overdue turns true at exactly the attempt's wait end.
        Assert.True(DeliveryFlowProjection.Of(ui, "d", Now + 10 * Min)!.Overdue);
    }

    [Fact]
    public void ReasonFormSnapshotIsOnlyMyPickedUpOrder()
    {
        // Only "d" is both mine and picked up; "t" is only taken and "o" belongs to another
        // courier.
        var ui = Ui(Order("d", OrderStatus.PickedUp, "me"), Order("t", OrderStatus.Taken, "me"), Order("o", OrderStatus.PickedUp, "other"));
        // Same checks reference identity, so the projection returns the order object held in the
        // state.
        Assert.Same(ui.Orders[0], DeliveryFlowProjection.ReasonFormSnapshot(ui, "d", Now));
        Assert.Null(DeliveryFlowProjection.ReasonFormSnapshot(ui, "t", Now));
        Assert.Null(DeliveryFlowProjection.ReasonFormSnapshot(ui, "o", Now));
    }

    [Fact]
    public void CashProofNeedsTheMethodAndTheAcknowledgement()
    {
        var cod = Order("d", OrderStatus.PickedUp, "me");
        PodPayment.State none = new(null, false), chosen = new("card-on-delivery", false), acked = new("card-on-delivery", true);

        Assert.False(PodProjection.Of(cod, none, false, false).CanConfirm);
        Assert.False(PodProjection.Of(cod, chosen, false, false).CanConfirm);
        // Confirm needs both a chosen method and the acknowledgement; the amount text is the total
        // with two decimals and the GEL suffix.
        Assert.Equal((true, "card-on-delivery", "30.00 GEL"), (PodProjection.Of(cod, acked, false, false) is var v ? (v.CanConfirm, v.EmittedMethod, v.AmountText) : default));
        // With the last two arguments true, confirm stays disabled even though payment is
        // acknowledged.
        Assert.False(PodProjection.Of(cod, acked, true, true).CanConfirm);
        // A paid order confirms with no payment state and emits "prepaid".
        var prepaid = PodProjection.Of(cod with { Paid = true }, none, false, false);
        Assert.Equal((true, "prepaid"), (prepaid.CanConfirm, prepaid.EmittedMethod));
        // With no total the emitted method is "ask-cashier".
        Assert.Equal("ask-cashier", PodProjection.Of(cod with { Total = null }, none, false, false).EmittedMethod);
    }

    [Fact]
    public void NoteIsTrimmedAndClampedToTheNoteBox()
    {
        // Whitespace-only notes become null; others are trimmed and cut to NoteMax characters.
        Assert.Null(CourierReasons.ClampNote("   "));
        Assert.Equal("ring twice", CourierReasons.ClampNote("  ring twice "));
        Assert.Equal(CourierReasons.NoteMax, CourierReasons.ClampNote(new string('a', 400))!.Length);
    }

    [Fact]
    public void OpenOrderThatLeftTheFeedIsClosedWithANoticeOnce()
    {
        // The navigator keeps the open order between Sync calls, so these steps must run in this
        // sequence.
        var nav = new CourierScreenNav();
        nav.OpenOrder("a");
        Assert.Null(nav.Sync(Ui(Order("a", OrderStatus.Taken, "me")), Now));
        // When the open order leaves the feed, OrderUnavailable is returned once; the next Sync
        // returns null and no overlay remains.
        Assert.Equal(CourierNotice.OrderUnavailable, nav.Sync(Ui(), Now));
        Assert.Equal((null, CourierOverlay.None), (nav.Sync(Ui(), Now), nav.Overlay(Ui(), Now)));
        nav.OpenOrder("a");
        // A cancelled order counts as unavailable even while it is still listed.
        Assert.Equal(CourierNotice.OrderUnavailable, nav.Sync(Ui(Order("a", OrderStatus.Cancelled, "me")), Now));

        // While proof is in progress, Sync holds back the notice for an order that has moved to
        // history and ClosePod returns false.
        nav.OpenPod("a");
        nav.BeginPod();
        var delivered = Ui() with { History = [Order("a", OrderStatus.Delivered, "me")] };
        Assert.Null(nav.Sync(delivered, Now));
        Assert.False(nav.ClosePod());
        nav.EndPod(false);
        // After EndPod the held notice arrives as OrderHandedOver, because the order is delivered
        // in history.
        Assert.Equal(CourierNotice.OrderHandedOver, nav.Sync(delivered, Now));
    }

    [Fact]
    public void ProofCoversOnlyAPickedUpOrder()
    {
        var nav = new CourierScreenNav();
        nav.OpenPod("a");
        // The proof overlay shows only over a picked-up order; for a returning order the flow
        // overlay is shown instead.
        Assert.Equal(CourierOverlay.Proof, nav.Overlay(Ui(Order("a", OrderStatus.PickedUp, "me")), Now));
        Assert.Equal(CourierOverlay.Flow, nav.Overlay(Ui(Order("a", OrderStatus.Returning, "me")), Now));
    }

    [Fact]
    public void DeepLinkOpensAListedOrderAndReturnsAnUnlistedOne()
    {
        var nav = new CourierScreenNav();
        int consumed = 0;
        // Counts calls to the consume callback to show when the pending deep link is taken.
        string? Present(CourierUiState ui) => nav.PresentDeepLink(ui, () => { consumed++; return ui.DeepLinkOrderId; });

        // With no orders loaded nothing is presented and the link is left unconsumed.
        Assert.Null(Present(new CourierUiState { DeepLinkOrderId = "a" }));
        Assert.Equal(0, consumed);
        // Once orders exist the link is consumed; an unlisted id is handed back and selects
        // nothing.
        Assert.Equal("zz", Present(Ui(Order("a", OrderStatus.Ready)) with { DeepLinkOrderId = "zz" }));
        Assert.Null(nav.SelectedOrderId);
        // A listed id is consumed and selected, and nothing is handed back.
        Assert.Null(Present(Ui(Order("a", OrderStatus.Ready)) with { DeepLinkOrderId = "a" }));
        Assert.Equal(("a", 2), (nav.SelectedOrderId, consumed));
    }

    [Fact]
    public void EveryTextKeyIsInTheStringTable()
    {
        // Gathers the keys produced for every enum value and for each fixed input listed below, so
        // a key missing from the table fails for any of them.
        var keys = new List<string?>();
        keys.AddRange(Enum.GetValues<CourierNotice>().Select(CourierTextKeys.Notice));
        // Alert may return no pair; when it returns one, both keys are checked for each value of
        // the boolean flag.
        keys.AddRange(Enum.GetValues<FeedAlert>().SelectMany(a => new[] { true, false }.SelectMany(h => CourierTextKeys.Alert(a, h) is var (t, x) ? new[] { t, x } : [])));
        keys.AddRange(Enum.GetValues<CourierSectionKind>().Select(CourierTextKeys.Section));
        keys.AddRange(Enum.GetValues<CourierEmptyKind>().SelectMany(k => new[] { CourierTextKeys.EmptyTitle(k), CourierTextKeys.EmptyHint(k) }));
        keys.AddRange(Enum.GetValues<DeliveryUrgency>().Select(CourierTextKeys.Urgency));
        keys.AddRange(Enum.GetValues<OrderStatus>().Select(CourierTextKeys.Status));
        keys.AddRange(Enum.GetValues<CourierLifecycleLine>().Select(l => CourierTextKeys.LifecycleLine(l)));
        keys.AddRange(Enum.GetValues<CourierPaymentBadge>().Select(CourierTextKeys.Payment));
        keys.AddRange(Enum.GetValues<TrackPublishState>().Select(CourierTextKeys.TrackPublish));
        // Each phase is paired with each listed reason code and with no reason, covering every
        // lifecycle state key.
        keys.AddRange(Enum.GetValues<CourierLifecycle.ActionPhase>().SelectMany(p =>
            new[] { "stale", "closed", "attempt_open", "no_open_attempt", "return_open", "no_open_return", "forbidden", "no_session", null }
                .Select(r => CourierTextKeys.LifecycleState(new("a", CourierLifecycle.ActionKind.Unavailable, p, 0, r)))));
        keys.AddRange(CourierReasons.For(true).Concat(CourierReasons.For(false)).Select(CourierTextKeys.Reason));
        keys.AddRange(new[] { "needs_stops", "failed", "no_coords" }.Select(CourierTextKeys.RouteError));
        keys.AddRange(new[] { "cash", "card-on-delivery" }.Select(CourierTextKeys.PodMethod));
        keys.AddRange(new[] { false, true }.Select(p => CourierTextKeys.PendingTitle(new(Order("a", OrderStatus.Taken), CourierPending.Kind.Take, false, p, 0))));
        keys.Add(CourierTextKeys.DeepLinkUnavailable("a"));

        Assert.All(keys, k => Assert.Contains(k, CourierStrings.AllKeys));
    }

    [Fact]
    public void NavigatorCandidatesStartWithTheChosenApp()
    {
        var target = new CourierNavTarget(new(41.5, 44.25));
        // For waze the app scheme and its web link come first, then the Google Maps and Bing web
        // links as fallbacks.
        Assert.Equal(["waze://?ll=41.5,44.25&navigate=yes", "https://waze.com/ul?ll=41.5,44.25&navigate=yes",
            "https://www.google.com/maps/dir/?api=1&destination=41.5,44.25", "https://www.bing.com/maps?rtp=~pos.41.5_44.25"], target.Candidates("waze"));
        Assert.Equal("bingmaps:?rtp=~pos.41.5_44.25", target.Candidates("bing").First());
        // For google the list has three candidates in all.
        Assert.Equal(3, target.Candidates("google").Count());
    }

    [Fact]
    public void RouteMapBuildsOverSelectedStopsAndOpensTheirOrder()
    {
        // Mine are "t" (taken) and "d" (picked up); "r" is unassigned and stays off the map, and
        // only "d" is selected.
        var ui = Ui(Order("t", OrderStatus.Taken, "me"), Order("d", OrderStatus.PickedUp, "me"), Order("r", OrderStatus.Ready)) with { RouteSelection = ["d"] };
        var m = RouteMapProjection.Of(ui);
        Assert.Equal(3, m.Stops.Count); // venue + customer of t, customer of d
        // A single selected stop can be built but not optimized.
        Assert.Equal((1, true, false, true, false), (m.StopCount, m.CanBuild, m.CanOptimize, m.CanClear, m.Empty));
        // An empty selection counts both of my orders as stops, which is enough to optimize.
        var all = RouteMapProjection.Of(ui with { RouteSelection = [] });
        Assert.Equal((2, true, true), (all.StopCount, all.CanBuild, all.CanOptimize));
        Assert.True(RouteMapProjection.Of(ui with { RouteSelection = ["d", "t"] }).CanOptimize);
        // Building is blocked while a route is loading.
        Assert.False(RouteMapProjection.Of(ui with { RouteLoading = true }).CanBuild);
        // A selected dropoff's stop id maps back to its order, while an id that matches no order
        // gives null.
        Assert.Equal("d", RouteMapProjection.OrderToOpen(ui, m.Stops.Single(s => s.Kind == CourierMapStopKind.Dropoff && s.Selected).Id));
        Assert.Null(RouteMapProjection.OrderToOpen(ui, "me"));
    }

    [Fact]
    public void EarningsCountDeferredDeliveriesAndSettleOnlyCash()
    {
        // Two delivered orders plus 4 deferred give 6 deliveries; tips are 2 + 1 = 3, distance is
        // 3 + 1.5 = 4.5, and only the cash order's total of 30 is counted as cash to settle.
        var ui = new CourierUiState
        {
            History = [Order("a", OrderStatus.Delivered, "me") with { CollectedMethod = "cash", Tip = 2m, DistanceKm = 3 },
                       Order("b", OrderStatus.Delivered, "me") with { CollectedMethod = "card-on-delivery", Tip = 1m, DistanceKm = 1.5 }],
            HistoryDeferred = 4,
        };
        var e = EarningsProjection.Of(ui);
        Assert.Equal((6, "3.00 GEL", 4.5, "30.00 GEL", true), (e.DeliveredCount, e.TipsText, e.DistanceKm, e.CashToSettleText, e.HistoryPartial));
        // The orders view reports the same cash-to-settle figure.
        Assert.Equal("30.00 GEL", OrdersProjection.Of(ui, Now).CashToSettleText);
    }

    /// <summary>
    /// Push stub whose only behavior is ShouldPresentAsync answering with the constructor flag; the
    /// other members do nothing.
    /// </summary>
    sealed class FakePush(bool isNew) : ICourierPush
    {
        public event Action<IReadOnlyDictionary<string, string>>? Signal { add { } remove { } }
        public PushInstallations Installations => null!;
        public Task SyncAsync(bool force = false, CancellationToken ct = default) => Task.CompletedTask;
        public Task<int> RefreshInboxAsync(CancellationToken ct = default) => Task.FromResult(0);
        public Task SignOutAsync(Func<Task> clear, CancellationToken ct = default) => Task.CompletedTask;
        public Task<bool> ShouldPresentAsync(IReadOnlyDictionary<string, string> data, CancellationToken ct = default) => Task.FromResult(isNew);
        public void Dispose() { }
    }

    [Fact]
    public async Task PushIsComposedAndShownPerKind()
    {
        var added = new Dictionary<string, string> { ["kind"] = "new", ["orderId"] = "o1", ["orderNumber"] = "12" };
        var cancelled = new Dictionary<string, string> { ["kind"] = "cancelled", ["orderId"] = "o1", ["orderNumber"] = "12" };

        var n = CourierPushNotification.Compose(added);
        // The body is "#", the order number and a label that depends on the kind; an empty payload
        // is Other with no order id.
        Assert.Equal((CourierPushKind.New, "o1", "#12 · " + CourierStrings.SectionReady), (n.Kind, n.OrderId, n.Body));
        Assert.Equal("#12 · " + CourierStrings.StatusCancelled, CourierPushNotification.Compose(cancelled).Body);
        Assert.Equal((CourierPushKind.Other, (string?)null), CourierPushNotification.Compose(new Dictionary<string, string>()) is var o ? (o.Kind, o.OrderId) : default);

        // A new-order push shows when the flag is false and is hidden when it is true; a cancelled
        // push shows even with the flag true, but stays hidden when ShouldPresentAsync answers
        // false.
        Assert.True(await CourierPushNotification.ShouldShowAsync(new FakePush(true), added, false, default));
        Assert.False(await CourierPushNotification.ShouldShowAsync(new FakePush(true), added, true, default));
        Assert.True(await CourierPushNotification.ShouldShowAsync(new FakePush(true), cancelled, true, default));
        Assert.False(await CourierPushNotification.ShouldShowAsync(new FakePush(false), cancelled, false, default));
    }
}
