/*
 * Runs the HTTP backend in-process on a loopback port and signs a staff user in. It builds courier
 * controllers that share one set of preferences, a test-fed location source, a location bus and a
 * temporary directory for cache and logs. StartAsync starts the server before sign-in because the
 * Brand needs the bound Url, then waits for the first feed load to carry a timestamp. The handlers
 * DropAnswers and HoldAnswer sit between a controller's API client and the socket, so they can
 * lose or delay answers after the server has acted. ControllerWait turns the controller's Changed
 * event into an awaitable condition.
 */
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Delivery.Models;
using Garvora.Delivery.Tracking;
using Garvora.Sync;
using Microsoft.AspNetCore.Builder;
using Server;

namespace PelneVex.Core.Tests;

/// <summary>The Server stand-in on 127.0.0.1 with the tests' seed, and a courier's controller joined to it as CourierHost does.</summary>
sealed class Backend : IAsyncDisposable
{
    static readonly string Seed = Path.Combine(AppContext.BaseDirectory, "seed.test.json");
    /// <summary>
    /// Each Backend gets its own temp directory, so cache, prefs and logs of tests running side by
    /// side stay apart; DisposeAsync deletes it.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("pelnevex-tests-").FullName;
    /// <summary>
    /// Every controller handed out is kept here so DisposeAsync can dispose it, including the extra
    /// ones tests create through NewController.
    /// </summary>
    readonly List<CourierController> _controllers = [];
    WebApplication _app = null!;
    /// <summary>
    /// Set only when StartAsync gets drop: true, so the DropAnswers setter needs that flag.
    /// NewController gives this handler to any controller that brings none of its own.
    /// </summary>
    DropAnswers? _drop;

    Backend() => Prefs = new CourierPrefs(Path.Combine(_dir, "courier-prefs.json"));

    public string Url { get; private set; } = "";
    public AuthServices Auth { get; private set; } = null!;
    public CourierPrefs Prefs { get; }
    public FakeLocation Location { get; } = new();
    public CourierLocationBus Bus { get; } = new();
    public CourierController Controller { get; private set; } = null!;
    public string CacheFile => Path.Combine(_dir, "cache", "feed.json");

    /// <summary>Loses the backend's answers (after it acted on the request) while on.</summary>
    public bool DropAnswers { set => _drop!.Armed = value; }

    /// <summary>Starts the server, signs <paramref name="email"/> in and loads the controller's feed.</summary>
    public static async Task<Backend> StartAsync(string email = "me@test", bool drop = false, bool push = false)
    {
        var b = new Backend();
        // Port 0 lets the OS pick a free port; RunServerAsync reads the real address back into
        // Url, which SignInAsync needs for the Brand.
        await b.RunServerAsync("http://127.0.0.1:0");
        b.Auth = await b.SignInAsync(email);
        // Assigned before the controller is built so the primary controller's client goes through
        // the dropping handler.
        b._drop = drop ? new DropAnswers() : null;
        b.Controller = b.NewController(push ? new InboxPush(b.Auth) : null);
        b.Controller.Refresh(true);
        // Waiting for FeedAtMs means every test starts from a loaded feed rather than racing the
        // first refresh.
        await b.Controller.Until(s => s.FeedAtMs is not null);
        return b;
    }

    public async Task<AuthServices> SignInAsync(string email)
    {
        var auth = new AuthServices(new Brand(new Uri(Url), "courier"));
        await auth.Sessions.SignInStaffAsync(email, "pw");
        return auth;
    }

    public CourierController NewController(ICourierPush? push = null, HttpMessageHandler? handler = null)
    {
        // Falls back to the shared dropping handler; with neither, CourierApi is given no
        // HttpClient.
        handler ??= _drop;
        // All controllers share one cache directory, prefs, location source and bus, so a second
        // controller reads the cache an earlier one wrote.
        var controller = new CourierController(new CourierApi(Auth, handler is null ? null : new HttpClient(handler)), Prefs, Location, Bus, push,
            Path.Combine(_dir, "cache"), new FileCoreLog(new AppDataLayout(_dir)));
        _controllers.Add(controller);
        return controller;
    }

    /// <summary>A dispatcher call (e.g. "cooking/ready").</summary>
    public async Task DispatchAsync(string path)
    {
        using var http = new HttpClient();
        (await http.PostAsync(new Uri(new Uri(Url), "dispatch/orders/" + path), null)).EnsureSuccessStatusCode();
    }

    public async Task StopAsync() => await _app.DisposeAsync();

    /// <summary>The server back on the same address, from the seed again, and the courier signed in anew.</summary>
    public async Task RestartAsync(string email = "me@test")
    {
        // Reuses the old address so the existing AuthServices and controllers, whose Brand holds
        // that Url, reach the new process; the seed is loaded again, so earlier server-side
        // changes are gone.
        await RunServerAsync(Url);
        await Auth.Sessions.SignInStaffAsync(email, "pw");
    }

    async Task RunServerAsync(string url)
    {
        // The second argument is the seed file; raising the default log level to Warning keeps
        // request logging out of test output.
        _app = CourierBackend.Build(["--urls", url, "--Logging:LogLevel:Default=Warning"], Seed);
        await _app.StartAsync();
        // With port 0, Urls only holds the actual bound port once StartAsync has completed.
        Url = _app.Urls.First();
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var controller in _controllers) controller.Dispose();
        await _app.DisposeAsync();
        // An IOException from files still held is swallowed, so teardown never fails a test that
        // passed.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}

static class ControllerWait
{
    /// <summary>The first state the condition holds in with no write in flight.</summary>
    public static async Task<CourierUiState> Until(this CourierController controller, Func<CourierUiState, bool> done)
    {
        // Asynchronous continuations keep the awaiting test from resuming inline inside the
        // controller's Changed handler.
        var reached = new TaskCompletionSource<CourierUiState>(TaskCreationOptions.RunContinuationsAsynchronously);
        void On(CourierUiState s)
        {
            // A state counts only when no write is busy. TrySetResult ignores later matches once
            // the first has resolved the task.
            if (s.Busy.Count == 0 && done(s)) reached.TrySetResult(s);
        }
        controller.Changed += On;
        try
        {
            // Checks the current state first, since a condition already true would otherwise wait
            // for a change that may never come.
            On(controller.Ui);
            // Throws TimeoutException after 10 seconds, which fails the test instead of hanging
            // it.
            return await reached.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        finally
        {
            controller.Changed -= On;
        }
    }
}

/// <summary>Hands the request to the server, then loses the answer while armed.</summary>
sealed class DropAnswers() : DelegatingHandler(new SocketsHttpHandler())
{
    /// <summary>
    /// Volatile because the test thread flips it while requests complete on other threads.
    /// </summary>
    public volatile bool Armed;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The request reaches the server first, so its effect is applied even when the caller then
        // sees "answer lost" and cannot know the outcome.
        var response = await base.SendAsync(request, ct);
        if (!Armed) return response;
        response.Dispose();
        throw new HttpRequestException("answer lost");
    }
}

/// <summary>Holds back the first answer to <paramref name="path"/> until released.</summary>
sealed class HoldAnswer(string path) : DelegatingHandler(new SocketsHttpHandler())
{
    /// <summary>
    /// Becomes 1 on the first matching answer; Interlocked.Exchange makes only one request get held
    /// even when several arrive together.
    /// </summary>
    int _held;

    public TaskCompletionSource Held { get; } = new();
    public TaskCompletionSource Release { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var response = await base.SendAsync(request, ct);
        if (request.RequestUri!.AbsolutePath.EndsWith(path) && Interlocked.Exchange(ref _held, 1) == 0)
        {
            // Buffers the body before waiting, so the response is complete in memory when it is
            // released later.
            await response.Content.LoadIntoBufferAsync(ct);
            Held.SetResult();
            await Release.Task;
        }
        return response;
    }
}

/// <summary>Positions fed by the test.</summary>
sealed class FakeLocation : ILocationSource
{
    /// <summary>
    /// Tests set AccessDenied to check how a refused start is shown.
    /// </summary>
    public LocationStartResult Result { get; set; } = LocationStartResult.Started;
    /// <summary>
    /// Completes with the first request only; later starts leave it unchanged.
    /// </summary>
    public TaskCompletionSource<LocationRequest> Started { get; } = new();
    public TaskCompletionSource Stopped { get; } = new();

    public event Action<LocationFix>? PositionChanged;

    public Task<LocationStartResult> StartAsync(LocationRequest request, CancellationToken ct = default)
    {
        Started.TrySetResult(request);
        return Task.FromResult(Result);
    }

    public Task StopAsync()
    {
        Stopped.TrySetResult();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Raises PositionChanged with a fix at the given point stamped with the current UTC time; with
    /// no subscriber nothing happens.
    /// </summary>
    public void Fix(double lat, double lng) => PositionChanged?.Invoke(new(new LatLng(lat, lng), 8, null, null, DateTimeOffset.UtcNow));
}

/// <summary>The courier's inbox polled from the server, counting the items not seen before.</summary>
sealed class InboxPush(AuthServices auth) : ICourierPush
{
    /// <summary>
    /// Resolves the API base from the session's brand on each call and takes the ID token from the
    /// current session.
    /// </summary>
    readonly PushApi _api = new(async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase, auth.Sessions.CurrentIdTokenAsync);
    /// <summary>
    /// Ids already counted; HashSet.Add returns false for them, so RefreshInboxAsync counts only
    /// new items. For example, three items with one already seen give 2.
    /// </summary>
    readonly HashSet<string> _seen = [];

    /// <summary>
    /// Subscriptions are ignored, so changes reach the controller only through RefreshInboxAsync.
    /// </summary>
    public event Action<IReadOnlyDictionary<string, string>>? Signal { add { } remove { } }

    public PushInstallations Installations => throw new NotSupportedException();

    public async Task<int> RefreshInboxAsync(CancellationToken ct = default) =>
        (await _api.InboxAsync("tests", 20, ct)).Count(item => _seen.Add(item.Id));

    public Task SyncAsync(bool force = false, CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>
    /// Sign-out does nothing here beyond running the given clear step.
    /// </summary>
    public Task SignOutAsync(Func<Task> clear, CancellationToken ct = default) => clear();

    public Task<bool> ShouldPresentAsync(IReadOnlyDictionary<string, string> data, CancellationToken ct = default) => Task.FromResult(true);

    public void Dispose() { }
}
