namespace PelneVex.Core;

/// <summary>Carries the platform's word that location is switched off or unavailable to the tracking logic.</summary>
public sealed class CourierLocationBus
{
    public bool Blocked { get; private set; }

    public event Action<bool>? BlockedChanged;

    public void SetTrackingBlocked(bool blocked)
    {
        if (Blocked == blocked) return;
        Blocked = blocked;
        BlockedChanged?.Invoke(blocked);
    }
}
