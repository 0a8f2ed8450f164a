// Stand-in for the maker's Garvora.Delivery.Pod: the payment part of a proof of delivery — which
// method the courier chose, whether the collected amount was acknowledged, what the delivery emits.
using Garvora.Delivery.Models;

namespace Garvora.Delivery.Pod;

public static class PodPayment
{
    public sealed record State(string? SelectedMethod, bool Acknowledged);

    /// <summary>What the payment draft belongs to: a new order or a changed plan starts a new draft.</summary>
    public readonly record struct StateKey(string OrderId, CodCollection Plan);

    public static StateKey StateKeyOf(CourierOrder order, CodCollection plan) => new(order.OrderId, plan);

    public static State Acknowledge(State state, bool acknowledged) => state with { Acknowledged = acknowledged };

    /// <summary>A new method asks for a new acknowledgement.</summary>
    public static State SelectMethod(State state, string method) =>
        state.SelectedMethod == method ? state : new State(method, false);

    /// <summary>Money at the door needs a chosen method and its acknowledgement; nothing else blocks.</summary>
    public static bool CanConfirm(CodCollection plan, State state) =>
        plan is not CodCollection.Collect || (state.SelectedMethod is not null && state.Acknowledged);

    /// <summary>The method the delivery reports.</summary>
    public static string EmittedMethod(CodCollection plan, State state) => plan switch
    {
        CodCollection.Collect => state.SelectedMethod ?? "cash",
        CodCollection.AskCashier => "ask-cashier",
        CodCollection.Nothing { Paid: true } => "prepaid",
        _ => "none",
    };
}
