/*
 * A thin JSON client for the courier backend. Every call goes through Send, which asks the auth
 * sessions for the brand's API base and the current id token on each request, so a changed session
 * or brand takes effect on the next call. Refusals become CourierApiException carrying the
 * backend's error code, or a synthetic "http_<status>" code when the body has none. Calls that get
 * no answer surface the HttpClient's own exceptions.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Garvora.Auth;
using Garvora.Delivery.Models;

namespace PelneVex.Core;

/// <summary>A call the backend answered with a refusal: its status and <see cref="ApiError"/> code.</summary>
public sealed class CourierApiException(int status, string code) : Exception(code)
{
    /// <summary>
    /// The HTTP status code, such as 404; CourierController's recheck logic treats 404 as "order
    /// gone".
    /// </summary>
    public int Status { get; } = status;
    public string Code { get; } = code;
}

/// <summary>
/// The courier's HTTP client to the backend: base address and bearer token from the signed-in session.
/// A refusal throws <see cref="CourierApiException"/>; a request that got no answer throws
/// <see cref="HttpRequestException"/> or <see cref="TaskCanceledException"/> (timeout).
/// </summary>
public sealed class CourierApi(AuthServices auth, HttpClient? http = null)
{
    /// <summary>
    /// Shared by every instance that is not given a client; the 20-second timeout surfaces as
    /// TaskCanceledException.
    /// </summary>
    static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// Web defaults: camelCase names and case-insensitive property matching, for both request
    /// bodies and responses.
    /// </summary>
    static readonly JsonSerializerOptions Json = JsonSerializerOptions.Web;
    readonly HttpClient _http = http ?? Shared;

    /// <summary>The signed-in courier, as the session knows it.</summary>
    public string? CourierId => auth.Sessions.Current?.Subject;

    public Task<CourierFeed> FeedAsync(CancellationToken ct = default) => Send<CourierFeed>(HttpMethod.Get, "courier/feed", null, ct);

    public Task<CourierOrder> OrderAsync(string id, CancellationToken ct = default) => Send<CourierOrder>(HttpMethod.Get, Order(id), null, ct);

    public Task<CourierOrder> TakeAsync(string id, CancellationToken ct = default) => Send<CourierOrder>(HttpMethod.Post, Order(id, "/take"), null, ct);

    public Task<CourierOrder> PickedUpAsync(string id, CancellationToken ct = default) =>
        Send<CourierOrder>(HttpMethod.Post, Order(id, "/picked-up"), null, ct);

    public Task<CourierOrder> DeliverAsync(string id, DeliveryProof proof, CancellationToken ct = default) =>
        Send<CourierOrder>(HttpMethod.Post, Order(id, "/deliver"), proof, ct);

    public Task<CourierOrder> ReleaseAsync(string id, CancellationToken ct = default) =>
        Send<CourierOrder>(HttpMethod.Post, Order(id, "/release"), null, ct);

    public Task<CourierOrder> UnavailableAsync(string id, LifecycleReport report, CancellationToken ct = default) =>
        Send<CourierOrder>(HttpMethod.Post, Order(id, "/unavailable"), report, ct);

    public Task<CourierOrder> ReturnToVenueAsync(string id, LifecycleReport report, CancellationToken ct = default) =>
        Send<CourierOrder>(HttpMethod.Post, Order(id, "/return-to-venue"), report, ct);

    /// <summary>Opens or closes the shift; returns whether the courier is now online.</summary>
    public async Task<bool> ShiftAsync(bool online, CancellationToken ct = default) =>
        (await Send<ShiftRequest>(HttpMethod.Put, "courier/shift", new ShiftRequest(online), ct)).Online;

    public Task<SosState> SetSosAsync(CancellationToken ct = default) => Send<SosState>(HttpMethod.Put, "courier/sos", null, ct);

    /// <summary>
    /// Send&lt;object&gt; deserializes any body into an object that is discarded; only success or
    /// refusal matters.
    /// </summary>
    public Task ClearSosAsync(CancellationToken ct = default) => Send<object>(HttpMethod.Delete, "courier/sos", null, ct);

    public Task PublishLocationAsync(LocationReport report, CancellationToken ct = default) =>
        Send<object>(HttpMethod.Post, "courier/location", report, ct);

    public Task<RoutePlan> RouteAsync(RouteRequest request, CancellationToken ct = default) =>
        Send<RoutePlan>(HttpMethod.Post, "courier/route", request, ct);

    /// <summary>
    /// The id is escaped so it stays one path segment: id "a/b" with "/take" gives
    /// "courier/orders/a%2Fb/take".
    /// </summary>
    static string Order(string id, string action = "") => "courier/orders/" + Uri.EscapeDataString(id) + action;

    async Task<T> Send<T>(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        var brand = await auth.Sessions.BrandAsync(ct).ConfigureAwait(false);
        // The relative path is resolved against the brand's ApiBase by standard Uri rules, so the
        // base keeps its own path only when it ends in '/'.
        using var request = new HttpRequestMessage(method, new Uri(brand.ApiBase, path));
        if (body is not null)
            request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        // Without a token the request goes out unauthenticated, and the backend's refusal comes
        // back as a CourierApiException.
        if (await auth.Sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false) is { } token)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            ApiError? error = null;
            // An error body that is not JSON, or not in ApiError shape, is ignored so the status
            // alone still produces an exception.
            try { error = await response.Content.ReadFromJsonAsync<ApiError>(Json, ct).ConfigureAwait(false); }
            catch (Exception e) when (e is JsonException or NotSupportedException) { }
            // Code falls back to the status: a 503 with an HTML body becomes code "http_503".
            throw new CourierApiException((int)response.StatusCode, error?.Code ?? "http_" + (int)response.StatusCode);
        }
        // 204 No Content yields default: null for the reference types used here, and callers of
        // Send<object> ignore it.
        return response.StatusCode == HttpStatusCode.NoContent
            ? default!
            : (await response.Content.ReadFromJsonAsync<T>(Json, ct).ConfigureAwait(false))!;
    }
}
