/*
 * Registers the courier's installation with the push backend and turns incoming push data into
 * Windows toasts. PushInstallations keeps its state in a JSON file under the app data root, takes
 * identity from IdentityAsync and uses the WNS provider when one exists; its Signal is re-raised
 * here. WNS pushes enter an internal NotificationCenter whose Signal starts OnIncomingAsync, which
 * asks CourierPushNotification whether to show the push, composes the text and shows a toast. A
 * WNS channel change starts a forced sync, and _life cancels that background work on Dispose.
 */
using System.IO;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using PelneVex.Core;
using Garvora.Platform;
using Garvora.Platform.Notifications;
using Garvora.Sync;

namespace PelneVex.Platform;

/// <summary>
/// Push-канал курьера: регистрация установки на бэкенде и показ пришедших уведомлений о доставках
/// тостом. WNS подключается только в упакованной сборке; входящие также забираются опросом
/// <see cref="RefreshInboxAsync"/>.
/// </summary>
public sealed class CourierPushChannel : ICourierPush, IDisposable
{
    private readonly AuthServices _auth;
    private readonly ICoreLog _log;
    private readonly Func<bool> _foreground;
    private readonly WnsPushProvider? _wns;
    private readonly INotificationPresenter _presenter;
    private readonly NotificationCenter _ingress;
    /// <summary>
    /// Its token goes to background syncs and toast display; Dispose cancels it so that work stops.
    /// </summary>
    private readonly CancellationTokenSource _life = new();

    public CourierPushChannel(
        AuthServices auth, AppDataLayout layout, string version, Func<bool> foreground, ICoreLog log)
    {
        _auth = auth;
        _log = log;
        _foreground = foreground;
        var package = WindowsAppPaths.Package();

        // The API base and ID token are fetched through the session for each call, so they follow
        // the current brand and sign-in.
        var api = new PushApi(
            async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            ct => auth.Sessions.CurrentIdTokenAsync(ct));
        Installations = new PushInstallations(
            new JsonFilePushStateStore(Path.Combine(layout.Root, "push", "state.json")),
            api,
            _ => Task.FromResult<IReadOnlyList<IPushProvider>>(_wns is not null ? [_wns] : []),
            IdentityAsync,
            () => SyncRuntime.LoadInstallationId(layout),
            "courier", "PelneVex",
            version: version,
            log: log);
        Installations.Signal += data => Signal?.Invoke(data);

        // If the toast presenter cannot be created, a NullPresenter is used so construction still
        // succeeds; out-of-memory is not caught.
        try
        {
            _presenter = new WindowsToastPresenter(
                "PelneVex", "PelneVex", null, package, log);
            // Unpackaged builds register the courier protocol for the current user.
            if (!package.IsPackaged)
                ProtocolRegistration.EnsureForCurrentUser("courier", "PelneVex");
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            log.Warn("notify", "toast недоступен", ex);
            _presenter = new NullPresenter();
        }

        // Given a NullPresenter, the center never shows toasts itself; display is left to
        // OnIncomingAsync.
        _ingress = new NotificationCenter("courier", new NullPresenter(), log: log);
        // The task is discarded; OnIncomingAsync catches its own exceptions.
        _ingress.Signal += n => _ = OnIncomingAsync(n.Data);

        if (package.IsPackaged)
        {
            _wns = new WnsPushProvider(_ingress, package, log);
            // A new WNS channel forces re-registration, run in the background through
            // SyncSafeAsync.
            _wns.ChannelChanged += channel => _ = SyncSafeAsync(true);
        }
    }

    public PushInstallations Installations { get; }

    /// <summary>Данные пришедшего push, переданные установками.</summary>
    public event Action<IReadOnlyDictionary<string, string>>? Signal;

    /// <summary>Синхронизирует регистрацию установки и пишет результат в лог.</summary>
    public async Task SyncAsync(bool force = false, CancellationToken ct = default)
    {
        var result = await Installations.SyncAsync(force, ct).ConfigureAwait(false);
        _log.Info("push", $"регистрация: {result}");
    }

    /// <summary>Забирает входящие уведомления; без входа возвращает 0.</summary>
    public async Task<int> RefreshInboxAsync(CancellationToken ct = default)
    {
        if (!await _auth.Sessions.IsSignedInAsync(ct).ConfigureAwait(false)) return 0;
        // Returns the count of items the installations report for the refresh.
        return (await Installations.RefreshInboxAsync(5, ct).ConfigureAwait(false)).Count;
    }

    public Task SignOutAsync(Func<Task> clear, CancellationToken ct = default) =>
        Installations.SignOutAsync(clear, ct);

    public Task<bool> ShouldPresentAsync(IReadOnlyDictionary<string, string> data, CancellationToken ct = default) =>
        Installations.OnPushAsync(data, ct);

    private async Task OnIncomingAsync(IReadOnlyDictionary<string, string> data)
    {
        try
        {
            if (!await CourierPushNotification.ShouldShowAsync(this, data, _foreground(), _life.Token)
                    .ConfigureAwait(false))
                return;
            var content = CourierPushNotification.Compose(data);
            var orderId = content.OrderId;
            // Cancelled-order pushes show without sound; the composed title and body replace those
            // from the data.
            var notification = AppNotification.FromData(data, sound: content.Kind != CourierPushKind.Cancelled)
                with { Title = content.Title, Body = content.Body };
            // Заказ — точный tag: новый push о том же заказе заменит старый тост. Без заказа — ключ
            // свёртки самого уведомления.
            var groupKey = orderId is not null
                ? "courier-order-" + orderId
                : notification.CollapseKey;
            // Tag and group come from the same key, so a newer push with that key can replace the
            // earlier toast.
            _presenter.Show(ToastXml.Build("courier", notification),
                NotificationTag.For(groupKey), NotificationTag.GroupFor(groupKey));
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _log.Warn("notify", "уведомление о доставке не показано", ex);
        }
    }

    private async Task SyncSafeAsync(bool force)
    {
        // Failures other than cancellation are only logged so a fire-and-forget caller sees no
        // exception.
        try { await SyncAsync(force, _life.Token).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("push", "регистрация установки не удалась", ex);
        }
    }

    /// <summary>Идентичность курьера для установки: облако и домен бренда, владелец и субъект входа.</summary>
    private async Task<PushIdentity?> IdentityAsync(CancellationToken ct)
    {
        if (!await _auth.Sessions.IsSignedInAsync(ct).ConfigureAwait(false)) return null;
        var ownerId = await _auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        var subject = await _auth.Sessions.CurrentUserSubAsync(ct).ConfigureAwait(false);
        // A missing owner or subject yields no identity, the same as being signed out.
        if (string.IsNullOrEmpty(ownerId) || string.IsNullOrEmpty(subject)) return null;
        var brand = _auth.Sessions.Brand;
        return PushIdentity.Of(SyncRuntime.CloudOf(brand), brand.Domain, ownerId, subject);
    }

    public void Dispose()
    {
        // Cancel runs before disposing the WNS provider so in-flight background work sees
        // cancellation; the source itself is disposed last.
        _life.Cancel();
        _wns?.Dispose();
        _life.Dispose();
    }

    private sealed class NullPresenter : INotificationPresenter
    {
        public void Show(string toastXml, string tag, string group, DateTimeOffset? expiresAt) { }
        public void Remove(string tag, string group) { }
    }
}
