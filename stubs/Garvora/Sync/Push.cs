// Stand-in for the maker's Garvora.Sync push part: the app installation registered with the backend
// (PUT/DELETE /push/installations/{id}) and its inbox polled (GET /push/inbox), state in a JSON file.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;

namespace Garvora.Sync;

/// <summary>A way pushes reach this device (e.g. WNS) and its current channel, if it has one.</summary>
public interface IPushProvider
{
    string Name { get; }

    string? Channel { get; }
}

/// <summary>Who the installation belongs to: the backend (cloud), the brand's domain, the owner and the signed-in subject.</summary>
public sealed record PushIdentity(string Cloud, string Domain, string OwnerId, string Subject)
{
    public static PushIdentity Of(string cloud, string domain, string ownerId, string subject) =>
        new(cloud, domain, ownerId, subject);
}

public sealed record PushInstallationRequest(
    string App, string Name, string Version, string Platform, string? Channel, string Domain, string OwnerId, string Subject);

public sealed record PushInboxItem(string Id, IReadOnlyDictionary<string, string> Data);

public enum PushSyncResult { Registered, Unchanged, SignedOut }

/// <summary>The last registration fingerprint and the inbox items already seen.</summary>
public sealed record PushState(string? Fingerprint, IReadOnlyList<string> Seen)
{
    public static PushState Empty { get; } = new(null, []);
}

public interface IPushStateStore
{
    PushState Load();

    void Save(PushState state);
}

public sealed class JsonFilePushStateStore(string path) : IPushStateStore
{
    public PushState Load()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<PushState>(File.ReadAllText(path), JsonSerializerOptions.Web) ?? PushState.Empty
                : PushState.Empty;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return PushState.Empty;
        }
    }

    public void Save(PushState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(state, JsonSerializerOptions.Web));
    }
}

public static class SyncRuntime
{
    static readonly Lock Gate = new();

    /// <summary>This installation's id: a GUID made on first use and kept under the app data folder.</summary>
    public static string LoadInstallationId(AppDataLayout layout)
    {
        var path = Path.Combine(layout.Root, "push", "installation-id");
        lock (Gate)
        {
            if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var id))
                return id.ToString("N");
            var fresh = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, fresh);
            return fresh;
        }
    }

    /// <summary>The backend the brand talks to (host and port).</summary>
    public static string CloudOf(Brand brand) => brand.ApiBase.Authority;
}

/// <summary>The backend's push calls, with the signed-in bearer token.</summary>
public sealed class PushApi(Func<CancellationToken, Task<Uri>> apiBase, Func<CancellationToken, Task<string?>> idToken)
{
    static readonly HttpClient Http = new();

    public async Task PutInstallationAsync(string installationId, PushInstallationRequest request, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Put, "push/installations/" + Uri.EscapeDataString(installationId),
            JsonContent.Create(request), ct);
    }

    public async Task DeleteInstallationAsync(string installationId, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Delete, "push/installations/" + Uri.EscapeDataString(installationId), null, ct);
    }

    public async Task<IReadOnlyList<PushInboxItem>> InboxAsync(string installationId, int max, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Get,
            $"push/inbox?installationId={Uri.EscapeDataString(installationId)}&max={max}", null, ct);
        return await response.Content.ReadFromJsonAsync<List<PushInboxItem>>(ct) ?? [];
    }

    async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent? content, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, new Uri(await apiBase(ct), path)) { Content = content };
        if (await idToken(ct) is { } token)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var response = await Http.SendAsync(request, ct);
        if (!response.IsSuccessStatusCode)
        {
            response.Dispose();
            throw new HttpRequestException($"{method} {path}: {(int)response.StatusCode}", null, response.StatusCode);
        }
        return response;
    }
}

/// <summary>Keeps this installation registered for the signed-in identity and hands on each push once.</summary>
public sealed class PushInstallations(
    IPushStateStore store,
    PushApi api,
    Func<CancellationToken, Task<IReadOnlyList<IPushProvider>>> providers,
    Func<CancellationToken, Task<PushIdentity?>> identity,
    Func<string> installationId,
    string app,
    string name,
    string version,
    ICoreLog log)
{
    const int SeenKept = 500;
    readonly Lazy<string> _installationId = new(installationId);
    readonly Lock _gate = new();

    /// <summary>The data of each new push or inbox item.</summary>
    public event Action<IReadOnlyDictionary<string, string>>? Signal;

    /// <summary>Registers the installation when the identity or channel changed since the last time, or when forced.</summary>
    public async Task<PushSyncResult> SyncAsync(bool force, CancellationToken ct)
    {
        if (await identity(ct) is not { } who) return PushSyncResult.SignedOut;
        var channel = (await providers(ct)).Select(p => p.Channel).FirstOrDefault(c => c is not null);
        var request = new PushInstallationRequest(app, name, version, PlatformName, channel, who.Domain, who.OwnerId, who.Subject);
        var fingerprint = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            _installationId.Value + "\n" + who.Cloud + "\n" + JsonSerializer.Serialize(request))));
        if (!force && store.Load().Fingerprint == fingerprint) return PushSyncResult.Unchanged;
        await api.PutInstallationAsync(_installationId.Value, request, ct);
        lock (_gate) store.Save(store.Load() with { Fingerprint = fingerprint });
        return PushSyncResult.Registered;
    }

    /// <summary>Polls the inbox; items not seen before are remembered, signalled and returned.</summary>
    public async Task<IReadOnlyList<PushInboxItem>> RefreshInboxAsync(int max, CancellationToken ct)
    {
        var items = await api.InboxAsync(_installationId.Value, max, ct);
        var fresh = items.Where(i => Remember(i.Id)).ToList();
        foreach (var item in fresh)
            Signal?.Invoke(item.Data.ContainsKey("id")
                ? item.Data
                : new Dictionary<string, string>(item.Data) { ["id"] = item.Id });
        return fresh;
    }

    /// <summary>True when the push (by its "id", if it has one) was not seen before; it is remembered and signalled.</summary>
    public Task<bool> OnPushAsync(IReadOnlyDictionary<string, string> data, CancellationToken ct)
    {
        var fresh = !data.TryGetValue("id", out var id) || Remember(id);
        if (fresh) Signal?.Invoke(data);
        return Task.FromResult(fresh);
    }

    /// <summary>Removes the installation from the backend (failures ignored), forgets the state, then clears the session.</summary>
    public async Task SignOutAsync(Func<Task> clear, CancellationToken ct)
    {
        try
        {
            await api.DeleteInstallationAsync(_installationId.Value, ct);
        }
        catch (Exception ex)
        {
            log.Warn("push", "installation not removed", ex);
        }
        lock (_gate) store.Save(PushState.Empty);
        await clear();
    }

    bool Remember(string id)
    {
        lock (_gate)
        {
            var state = store.Load();
            if (state.Seen.Contains(id)) return false;
            store.Save(state with { Seen = [.. state.Seen.TakeLast(SeenKept - 1), id] });
            return true;
        }
    }

    static string PlatformName =>
        OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux";
}
