/*
 * Keeps the courier's whole UI state as one immutable CourierUiState that Update replaces under a
 * lock, raising Changed after each real change. Public commands return at once and run their work
 * through Run on the thread pool, tied to one cancellation source that Dispose cancels. Feed
 * fetches are numbered so a late answer never overwrites a newer one. Order writes mark the order
 * busy, and a write that gets no answer leaves a pending entry that blocks further writes on that
 * order until RecheckPending settles it by reading the order back. Location fixes, preference
 * changes and push signals feed into the same state.
 */
using System.Text.Json;
using Garvora.Core.Net;
using Garvora.Core.Support;
using Garvora.Delivery.Models;
using Garvora.Delivery.Tracking;
using static Garvora.Delivery.Lifecycle.CourierLifecycle;
using Kind = PelneVex.Core.CourierPending.Kind;

namespace PelneVex.Core;

/// <summary>
/// The courier logic under every screen: owns <see cref="CourierUiState"/> and raises <see cref="Changed"/>
/// (from any thread) after every change. The screens call it from the UI thread; the work runs on
/// background tasks, and each change is an atomic swap of the whole state.
/// </summary>
public sealed class CourierController : IDisposable
{
    /// <summary>
    /// RefreshFromInbox refetches once the last applied feed is older than this many milliseconds
    /// (one minute).
    /// </summary>
    const long FeedMaxAgeMs = 60_000;
    /// <summary>
    /// The same request is passed to every StartAsync of the location source.
    /// </summary>
    static readonly LocationRequest TrackingRequest = new(TimeSpan.FromSeconds(15), 25);

    /// <summary>
    /// The last good feed with the time it was fetched; it is written to feed.json and restored
    /// only when a fetch gets no answer.
    /// </summary>
    sealed record FeedCache(long AtMs, CourierFeed Feed);

    readonly CourierApi _api;
    readonly CourierPrefs _prefs;
    readonly ILocationSource _location;
    readonly CourierLocationBus _bus;
    readonly ICourierPush? _push;
    readonly string _cachePath;
    readonly ICoreLog _log;
    /// <summary>
    /// _gate serializes every state swap in Update; _cacheGate serializes reads and writes of the
    /// cache file.
    /// </summary>
    readonly Lock _gate = new();
    readonly Lock _cacheGate = new();
    /// <summary>
    /// Cancelled by Dispose; Run and WriteAsync take their tokens from it, and Dropped uses it to
    /// tell disposal apart from timeouts.
    /// </summary>
    readonly CancellationTokenSource _life = new();
    CourierUiState _ui;
    /// <summary>
    /// _feedSeq numbers each fetch as it starts; _feedApplied is the highest number whose outcome
    /// reached the state.
    /// </summary>
    long _feedSeq, _feedApplied;
    /// <summary>
    /// _refreshing counts fetches in flight; _tracking is 1 while the location source has been
    /// started, and is changed only with Interlocked.
    /// </summary>
    int _refreshing, _tracking;

    public CourierController(CourierApi api, CourierPrefs prefs, ILocationSource location, CourierLocationBus bus,
        ICourierPush? push, string cacheDir, ICoreLog log)
    {
        _api = api;
        _prefs = prefs;
        _location = location;
        _bus = bus;
        _push = push;
        _cachePath = Path.Combine(cacheDir, "feed.json");
        _log = log;
        _ui = new() { TrackingBlocked = bus.Blocked };
        // Dispose removes each of these handlers again.
        location.PositionChanged += OnFix;
        bus.BlockedChanged += OnBlocked;
        prefs.Changed += OnPrefs;
        if (push is not null) push.Signal += OnSignal;
    }

    /// <summary>
    /// A lock-free read of the latest state; it can be stale by one Update, so code that needs
    /// consistency works inside Update instead.
    /// </summary>
    public CourierUiState Ui => Volatile.Read(ref _ui);

    /// <summary>
    /// Raised on the thread that made the change, outside the lock, and only when Update produced a
    /// new state object.
    /// </summary>
    public event Action<CourierUiState>? Changed;

    // ----------------------------------------------------------- feed

    /// <summary>Fetches the feed; without <paramref name="force"/> a fetch already under way is enough.</summary>
    public void Refresh(bool force)
    {
        // A non-forced refresh is dropped while any fetch is in flight, so bursts of push signals
        // cause one fetch.
        if (!force && Volatile.Read(ref _refreshing) > 0) return;
        Run(RefreshAsync);
    }

    /// <summary>Polls the push inbox and refreshes the feed when items came or the feed is over a minute old.</summary>
    public void RefreshFromInbox() => Run(async ct =>
    {
        // Inbox failures are logged but still fall through to the age check, so a dead push
        // channel does not stop refreshes.
        var came = 0;
        if (_push is not null)
        {
            try { came = await _push.RefreshInboxAsync(ct); }
            catch (Exception e) when (!ct.IsCancellationRequested) { _log.Warn("courier", "inbox poll failed", e); }
        }
        // Refetch when items came, when no feed was ever applied, or when it is stale: applied at
        // 1000 ms, now 62001 ms gives 61001 > 60000, so it refetches.
        if (came > 0 || Ui.FeedAtMs is not { } at || Now - at > FeedMaxAgeMs)
            await RefreshAsync(ct);
    });

    async Task RefreshAsync(CancellationToken ct)
    {
        // The sequence number is taken before anything awaits, so fetches are ordered by when they
        // started, not by when they answered.
        var seq = Interlocked.Increment(ref _feedSeq);
        Interlocked.Increment(ref _refreshing);
        // The loading spinner is shown only while nothing has loaded yet; later fetches refresh
        // silently.
        Update(s => s.FeedAtMs is null && !s.Loading ? s with { Loading = true } : s);
        try
        {
            var feed = await _api.FeedAsync(ct);
            var now = Now;
            ApplyFeed(seq, s => With(s, feed) with { FeedAtMs = now, Snapshot = false, Socket = WsState.Connected });
            // Only the fetch that actually landed is cached; if a later fetch already won, this
            // older feed is not written.
            if (Volatile.Read(ref _feedApplied) == seq) SaveCache(new FeedCache(now, feed));
            if (feed.Online) EnsureTracking();
        }
        catch (CourierApiException e)
        {
            // A refusal keeps the orders already shown and only sets a notice; the socket is still
            // marked connected because the backend answered.
            ApplyFeed(seq, s => s with { Socket = WsState.Connected, Notice = NoticeOf(e.Code, CourierNotice.LoadError) });
        }
        catch (Exception e) when (Dropped(e))
        {
            // The disk cache is read only when no orders are shown; the same check is repeated
            // inside the update because the state may have filled in meanwhile.
            var cache = Ui.Orders.Count == 0 ? LoadCache() : null;
            // The restored feed keeps its original fetch time, so RefreshFromInbox still sees it
            // as stale.
            ApplyFeed(seq, s => (s.Orders.Count == 0 && cache is not null ? With(s, cache.Feed) with { FeedAtMs = cache.AtMs } : s)
                with { Snapshot = true, Socket = WsState.Disconnected });
        }
        finally
        {
            Interlocked.Decrement(ref _refreshing);
        }
    }

    /// <summary>Applies a fetch's outcome unless a later fetch already landed.</summary>
    void ApplyFeed(long seq, Func<CourierUiState, CourierUiState> change) => Update(s =>
    {
        // Runs under _gate inside Update. If fetch 3 has already landed and fetch 2 answers later,
        // seq 2 < 3 and the state is left as it is.
        if (seq < _feedApplied) return s;
        _feedApplied = seq;
        // Loading is cleared by whichever outcome lands, whether success, refusal or cached
        // snapshot.
        return change(s) with { Loading = false };
    });

    /// <summary>
    /// Maps a feed onto the state; route selection keeps only ids still in the feed that OrderRules
    /// counts as this courier's active orders, judged with the new courier id.
    /// </summary>
    static CourierUiState With(CourierUiState s, CourierFeed f) => s with
    {
        MyId = f.CourierId,
        MyName = f.Name,
        Online = f.Online,
        Sos = f.Sos,
        Orders = f.Orders,
        History = f.History,
        HistoryDeferred = f.HistoryDeferred,
        RouteSelection = [.. s.RouteSelection.Where(id => f.Orders.Any(o => o.OrderId == id && OrderRules.IsMineActive(s with { MyId = f.CourierId }, o)))],
    };

    void SaveCache(FeedCache cache)
    {
        try
        {
            lock (_cacheGate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_cachePath)!);
                // The file holds the fetch time and the feed in web JSON; IO and permission errors
                // are logged and the cache is skipped.
                File.WriteAllText(_cachePath, JsonSerializer.Serialize(cache, JsonSerializerOptions.Web));
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { _log.Warn("courier", "feed not cached", e); }
    }

    /// <summary>The last good feed of the signed-in courier, if one was cached.</summary>
    FeedCache? LoadCache()
    {
        try
        {
            // A cached feed of a different courier than the session's subject yields null, so
            // after a switch of account the previous courier's orders are not shown.
            lock (_cacheGate)
                return File.Exists(_cachePath)
                    && JsonSerializer.Deserialize<FeedCache>(File.ReadAllText(_cachePath), JsonSerializerOptions.Web) is { } cache
                    && cache.Feed.CourierId == _api.CourierId ? cache : null;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            // A missing, unreadable or malformed file counts as no cache.
            return null;
        }
    }

    // ----------------------------------------------------------- order writes

    public void TakeOrder(CourierOrder order) =>
        Run(_ => WriteAsync(order, Kind.Take, ct => _api.TakeAsync(order.OrderId, ct)));

    /// <summary>
    /// The token Run passes is unused; WriteAsync takes _life.Token itself, which is the same
    /// source.
    /// </summary>
    public void MarkPickedUp(CourierOrder order) =>
        Run(_ => WriteAsync(order, Kind.PickedUp, ct => _api.PickedUpAsync(order.OrderId, ct)));

    /// <summary>Hands the order over with its proof; true when the backend accepted it.</summary>
    public Task<bool> CompleteDeliveryAsync(CourierOrder order, byte[]? photo, string? recipient, bool leftAtDoor, string? pin, string method)
    {
        // The photo is sent as base64; "cash" and "card-on-delivery" mark payment as collected,
        // which only a pending Deliver entry records.
        var proof = new DeliveryProof(photo is null ? null : Convert.ToBase64String(photo), recipient, leftAtDoor, pin, method);
        // Task.Run rather than Run, so the caller receives WriteAsync's true or false instead of a
        // discarded task.
        return Task.Run(() => WriteAsync(order, Kind.Deliver, ct => _api.DeliverAsync(order.OrderId, proof, ct),
            paymentCollected: method is "cash" or "card-on-delivery"));
    }

    /// <summary>Gives a taken order back to the pool.</summary>
    public void ReturnOrder(CourierOrder order) =>
        Run(_ => WriteAsync(order, Kind.Release, ct => _api.ReleaseAsync(order.OrderId, ct)));

    /// <summary>Reports the customer unavailable; <paramref name="snapshot"/> is the order as the reason form saw it.</summary>
    public void ReportCustomerUnavailable(CourierOrder snapshot, string reason, string? note) =>
        Report(snapshot, ActionKind.Unavailable, reason, note);

    public void ReturnToVenue(CourierOrder snapshot, string reason, string? note) =>
        Report(snapshot, ActionKind.ReturnToVenue, reason, note);

    void Report(CourierOrder snapshot, ActionKind kind, string reason, string? note)
    {
        var id = snapshot.OrderId;
        // The report carries the version of the order as the form saw it.
        var report = new LifecycleReport(reason, note, snapshot.Version);
        // The LifecycleAction starts Pending with the current time; WriteAsync moves it through
        // its phases.
        Run(_ => WriteAsync(snapshot, PendingKind(kind),
            ct => kind == ActionKind.Unavailable ? _api.UnavailableAsync(id, report, ct) : _api.ReturnToVenueAsync(id, report, ct),
            new LifecycleAction(id, kind, ActionPhase.Pending, Now)));
    }

    /// <summary>
    /// One write on an order: busy while in flight, the feed refreshed after an answer; a refusal becomes
    /// the notice its code names, a request without an answer a pending entry. A lifecycle report also
    /// keeps its <paramref name="action"/>: pending while sent, gone when accepted, failed when refused,
    /// unconfirmed when the request dropped.
    /// </summary>
    async Task<bool> WriteAsync(CourierOrder order, Kind kind, Func<CancellationToken, Task<CourierOrder>> call,
        LifecycleAction? action = null, bool paymentCollected = false)
    {
        var id = order.OrderId;
        // A null phase removes the order's lifecycle entry; without an action the state passes
        // through untouched.
        CourierUiState Mark(CourierUiState s, ActionPhase? phase, string? rejection = null) => action is null ? s
            : s with { Lifecycle = Set(s.Lifecycle, id, phase is { } p ? action with { Phase = p, Rejection = rejection } : null) };

        // When the order is already busy or pending, the call is never made and false is returned.
        if (!Begin(id)) return false;
        try
        {
            Update(s => Mark(s, ActionPhase.Pending));
            var ct = _life.Token;
            try
            {
                await call(ct);
                // On acceptance the lifecycle entry goes away, then the feed is refetched to show
                // the backend's new order state.
                Update(s => Mark(s, null));
                await RefreshAsync(ct);
                return true;
            }
            catch (CourierApiException e)
            {
                // A refusal code that NoticeOf does not list falls back to the generic lifecycle
                // rejection notice.
                var notice = NoticeOf(e.Code, CourierNotice.LcRejGeneric);
                Update(s => Mark(s, ActionPhase.Failed, e.Code) with { Notice = notice });
                // The feed is refetched after a refusal too, since a refusal often means the order
                // changed on the backend.
                await RefreshAsync(ct);
            }
            catch (Exception e) when (Dropped(e))
            {
                // The entry starts with Sending false so RecheckPending can pick it up;
                // paymentCollected is kept only for deliveries.
                var entry = new CourierPending.Entry(order, kind, false, kind == Kind.Deliver && paymentCollected, Now);
                Update(s => Mark(s, ActionPhase.Unconfirmed) with
                {
                    PendingActions = Set(s.PendingActions, id, entry),
                    Socket = WsState.Disconnected,
                });
            }
            // Reached after a refusal or a dropped request; only acceptance returns true.
            return false;
        }
        finally
        {
            // A new set is built, so earlier state snapshots that share the old set are not
            // changed.
            Update(s => s with { Busy = s.Busy.Where(b => b != id).ToHashSet() });
        }
    }

    /// <summary>Marks the order busy; false while a write on it is in flight or waits to be rechecked.</summary>
    bool Begin(string orderId)
    {
        // Update runs the change exactly once under the lock, so the flag it sets is a reliable
        // result of the check.
        var begun = false;
        Update(s =>
        {
            // A pending entry blocks every new write on that order and tells the user why.
            if (s.PendingActions.ContainsKey(orderId)) return s with { Notice = CourierNotice.ActionPendingBlocked };
            // Already busy: refused silently with no new state, so Changed is not raised.
            if (s.Busy.Contains(orderId)) return s;
            begun = true;
            return s with { Busy = new HashSet<string>(s.Busy) { orderId } };
        });
        return begun;
    }

    // ----------------------------------------------------------- unknown fates

    /// <summary>Re-reads an order whose write got no answer: landed → the entry goes; not landed → it goes
    /// with <see cref="CourierNotice.ActionNotSaved"/>; still unknowable → <see cref="CourierNotice.ActionVerifyUnknown"/>.</summary>
    public void RecheckPending(string orderId)
    {
        CourierPending.Entry? entry = null;
        Update(s =>
        {
            // Sending set to true claims the entry, so a second recheck started before this one
            // settles returns here.
            if (!s.PendingActions.TryGetValue(orderId, out var e) || e.Sending) return s;
            entry = e;
            return s with { PendingActions = Set(s.PendingActions, orderId, e with { Sending = true }) };
        });
        if (entry is not null) Run(ct => SettleAsync(orderId, entry.Action, ct));
    }

    /// <summary>Re-reads the order of a lifecycle report to learn whether the backend took it.</summary>
    public void RecheckLifecycle(string orderId)
    {
        // No lifecycle entry for the order means there is nothing to recheck.
        if (!Ui.Lifecycle.TryGetValue(orderId, out var action)) return;
        Run(async ct =>
        {
            // The order is marked busy directly, without Begin, so the recheck runs even while the
            // order has a pending entry.
            Update(s => s with { Busy = new HashSet<string>(s.Busy) { orderId } });
            try { await SettleAsync(orderId, PendingKind(action.Kind), ct); }
            finally { Update(s => s with { Busy = s.Busy.Where(b => b != orderId).ToHashSet() }); }
        });
    }

    public void DismissLifecycle(string orderId) => Update(s => s with { Lifecycle = Set(s.Lifecycle, orderId, null) });

    async Task SettleAsync(string orderId, Kind kind, CancellationToken ct)
    {
        CourierNotice? notice;
        try
        {
            // The order is read back and Landed decides whether the write took effect; if it did
            // not, the user is told it was not saved.
            notice = Landed(kind, await _api.OrderAsync(orderId, ct)) ? null : CourierNotice.ActionNotSaved;
        }
        catch (CourierApiException e) when (e.Status == 404)
        {
            // A 404 means the order is gone: for a release that counts as done, for the other
            // kinds it is reported as unavailable.
            notice = kind == Kind.Release ? null : CourierNotice.OrderUnavailable;
        }
        catch (Exception e) when (e is CourierApiException || Dropped(e))
        {
            // Other refusals or another dropped read leave the outcome unknown: the entry stays
            // and Sending is reset so a later recheck can try again, and the feed is not
            // refetched.
            Update(s => s with
            {
                Notice = CourierNotice.ActionVerifyUnknown,
                PendingActions = s.PendingActions.TryGetValue(orderId, out var p) ? Set(s.PendingActions, orderId, p with { Sending = false }) : s.PendingActions,
            });
            return;
        }
        Update(s => s with
        {
            Notice = notice ?? s.Notice,
            PendingActions = Set(s.PendingActions, orderId, null),
            Lifecycle = kind is Kind.Unavailable or Kind.ReturnToVenue ? Set(s.Lifecycle, orderId, null) : s.Lifecycle,
        });
        await RefreshAsync(ct);
    }

    bool Landed(Kind kind, CourierOrder o)
    {
        // The courier id from the feed wins; before any feed has loaded, the session's subject is
        // used.
        var me = Ui.MyId is { Length: > 0 } id ? id : _api.CourierId;
        return kind switch
        {
            Kind.Take => o.CourierId == me,
            Kind.PickedUp => o.PickedUpAtMs is not null,
            Kind.Deliver => o.Status == OrderStatus.Delivered,
            Kind.Release => o.CourierId != me,
            Kind.Unavailable => o.Attempt is not null,
            _ => o.Status == OrderStatus.Returning,
        };
    }

    /// <summary>
    /// Any kind other than Unavailable maps to ReturnToVenue.
    /// </summary>
    static Kind PendingKind(ActionKind kind) => kind == ActionKind.Unavailable ? Kind.Unavailable : Kind.ReturnToVenue;

    // ----------------------------------------------------------- shift and SOS

    public void GoOnline() => Shift(true);

    public void GoOffline() => Shift(false);

    void Shift(bool online) => Run(async ct =>
    {
        try
        {
            var now = await _api.ShiftAsync(online, ct);
            // The backend's answer, not the request, sets Online, and tracking starts only when
            // the shift is actually open.
            Update(s => s with { Online = now });
            if (now) EnsureTracking();
        }
        catch (Exception e) when (e is CourierApiException || Dropped(e))
        {
            // Refusals and dropped requests give the same notice; nothing is queued for a retry.
            Update(s => s with { Notice = online ? CourierNotice.ShiftNotOpened : CourierNotice.ShiftNotClosed });
        }
    });

    public void TriggerSos() => Sos(true);

    public void ClearSos() => Sos(false);

    void Sos(bool active) => Run(async ct =>
    {
        try
        {
            SosState? sos = null;
            if (active) sos = await _api.SetSosAsync(ct);
            else await _api.ClearSosAsync(ct);
            // Setting stores the returned SOS state; clearing stores null.
            Update(s => s with { Sos = sos });
        }
        catch (Exception e) when (e is CourierApiException || Dropped(e))
        {
            _log.Warn("courier", active ? "SOS not sent" : "SOS not cleared", e);
            Update(s => s with { Notice = CourierNotice.ActionNotSaved });
        }
    });

    // ----------------------------------------------------------- route

    public void ToggleRouteSelection(string orderId) => Update(s => s with
    {
        RouteSelection = s.RouteSelection.Contains(orderId) ? [.. s.RouteSelection.Where(id => id != orderId)] : [.. s.RouteSelection, orderId],
        Route = null,
        RouteError = null,
        RouteLoading = false,
    });

    /// <summary>A route over the selected orders (or, with none selected, my active ones) from my last position:
    /// the customer once picked up, the venue before.</summary>
    public void BuildRoute(bool optimize)
    {
        // One snapshot of the state is used for both the stops and the start position, so both
        // describe the same moment.
        var ui = Ui;
        var picked = OrderRules.RouteOrders(ui);
        var stops = picked
            .Select(o => (o.OrderId, Nav: OrderRules.NavOf(o)))
            .Where(s => s.Nav is not null)
            .Select(s => new RouteStopRef(s.OrderId, s.Nav!.Destination))
            .ToList();
        if (stops.Count == 0)
        {
            // "needs_stops" when no orders are picked, "no_coords" when orders are picked but none
            // has a destination to navigate to.
            Update(s => s with { Route = null, RouteError = picked.Count == 0 ? "needs_stops" : "no_coords" });
            return;
        }
        Update(s => s with { RouteLoading = true, RouteError = null });
        Run(async ct =>
        {
            RoutePlan? plan = null;
            try { plan = await _api.RouteAsync(new RouteRequest(stops, optimize, ui.LastLocation), ct); }
            catch (Exception e) when (e is CourierApiException || Dropped(e)) { _log.Warn("courier", "route not built", e); }
            // If RouteLoading was cleared meanwhile by a toggle or ClearRoute, the late result is
            // dropped; a failed request leaves error "failed".
            Update(s => !s.RouteLoading ? s : s with { RouteLoading = false, Route = plan, RouteError = plan is null ? "failed" : null });
        });
    }

    public void ClearRoute() => Update(s => s with { RouteSelection = [], Route = null, RouteError = null, RouteLoading = false });

    // ----------------------------------------------------------- tracking

    /// <summary>Starts the location source when sharing is on and it is not running yet.</summary>
    public void EnsureTracking()
    {
        // The compare-exchange from 0 to 1 lets only one caller start the source at a time;
        // sharing turned off skips tracking entirely.
        if (!_prefs.ShareLocation || Interlocked.CompareExchange(ref _tracking, 1, 0) != 0) return;
        Run(async ct =>
        {
            var result = LocationStartResult.Unavailable;
            // result stays Unavailable if StartAsync throws, so the finally block below reports
            // tracking as blocked.
            try { result = await _location.StartAsync(TrackingRequest, ct); }
            finally
            {
                // The flag is reset unless the start succeeded, so a later EnsureTracking can try
                // again after denial or failure.
                if (result != LocationStartResult.Started) Volatile.Write(ref _tracking, 0);
                Update(s => s with
                {
                    TrackingDenied = result == LocationStartResult.AccessDenied,
                    TrackingBlocked = result == LocationStartResult.Unavailable || _bus.Blocked,
                });
            }
        });
    }

    /// <summary>Keeps the fix; on shift with sharing on it is published to the backend.</summary>
    void OnFix(LocationFix fix)
    {
        // The position is always kept for routing, even off shift or with sharing off.
        var ui = Update(s => s with { LastLocation = fix.Position });
        if (!ui.Online || !_prefs.ShareLocation) return;
        var report = new LocationReport(fix.Position.Lat, fix.Position.Lng, fix.AccuracyM, fix.At.ToUnixTimeMilliseconds());
        Run(async ct =>
        {
            TrackPublishState? state = null;
            try { await _api.PublishLocationAsync(report, ct); }
            catch (CourierApiException e) when (e.Code == "off_shift") { return; }
            catch (Exception e) when (e is CourierApiException || Dropped(e)) { state = TrackPublishState.Failed; }
            // A success sets null, clearing an earlier failure; an unchanged state returns the
            // same object so Changed is not raised.
            Update(s => s.TrackPublish == state ? s : s with { TrackPublish = state });
        });
    }

    void OnBlocked(bool blocked) => Update(s => s with { TrackingBlocked = blocked });

    void OnPrefs()
    {
        // Turning sharing off stops the source only if the flag was 1, that is, only if it had
        // been started.
        if (_prefs.ShareLocation) EnsureTracking();
        else if (Interlocked.Exchange(ref _tracking, 0) == 1) Run(_ => _location.StopAsync());
    }

    /// <summary>
    /// Push data is not read; each signal triggers a non-forced refresh, which merges with any
    /// fetch in flight.
    /// </summary>
    void OnSignal(IReadOnlyDictionary<string, string> data) => Refresh(false);

    // ----------------------------------------------------------- notices and deep links

    public void ConsumeNotice() => Update(s => s.Notice is null ? s : s with { Notice = null });

    /// <summary>A <c>courier://order/{id}</c> link: remembered in <see cref="CourierUiState.DeepLinkOrderId"/>.</summary>
    public void OpenDeepLink(string uri)
    {
        if (Uri.TryCreate(uri, UriKind.Absolute, out var link) && link is { Scheme: "courier", Host: "order" }
            && Uri.UnescapeDataString(link.AbsolutePath.Trim('/')) is { Length: > 0 } id)
            Update(s => s with { DeepLinkOrderId = id });
    }

    /// <summary>Takes the remembered deep-linked order id, clearing it.</summary>
    public string? ConsumeDeepLink()
    {
        string? id = null;
        // Reading and clearing happen in one Update, so only one caller ever receives a given id.
        Update(s => (id = s.DeepLinkOrderId) is null ? s : s with { DeepLinkOrderId = null });
        return id;
    }

    /// <summary>The notice a backend refusal code names; <paramref name="other"/> for the rest.</summary>
    internal static CourierNotice NoticeOf(string code, CourierNotice other) => code switch
    {
        "taken_by_other" => CourierNotice.OrderTakenByOther,
        "unavailable" or "not_ready" => CourierNotice.OrderUnavailable,
        "stale" or "not_taken" or "not_picked_up" => CourierNotice.LcRejStale,
        "closed" => CourierNotice.LcRejClosed,
        "attempt_open" => CourierNotice.LcRejAttemptOpen,
        "no_open_attempt" => CourierNotice.LcRejNoOpenAttempt,
        "return_open" => CourierNotice.LcRejReturnOpen,
        "no_open_return" => CourierNotice.LcRejNoOpenReturn,
        "forbidden" => CourierNotice.LcRejForbidden,
        "no_session" => CourierNotice.LcRejNoSession,
        "pin_missing" => CourierNotice.PodPinMissing,
        "pin_wrong" => CourierNotice.PodPinWrong,
        "method_invalid" => CourierNotice.PaymentRejected,
        "orders_in_hand" => CourierNotice.ShiftNotClosed,
        _ => other,
    };

    // ----------------------------------------------------------- plumbing

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>A request that got no answer (not one cut short by <see cref="Dispose"/>).</summary>
    bool Dropped(Exception e) => e is HttpRequestException || e is TaskCanceledException && !_life.IsCancellationRequested;

    static IReadOnlyDictionary<string, T> Set<T>(IReadOnlyDictionary<string, T> map, string key, T? value) where T : class
    {
        // The input map is copied, never changed, so older state snapshots stay intact; a null
        // value removes the key.
        var copy = new Dictionary<string, T>(map);
        if (value is null) copy.Remove(key);
        else copy[key] = value;
        return copy;
    }

    /// <summary>
    /// The change runs under _gate and may run on any thread, so it must be quick; Changed fires
    /// after the lock is released.
    /// </summary>
    CourierUiState Update(Func<CourierUiState, CourierUiState> change)
    {
        CourierUiState before, after;
        lock (_gate)
        {
            before = _ui;
            after = change(before);
            Volatile.Write(ref _ui, after);
        }
        if (!ReferenceEquals(before, after)) Changed?.Invoke(after);
        return after;
    }

    /// <summary>
    /// Fire-and-forget on the thread pool: cancellation caused by Dispose is swallowed and any
    /// other failure is logged rather than left unobserved.
    /// </summary>
    void Run(Func<CancellationToken, Task> work) => _ = Task.Run(async () =>
    {
        try { await work(_life.Token); }
        catch (OperationCanceledException) when (_life.IsCancellationRequested) { }
        catch (Exception e) { _log.Warn("courier", "background work failed", e); }
    });

    public void Dispose()
    {
        // Cancelling first makes in-flight work see disposal instead of a dropped request, so no
        // pending entries are created while shutting down.
        _life.Cancel();
        _location.PositionChanged -= OnFix;
        _bus.BlockedChanged -= OnBlocked;
        _prefs.Changed -= OnPrefs;
        if (_push is not null) _push.Signal -= OnSignal;
        // The location source is stopped only if it had been started, and the stop is not awaited.
        if (Interlocked.Exchange(ref _tracking, 0) == 1) _ = _location.StopAsync();
    }
}
