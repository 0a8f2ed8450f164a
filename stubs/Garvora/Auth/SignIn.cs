// Stand-in for the maker's Garvora.Auth sign-in screens logic (no UI): the flow behind the sign-in view
// and its backend over AuthServices.
using Garvora.UI.Localization;

namespace Garvora.Auth
{
    public interface ISignInBackend
    {
        /// <summary>Signs in; a refusal throws <see cref="AuthException"/>, an unreachable backend HttpRequestException.</summary>
        Task SignInAsync(string email, string password, CancellationToken ct = default);
    }

    public sealed class AuthServicesSignInBackend(AuthServices auth, string platform) : ISignInBackend
    {
        public string Platform { get; } = platform;

        public Task SignInAsync(string email, string password, CancellationToken ct = default) =>
            auth.Sessions.SignInStaffAsync(email, password, ct);
    }
}

namespace Garvora.Auth.Screens
{
    public sealed record SignInOptions(string Audience)
    {
        public static SignInOptions Staff { get; } = new("staff");
    }

    public sealed class SignInFlow(ISignInBackend backend, SignInOptions options)
    {
        public SignInOptions Options { get; } = options;

        public GarvoraLanguage? Language { get; set; }

        public string Email { get; set; } = "";

        public string Password { get; set; } = "";

        /// <summary>The code of the last failed try: the backend's refusal (e.g. "invalid_credentials") or "unreachable".</summary>
        public string? Error { get; private set; }

        public bool Busy { get; private set; }

        public event Action<SignInFlow>? Changed;

        public event Action<SignInFlow>? SignedIn;

        public async Task SubmitAsync()
        {
            if (Busy) return;
            Busy = true;
            Error = null;
            Changed?.Invoke(this);
            try
            {
                await backend.SignInAsync(Email.Trim(), Password);
            }
            catch (AuthException ex)
            {
                Error = ex.Code;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                Error = "unreachable";
            }
            finally
            {
                Busy = false;
            }
            Changed?.Invoke(this);
            if (Error is null) SignedIn?.Invoke(this);
        }
    }
}
