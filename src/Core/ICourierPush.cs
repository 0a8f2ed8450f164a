/*
 * Declares what the courier logic uses of the push channel: incoming data signals, the
 * installations and their sync, inbox refresh, sign-out around a caller-supplied clear step, and a
 * per-item presentation check.
 */
using Garvora.Sync;

namespace PelneVex.Core;

/// <summary>What the courier logic uses of the push channel.</summary>
public interface ICourierPush : IDisposable
{
    event Action<IReadOnlyDictionary<string, string>>? Signal;

    PushInstallations Installations { get; }

    Task SyncAsync(bool force = false, CancellationToken ct = default);

    Task<int> RefreshInboxAsync(CancellationToken ct = default);

    Task SignOutAsync(Func<Task> clear, CancellationToken ct = default);

    Task<bool> ShouldPresentAsync(IReadOnlyDictionary<string, string> data, CancellationToken ct = default);
}
