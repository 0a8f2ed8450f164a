namespace PelneVex.Core;

public enum CourierOverlay { None, Flow, Proof }

/// <summary>Which order and proof screen cover the home tabs. The proof screen stays while it hands the delivery off.</summary>
public sealed class CourierScreenNav
{
    public string? SelectedOrderId { get; private set; }
    public string? PodOrderId { get; private set; }
    /// <summary>A delivery is being handed off: the proof screen may not close.</summary>
    public bool PodBusy { get; private set; }

    public void OpenOrder(string orderId)
    {
        SelectedOrderId = orderId;
        PodOrderId = null;
    }

    public void CloseOrder()
    {
        if (PodBusy) return;
        SelectedOrderId = null;
        PodOrderId = null;
    }

    public void OpenPod(string orderId)
    {
        SelectedOrderId ??= orderId;
        PodOrderId = orderId;
    }

    public bool ClosePod()
    {
        if (PodBusy || PodOrderId is null) return false;
        PodOrderId = null;
        return true;
    }

    public void BeginPod() => PodBusy = true;

    /// <summary>A completed delivery closes the proof and the order.</summary>
    public void EndPod(bool completed)
    {
        PodBusy = false;
        if (!completed) return;
        PodOrderId = null;
        SelectedOrderId = null;
    }

    /// <summary>Closes the open order once it left the feed or closed, and says why, once.</summary>
    public CourierNotice? Sync(CourierUiState ui, long nowMs)
    {
        if (PodBusy || !FeedKnown(ui) || (SelectedOrderId ?? PodOrderId) is not { } id || ui.Orders.Any(o => o.OrderId == id && OrderRules.IsOpen(o)))
            return null;
        SelectedOrderId = null;
        PodOrderId = null;
        return ui.History.Any(o => o.OrderId == id) ? CourierNotice.OrderHandedOver : CourierNotice.OrderUnavailable;
    }

    /// <summary>Opens the deep-linked order once the feed is known; returns its id when it is not in the feed.</summary>
    public string? PresentDeepLink(CourierController controller) => PresentDeepLink(controller.Ui, controller.ConsumeDeepLink);

    internal string? PresentDeepLink(CourierUiState ui, Func<string?> consume)
    {
        if (ui.DeepLinkOrderId is null || PodBusy || !FeedKnown(ui) || consume() is not { } id) return null;
        if (ui.Orders.All(o => o.OrderId != id)) return id;
        OpenOrder(id);
        return null;
    }

    public CourierOverlay Overlay(CourierUiState ui, long nowMs) =>
        PodOrderId is { } pod && ui.OrderById(pod) is { Status: Garvora.Delivery.Models.OrderStatus.PickedUp } ? CourierOverlay.Proof
        : SelectedOrderId is not null ? CourierOverlay.Flow
        : CourierOverlay.None;

    public void Reset()
    {
        SelectedOrderId = null;
        PodOrderId = null;
        PodBusy = false;
    }

    // Before the first feed an order that is not listed may still come.
    static bool FeedKnown(CourierUiState ui) => ui.FeedAtMs is not null || ui.Snapshot;
}
