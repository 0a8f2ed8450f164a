/*
 * Builds the services of one signed-in session in dependency order: the log, preferences, location
 * bus and location source come first because the push channel and the controller take them.
 * Construction starts a forced feed fetch and a background push registration. Dispose tears down
 * the controller, the push channel and the location source, in that order.
 */
using System.IO;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Delivery.Windows.Map;
using PelneVex.Core;
using PelneVex.Platform;

namespace PelneVex;

/// <summary>Всё, что живёт от входа курьера до выхода: API, контроллер, настройки, местоположение, push, лог, карта.</summary>
public sealed class CourierHost : IDisposable
{
    public CourierHost(CourierWindow window, AuthServices auth)
    {
        // Every path below sits under this "PelneVex" app-data root, and Program reads ui.json
        // from the same root.
        Layout = AppDataLayout.For("PelneVex");
        Log = new FileCoreLog(Layout);
        Prefs = new CourierPrefs(Path.Combine(Layout.Root, "prefs.json"));
        Bus = new CourierLocationBus();
        Location = new CourierLocation(window.Dispatcher, Bus);
        // Вызывается и из фоновых потоков push.
        Push = new CourierPushChannel(auth, Layout, Program.Version,
            () => window.Dispatcher.Invoke(() => window.IsActive), Log);
        // The controller is built after Location, Bus and Push because it subscribes to their
        // events in its constructor.
        Controller = new CourierController(new CourierApi(auth), Prefs, Location, Bus, Push,
            Path.Combine(Layout.Root, "cache"), Log);
        Tiles = new MapTiles(Path.Combine(Layout.Root, "tiles"));
        // A forced refresh starts a feed fetch even if one is already counted as running.
        Controller.Refresh(true);
        // Fire-and-forget: SyncPushAsync catches its own failures and logs them, so a failed
        // registration never reaches the constructor's caller.
        _ = SyncPushAsync();
    }

    public AppDataLayout Layout { get; }
    public ICoreLog Log { get; }
    public CourierPrefs Prefs { get; }
    public CourierLocationBus Bus { get; }
    public CourierLocation Location { get; }
    public CourierPushChannel Push { get; }
    public CourierController Controller { get; }
    public MapTiles Tiles { get; }

    async Task SyncPushAsync()
    {
        try { await Push.SyncAsync(); }
        catch (Exception e) { Log.Warn("push", "регистрация установки: " + e.Message, e); }
    }

    public void Dispose()
    {
        // The controller goes first so it stops handling location and push events before those
        // sources are disposed.
        Controller.Dispose();
        Push.Dispose();
        Location.Dispose();
    }
}
