// Stand-in for the maker's Garvora.Auth: staff sign-in against the delivery backend (the Server
// stand-in), the session kept in memory. The backend is found through the setting PELNEVEX_API.
using System.Net;
using System.Net.Http.Json;

namespace Garvora.Auth;

/// <summary>The brand the app signs in to: its backend and its domain.</summary>
public sealed record Brand(Uri ApiBase, string Domain);

public sealed record StaffSession(string IdToken, string OwnerId, string Subject, string Name);

public sealed class AuthException(string code) : Exception(code)
{
    public string Code { get; } = code;
}

public sealed class AuthServices
{
    public AuthServices(Brand brand, HttpClient? http = null) => Sessions = new SessionService(brand, http ?? new HttpClient());

    /// <summary>The brand from PELNEVEX_API, by default the backend on this machine.</summary>
    public static AuthServices FromEnvironment() =>
        new(new Brand(new Uri(Environment.GetEnvironmentVariable("PELNEVEX_API") is { Length: > 0 } api ? api : "http://127.0.0.1:5080/"), "courier"));

    public SessionService Sessions { get; }
}

public sealed class SessionService(Brand brand, HttpClient http)
{
    StaffSession? _session;

    public Brand Brand { get; } = brand;

    public event Action? Changed;

    public Task<Brand> BrandAsync(CancellationToken ct = default) => Task.FromResult(Brand);

    public Task<bool> IsSignedInAsync(CancellationToken ct = default) => Task.FromResult(_session is not null);

    public Task<string?> CurrentIdTokenAsync(CancellationToken ct = default) => Task.FromResult(_session?.IdToken);

    public Task<string?> CurrentOwnerIdAsync(CancellationToken ct = default) => Task.FromResult(_session?.OwnerId);

    public Task<string?> CurrentUserSubAsync(CancellationToken ct = default) => Task.FromResult(_session?.Subject);

    public StaffSession? Current => _session;

    /// <summary>Signs a staff member in; a refusal throws <see cref="AuthException"/> ("invalid_credentials").</summary>
    public async Task<StaffSession> SignInStaffAsync(string email, string password, CancellationToken ct = default)
    {
        using var response = await http.PostAsJsonAsync(new Uri(Brand.ApiBase, "auth/sign-in"), new { email, password }, ct);
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            throw new AuthException("invalid_credentials");
        response.EnsureSuccessStatusCode();
        _session = await response.Content.ReadFromJsonAsync<StaffSession>(ct) ?? throw new AuthException("invalid_response");
        Changed?.Invoke();
        return _session;
    }

    public Task SignOutAsync(CancellationToken ct = default)
    {
        _session = null;
        Changed?.Invoke();
        return Task.CompletedTask;
    }
}
