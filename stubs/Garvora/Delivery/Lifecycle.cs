// Stand-in for the maker's Garvora.Delivery.Lifecycle: the phase of a courier's lifecycle report
// (customer unavailable, return to venue) between sending it and the backend's verdict.
namespace Garvora.Delivery.Lifecycle;

public static class CourierLifecycle
{
    /// <summary>How long a sent report may stay unanswered before it counts as overdue.</summary>
    public const long OverdueAfterMs = 2 * 60_000;

    public enum ActionPhase { Pending, Unconfirmed, Overdue, Failed }

    public enum ActionKind { Unavailable, ReturnToVenue }

    /// <summary>A report in flight or refused; <see cref="Rejection"/> is the backend's code when it failed.</summary>
    public sealed record LifecycleAction(string OrderId, ActionKind Kind, ActionPhase Phase, long SentAtMs, string? Rejection = null);

    /// <summary>The phase as shown at <paramref name="nowMs"/>: an unanswered report turns overdue.</summary>
    public static LifecycleAction At(LifecycleAction action, long nowMs) =>
        action.Phase is ActionPhase.Pending or ActionPhase.Unconfirmed && nowMs - action.SentAtMs >= OverdueAfterMs
            ? action with { Phase = ActionPhase.Overdue }
            : action;
}
