/*
 * Turns a push item's data dictionary into a kind, a title and a body, and decides whether it is
 * shown at all; both paths classify the item by its "kind" key, with anything unrecognised treated
 * as Other.
 */
using PelneVex.Strings;

namespace PelneVex.Core;

public enum CourierPushKind { New, Cancelled, Other }

public sealed record CourierPushContent(CourierPushKind Kind, string? OrderId, string Title, string Body);

/// <summary>The courier's push items: data keys "kind" ("new" | "cancelled"), "orderId", "orderNumber".</summary>
public static class CourierPushNotification
{
    static CourierPushKind KindOf(IReadOnlyDictionary<string, string> data) =>
        data.GetValueOrDefault("kind") switch
        {
            "new" => CourierPushKind.New,
            "cancelled" => CourierPushKind.Cancelled,
            _ => CourierPushKind.Other,
        };

    /// <summary>Only an item not shown before; a new order is not toasted over the open app, a cancellation always is.</summary>
    public static async Task<bool> ShouldShowAsync(ICourierPush push, IReadOnlyDictionary<string, string> data, bool foreground, CancellationToken ct)
    {
        // The channel's own check runs first, so even a cancellation is suppressed when the
        // channel refuses the item.
        if (!await push.ShouldPresentAsync(data, ct).ConfigureAwait(false)) return false;
        return KindOf(data) == CourierPushKind.Cancelled || !foreground;
    }

    public static CourierPushContent Compose(IReadOnlyDictionary<string, string> data)
    {
        var kind = KindOf(data);
        // An empty or absent number adds no prefix; orderNumber "42" gives "#42 · " before the
        // status text.
        string number = data.GetValueOrDefault("orderNumber") is { Length: > 0 } n ? "#" + n + " · " : "";
        string body = kind switch
        {
            CourierPushKind.New => number + CourierStrings.SectionReady,
            CourierPushKind.Cancelled => number + CourierStrings.StatusCancelled,
            _ => CourierStrings.NotifChannelDeliveriesDesc,
        };
        return new(kind, data.GetValueOrDefault("orderId") is { Length: > 0 } id ? id : null, CourierStrings.NotifChannelDeliveries, body);
    }
}
