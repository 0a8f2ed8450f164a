/*
 * Drives a courier controller end to end against the backend started by Backend on its seed data,
 * asserting on the controller's UI state. Controller actions return before their writes finish, so
 * tests act and then await Until, which resolves on the first settled state that meets the
 * condition. Tests cover the feed, order writes, lifecycle reports, writes of unknown outcome,
 * shift and SOS, routes, tracking and deep links. Delayed or lost answers, and stopping and
 * restarting the server, exercise races, offline snapshots and rechecks.
 */
using Garvora.Core.Net;
using Garvora.Delivery.Models;
using Garvora.Delivery.Tracking;
using static Garvora.Delivery.Lifecycle.CourierLifecycle;

namespace PelneVex.Core.Tests;

public class ControllerTests
{
    // ----------------------------------------------------------- feed

    [Fact]
    public async Task RefreshShowsMyFeedAndCachesIt()
    {
        await using var b = await Backend.StartAsync();
        var ui = b.Controller.Ui;
        // The seed maps me@test to courier c-me named Me; a live refresh leaves the socket
        // connected, no snapshot flag and nothing loading.
        Assert.Equal(("c-me", "Me", WsState.Connected, false, false), (ui.MyId, ui.MyName, ui.Socket, ui.Snapshot, ui.Loading));
        // The seed's active orders appear in this order, while "done" appears only in history.
        Assert.Equal(["ready", "cooking", "taken", "carried", "away"], ui.Orders.Select(o => o.OrderId));
        Assert.Equal("done", Assert.Single(ui.History).OrderId);
        Assert.True(File.Exists(b.CacheFile));
    }

    [Fact]
    public async Task RefreshWithTheServerDownShowsTheCachedFeedAsSnapshotWithItsTime()
    {
        await using var b = await Backend.StartAsync();
        // A feed asked for before a take and answered after it is neither shown nor cached.
        var hold = new HoldAnswer("/courier/feed");
        var c = b.NewController(handler: hold);
        c.Refresh(true);
        await hold.Held.Task.WaitAsync(TimeSpan.FromSeconds(10));
        c.TakeOrder(b.Controller.Ui.OrderById("ready")!);
        // Keeps the feed time at the moment the take is seen; the reopened controller later shows
        // exactly this time, which proves the held feed was not cached over it.
        var cachedAt = (await c.Until(s => s.OrderById("ready") is { Status: OrderStatus.Taken })).FeedAtMs;
        hold.Release.SetResult();
        // A fixed wait, because a correct outcome produces no state change that Until could await.
        await Task.Delay(500);
        Assert.Equal(OrderStatus.Taken, c.Ui.OrderById("ready")!.Status);
        // With the server stopped, the next refresh fails and falls back to what is already known.
        await b.StopAsync();

        b.Controller.Refresh(true);
        var kept = await b.Controller.Until(s => s.Snapshot);
        // The primary controller keeps its five orders and marks them as a snapshot with the
        // socket down.
        Assert.Equal((5, WsState.Disconnected), (kept.Orders.Count, kept.Socket));

        // A new controller shares the cache directory, so it can only show the feed written after
        // the take.
        var reopened = b.NewController();
        reopened.Refresh(true);
        var ui = await reopened.Until(s => s.Snapshot);
        Assert.Equal((cachedAt, WsState.Disconnected, 5, OrderStatus.Taken), (ui.FeedAtMs, ui.Socket, ui.Orders.Count, ui.OrderById("ready")!.Status));
    }

    [Fact]
    public async Task AnInboxItemRefreshesTheFeed()
    {
        await using var b = await Backend.StartAsync(push: true);
        // Moves "cooking" to ready on the server; the controller learns of it only through the
        // inbox refresh.
        await b.DispatchAsync("cooking/ready");
        b.Controller.RefreshFromInbox();
        await b.Controller.Until(s => s.OrderById("cooking")?.Status == OrderStatus.Ready);
    }

    // ----------------------------------------------------------- order writes

    [Fact]
    public async Task TakeOrderMakesItMine()
    {
        await using var b = await Backend.StartAsync();
        b.Controller.TakeOrder(b.Controller.Ui.OrderById("ready")!);
        await b.Controller.Until(s => s.OrderById("ready") is { Status: OrderStatus.Taken, CourierId: "c-me" });
    }

    [Fact]
    public async Task TakingAnOrderAnotherCourierHoldsTellsSoAndDropsIt()
    {
        await using var b = await Backend.StartAsync();
        var order = b.Controller.Ui.OrderById("ready")!;
        // A second courier takes the order first, while the captured order still shows it free.
        await new CourierApi(await b.SignInAsync("other@test")).TakeAsync("ready");

        b.Controller.TakeOrder(order);
        var ui = await b.Controller.Until(s => s.Notice is not null);
        Assert.Equal(CourierNotice.OrderTakenByOther, ui.Notice);
        // The contested order is removed from the feed, and ConsumeNotice clears the notice at
        // once.
        Assert.Null(ui.OrderById("ready"));
        b.Controller.ConsumeNotice();
        Assert.Null(b.Controller.Ui.Notice);
    }

    [Fact]
    public async Task MarkPickedUpConfirmsThePickup()
    {
        await using var b = await Backend.StartAsync();
        b.Controller.MarkPickedUp(b.Controller.Ui.OrderById("taken")!);
        await b.Controller.Until(s => s.OrderById("taken")?.Status == OrderStatus.PickedUp);
    }

    [Fact]
    public async Task CompleteDeliveryNeedsTheRightPinAndMovesTheOrderToHistory()
    {
        await using var b = await Backend.StartAsync();
        var c = b.Controller;
        var order = c.Ui.OrderById("carried")!;

        // A wrong PIN returns false and sets PodPinWrong; the seed's PIN for "carried" is 4827.
        Assert.False(await c.CompleteDeliveryAsync(order, null, "Salome", false, "0000", "cash"));
        Assert.Equal(CourierNotice.PodPinWrong, c.Ui.Notice);

        // Photo bytes [1, 2, 3] are what make HasPhoto true on the delivered order.
        Assert.True(await c.CompleteDeliveryAsync(order, [1, 2, 3], "Salome", false, "4827", "cash"));
        var done = c.Ui.History.Single(o => o.OrderId == "carried");
        Assert.Equal((OrderStatus.Delivered, "cash", true), (done.Status, done.CollectedMethod, done.HasPhoto));
        Assert.Null(c.Ui.Orders.FirstOrDefault(o => o.OrderId == "carried"));
    }

    [Fact]
    public async Task ReturnOrderPutsItBackInThePool()
    {
        await using var b = await Backend.StartAsync();
        // Selecting the order first shows that returning it also drops it from the route
        // selection.
        b.Controller.ToggleRouteSelection("taken");
        b.Controller.ReturnOrder(b.Controller.Ui.OrderById("taken")!);
        var ui = await b.Controller.Until(s => s.OrderById("taken") is { Status: OrderStatus.Ready, CourierId: null });
        Assert.Empty(ui.RouteSelection);
    }

    // ----------------------------------------------------------- lifecycle

    [Fact]
    public async Task CustomerUnavailableOpensAnAttempt()
    {
        await using var b = await Backend.StartAsync();
        b.Controller.ReportCustomerUnavailable(b.Controller.Ui.OrderById("away")!, "no-answer", "rang twice");
        var ui = await b.Controller.Until(s => s.OrderById("away")?.Attempt is not null);
        Assert.Equal("rang twice", ui.OrderById("away")!.Attempt!.Note);
        // A report that succeeded leaves no lifecycle entry, since entries remain only for reports
        // still open or failed.
        Assert.Empty(ui.Lifecycle);
    }

    [Fact]
    public async Task ReturnToVenueSendsTheOrderBack()
    {
        await using var b = await Backend.StartAsync();
        b.Controller.ReturnToVenue(b.Controller.Ui.OrderById("away")!, "refused", null);
        var ui = await b.Controller.Until(s => s.OrderById("away")?.Status == OrderStatus.Returning);
        Assert.Equal("refused", ui.OrderById("away")!.ReturnReason);
    }

    [Fact]
    public async Task AReportOnAnOrderThatChangedSinceTheFormOpenedFailsStaleUntilDismissed()
    {
        await using var b = await Backend.StartAsync();
        var c = b.Controller;
        // Captured before the first report, so the later ReturnToVenue is sent against an order
        // that has since changed.
        var snapshot = c.Ui.OrderById("away")!;
        c.ReportCustomerUnavailable(snapshot, "no-answer", null);
        await c.Until(s => s.OrderById("away")?.Attempt is not null);

        c.ReturnToVenue(snapshot, "refused", null);
        var ui = await c.Until(s => s.Notice is not null);
        Assert.Equal(CourierNotice.LcRejStale, ui.Notice);
        Assert.Equal((ActionPhase.Failed, "stale"), (ui.Lifecycle["away"].Phase, ui.Lifecycle["away"].Rejection));

        // Dismissing removes the failed entry right away, with no round trip.
        c.DismissLifecycle("away");
        Assert.Empty(c.Ui.Lifecycle);
    }

    [Fact]
    public async Task RecheckLifecycleSettlesAReportWhoseAnswerWasLost()
    {
        await using var b = await Backend.StartAsync(drop: true);
        var c = b.Controller;
        b.DropAnswers = true;
        // The server records the attempt but its answer is lost, so the report ends Unconfirmed
        // with a pending Unavailable action.
        c.ReportCustomerUnavailable(c.Ui.OrderById("away")!, "no-answer", null);
        var lost = await c.Until(s => s.Lifecycle.TryGetValue("away", out var a) && a.Phase == ActionPhase.Unconfirmed);
        Assert.Equal(CourierPending.Kind.Unavailable, lost.PendingActions["away"].Action);

        b.DropAnswers = false;
        // With answers flowing again, the recheck finds the attempt on the server and settles it
        // without a notice.
        c.RecheckLifecycle("away");
        var ui = await c.Until(s => s.Lifecycle.Count == 0);
        Assert.NotNull(ui.OrderById("away")!.Attempt);
        Assert.Empty(ui.PendingActions);
        Assert.Null(ui.Notice);
    }

    // ----------------------------------------------------------- unknown fates

    [Fact]
    public async Task AWriteCutOffByTheServerStoppingStaysPendingUntilRecheckSettlesIt()
    {
        await using var b = await Backend.StartAsync();
        var c = b.Controller;
        var order = c.Ui.OrderById("ready")!;
        // Stopped before the take, so the request never reaches the server and its outcome is
        // unknown to the controller.
        await b.StopAsync();

        c.TakeOrder(order);
        var cut = await c.Until(s => s.PendingActions.ContainsKey("ready"));
        Assert.Equal((CourierPending.Kind.Take, false, WsState.Disconnected),
            (cut.PendingActions["ready"].Action, cut.PendingActions["ready"].Sending, cut.Socket));
        // A repeat take while one is pending is blocked rather than sent.
        c.TakeOrder(order);
        await c.Until(s => s.Notice == CourierNotice.ActionPendingBlocked);

        // While the server is still down, the recheck cannot verify and keeps the action pending
        // with Sending false.
        c.RecheckPending("ready");
        await c.Until(s => s.Notice == CourierNotice.ActionVerifyUnknown && s.PendingActions["ready"].Sending == false);

        // The restarted server never saw the take, so the recheck reports ActionNotSaved, clears
        // the pending action and leaves the order without a courier.
        await b.RestartAsync();
        c.RecheckPending("ready");
        var ui = await c.Until(s => s.Notice == CourierNotice.ActionNotSaved);
        Assert.Empty(ui.PendingActions);
        Assert.Null(ui.OrderById("ready")!.CourierId);
    }

    // ----------------------------------------------------------- shift and SOS

    [Fact]
    public async Task ShiftOpensWithTrackingAndCloses()
    {
        // idle@test is used so that closing the shift is not refused over orders in hand, as it is
        // for me@test below.
        await using var b = await Backend.StartAsync("idle@test");
        b.Controller.GoOnline();
        await b.Controller.Until(s => s.Online);
        // Going online starts location tracking on the location source.
        await b.Location.Started.Task.WaitAsync(TimeSpan.FromSeconds(10));
        b.Controller.GoOffline();
        await b.Controller.Until(s => !s.Online);
    }

    [Fact]
    public async Task ShiftDoesNotCloseWithOrdersInHand()
    {
        await using var b = await Backend.StartAsync();
        b.Controller.GoOnline();
        await b.Controller.Until(s => s.Online);
        b.Controller.GoOffline();
        var ui = await b.Controller.Until(s => s.Notice is not null);
        // The refusal comes as ShiftNotClosed, and the courier stays online.
        Assert.Equal((CourierNotice.ShiftNotClosed, true), (ui.Notice, ui.Online));
    }

    [Fact]
    public async Task SosIsRaisedAndCleared()
    {
        await using var b = await Backend.StartAsync();
        b.Controller.TriggerSos();
        await b.Controller.Until(s => s.Sos?.Active == true);
        b.Controller.ClearSos();
        await b.Controller.Until(s => s.Sos is null);
    }

    // ----------------------------------------------------------- route

    [Fact]
    public async Task RouteRunsOverTheSelectedOrdersVenueBeforePickupCustomerAfter()
    {
        await using var b = await Backend.StartAsync();
        var c = b.Controller;
        // "ready" is toggled twice and so ends up unselected, while the others keep their
        // selection order.
        foreach (var id in new[] { "taken", "ready", "carried", "ready" }) c.ToggleRouteSelection(id);
        Assert.Equal(["taken", "carried"], c.Ui.RouteSelection);

        c.BuildRoute(true);
        var route = (await c.Until(s => s.Route is not null)).Route!;
        // "taken" is not yet picked up and so is routed to its venue, while "carried" is routed to
        // its customer.
        Assert.Equal(["taken", "carried"], route.StopOrder);
        Assert.Equal([new LatLng(41.70, 44.80), new LatLng(41.69, 44.82)], route.Coordinates);

        c.ClearRoute();
        // ClearRoute resets selection, route and error at once, with no await.
        Assert.Equal((0, null, null), (c.Ui.RouteSelection.Count, c.Ui.Route, c.Ui.RouteError));

        // A build still under way when the route is cleared does not bring it back.
        var hold = new HoldAnswer("/courier/route");
        var held = b.NewController(handler: hold);
        held.Refresh(true);
        await held.Until(s => s.FeedAtMs is not null);
        held.ToggleRouteSelection("taken");
        held.BuildRoute(false);
        await hold.Held.Task.WaitAsync(TimeSpan.FromSeconds(10));
        held.ClearRoute();
        hold.Release.SetResult();
        // A fixed wait, since the expected result is that no route appears.
        await Task.Delay(500);
        Assert.Equal((null, false), (held.Ui.Route, held.Ui.RouteLoading));
    }

    [Fact]
    public async Task RouteWithNoStopsNeedsStopsWithoutAskingTheBackend()
    {
        await using var b = await Backend.StartAsync("idle@test");
        b.Controller.BuildRoute(false);
        // Read at once, with no Until, so the error is set without a request to the backend.
        Assert.Equal(("needs_stops", false), (b.Controller.Ui.RouteError, b.Controller.Ui.RouteLoading));
    }

    // ----------------------------------------------------------- tracking

    [Fact]
    public async Task TrackingKeepsFixesPublishesThemOnShiftAndStopsWhenSharingIsOff()
    {
        await using var b = await Backend.StartAsync(drop: true);
        var c = b.Controller;
        c.EnsureTracking();
        // EnsureTracking asks the location source for this request shape.
        Assert.Equal(new LocationRequest(TimeSpan.FromSeconds(15), 25), await b.Location.Started.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        c.GoOnline();
        await c.Until(s => s.Online);

        b.DropAnswers = true;
        b.Location.Fix(41.7, 44.8);
        // While answers are lost, the publish fails but the fix is still kept as LastLocation.
        await c.Until(s => s.TrackPublish == TrackPublishState.Failed && s.LastLocation == new LatLng(41.7, 44.8));
        b.DropAnswers = false;
        b.Location.Fix(41.71, 44.8);
        // The next fix publishes with answers flowing, which clears the failed state.
        await c.Until(s => s.TrackPublish is null);

        // Blocking on the shared bus shows in the UI at once.
        b.Bus.SetTrackingBlocked(true);
        Assert.True(c.Ui.TrackingBlocked);
        // Turning location sharing off in prefs makes the controller stop the location source.
        b.Prefs.SetShareLocation(false);
        await b.Location.Stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task TrackingRefusedByTheDeviceIsShown()
    {
        await using var b = await Backend.StartAsync();
        b.Location.Result = LocationStartResult.AccessDenied;
        b.Controller.EnsureTracking();
        await b.Controller.Until(s => s.TrackingDenied);
    }

    // ----------------------------------------------------------- deep links

    [Fact]
    public async Task ADeepLinkIsRememberedUntilConsumed()
    {
        await using var b = await Backend.StartAsync();
        // A link outside the courier scheme is not remembered, and a consumed link is gone, so the
        // second call returns null.
        b.Controller.OpenDeepLink("https://example.test/order/x");
        b.Controller.OpenDeepLink("courier://order/ready");
        Assert.Equal("ready", b.Controller.ConsumeDeepLink());
        Assert.Null(b.Controller.ConsumeDeepLink());
    }
}
