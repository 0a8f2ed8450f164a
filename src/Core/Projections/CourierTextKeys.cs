/*
 * Translates view enums, reason codes and lifecycle phases into string-table keys, leaving the
 * lookup to the screens. Each method is a pure switch, and unlisted or unknown values fall through
 * to a catch-all key instead of failing, so a new enum member without its own arm quietly gets
 * that fallback.
 */
using Garvora.Delivery.Lifecycle;
using Garvora.Delivery.Models;
using K = PelneVex.Strings.CourierStrings.Keys;
using LifecycleAction = Garvora.Delivery.Lifecycle.CourierLifecycle.LifecycleAction;

namespace PelneVex.Core;

/// <summary>Maps state to the string-table keys the screens look up.</summary>
public static class CourierTextKeys
{
    /// <summary>
    /// LcRejGeneric has no arm of its own and is reached through the default; PodPinWrong reuses
    /// the QR invalid-PIN key.
    /// </summary>
    public static string Notice(CourierNotice notice) => notice switch
    {
        CourierNotice.OrderTakenByOther => K.OrderTakenByOther,
        CourierNotice.OrderUnavailable => K.OrderUnavailable,
        CourierNotice.OrderHandedOver => K.OrderHandedOver,
        CourierNotice.ActionNotSaved => K.ActionNotSaved,
        CourierNotice.ActionVerifyUnknown => K.ActionVerifyUnknown,
        CourierNotice.PaymentRejected => K.PaymentRejected,
        CourierNotice.ActionPendingBlocked => K.ActionPendingBlocked,
        CourierNotice.LcRejStale => K.LcRejStale,
        CourierNotice.LcRejClosed => K.LcRejClosed,
        CourierNotice.LcRejAttemptOpen => K.LcRejAttemptOpen,
        CourierNotice.LcRejNoOpenAttempt => K.LcRejNoOpenAttempt,
        CourierNotice.LcRejReturnOpen => K.LcRejReturnOpen,
        CourierNotice.LcRejNoOpenReturn => K.LcRejNoOpenReturn,
        CourierNotice.LcRejForbidden => K.LcRejForbidden,
        CourierNotice.LcRejNoSession => K.LcRejNoSession,
        CourierNotice.ShiftNotOpened => K.ShiftNotOpened,
        CourierNotice.ShiftNotClosed => K.ShiftNotClosed,
        CourierNotice.PodPinMissing => K.PodPinMissingNotice,
        CourierNotice.PodPinWrong => K.QrInvalidPin,
        CourierNotice.LoadError => K.LoadError,
        _ => K.LcRejGeneric,
    };

    /// <summary>A deep-linked order that is not in the feed.</summary>
    public static string DeepLinkUnavailable(string orderId) => K.OrderUnavailable;

    /// <summary>
    /// An entry whose payment the backend has not confirmed gets its own title; every other pending
    /// write shares one.
    /// </summary>
    public static string PendingTitle(CourierPending.Entry entry) =>
        entry.PaymentUnchecked ? K.PendingActionPaymentUnchecked : K.PendingActionTitle;

    /// <summary>
    /// Offline always carries the unavailable hint; any other alert shows as stale, and when
    /// hintIncomplete is set (the socket is connected) the hint says the list may be incomplete
    /// instead.
    /// </summary>
    public static (string TitleKey, string? HintKey) Alert(FeedAlert alert, bool hintIncomplete) => alert switch
    {
        FeedAlert.Offline => (K.FeedUnavailable, K.FeedUnavailableHint),
        _ => (K.FeedStale, hintIncomplete ? K.FeedIncomplete : K.FeedStaleHint),
    };

    /// <summary>
    /// Closed, and any unlisted kind, uses the cancelled-status key as its heading.
    /// </summary>
    public static string Section(CourierSectionKind kind) => kind switch
    {
        CourierSectionKind.Mine => K.SectionMyActive,
        CourierSectionKind.Ready => K.SectionReady,
        CourierSectionKind.Preparing => K.SectionPreparing,
        _ => K.StatusCancelled,
    };

    /// <summary>
    /// Only NoOrders gets the empty-active title; Stale reuses the feed-unavailable title, and
    /// EmptyHint below follows the same split.
    /// </summary>
    public static string EmptyTitle(CourierEmptyKind kind) => kind == CourierEmptyKind.NoOrders ? K.EmptyActive : K.FeedUnavailable;

    public static string EmptyHint(CourierEmptyKind kind) => kind == CourierEmptyKind.NoOrders ? K.EmptyActiveHint : K.FeedUnavailableHint;

    /// <summary>
    /// Any urgency other than Late reads as at risk.
    /// </summary>
    public static string Urgency(DeliveryUrgency urgency) => urgency == DeliveryUrgency.Late ? K.UrgencyLate : K.UrgencyRisk;

    /// <summary>
    /// Ready maps to the "new" label; Returned, Cancelled and any other status share the cancelled
    /// key.
    /// </summary>
    public static string Status(OrderStatus status) => status switch
    {
        OrderStatus.Preparing => K.StatusInProgress,
        OrderStatus.Ready => K.StatusNew,
        OrderStatus.Taken => K.StatusAwaitingPickup,
        OrderStatus.PickedUp => K.StatusDelivering,
        OrderStatus.Returning => K.StatusReturning,
        OrderStatus.Delivered => K.StatusDelivered,
        _ => K.StatusCancelled,
    };

    /// <summary>
    /// A null line yields null, so the card shows no lifecycle text.
    /// </summary>
    public static string? LifecycleLine(CourierLifecycleLine? line) => line switch
    {
        CourierLifecycleLine.BackoffWait => K.LcCustomerUnavailable,
        CourierLifecycleLine.WaitOver => K.LcWaitOver,
        CourierLifecycleLine.Returning => K.LcReturning,
        CourierLifecycleLine.ReturningCancelled => K.LcReturningCancelled,
        CourierLifecycleLine.Offline => K.ActionVerifyUnknown,
        _ => null,
    };

    /// <summary>
    /// Failed, and any phase not listed, is explained by its rejection code through
    /// CourierController.NoticeOf, with LcRejGeneric supplied as the default.
    /// </summary>
    public static string LifecycleState(LifecycleAction action) => action.Phase switch
    {
        CourierLifecycle.ActionPhase.Pending => K.LcStatePending,
        CourierLifecycle.ActionPhase.Unconfirmed => K.LcStateUnconfirmed,
        CourierLifecycle.ActionPhase.Overdue => K.LcStateUnknown,
        _ => Notice(CourierController.NoticeOf(action.Rejection ?? "", CourierNotice.LcRejGeneric)),
    };

    /// <summary>
    /// "other" and any unknown code share one key.
    /// </summary>
    public static string Reason(string code) => code switch
    {
        "no-answer" => K.LcReasonNoAnswer,
        "wrong-address" => K.LcReasonWrongAddress,
        "refused" => K.LcReasonRefused,
        "access-denied" => K.LcReasonAccessDenied,
        "courier-issue" => K.LcReasonCourierIssue,
        _ => K.LcReasonOther,
    };

    public static string Payment(CourierPaymentBadge badge) => badge switch
    {
        CourierPaymentBadge.Paid => K.PaidLabel,
        CourierPaymentBadge.Pending => K.PendingLabel,
        CourierPaymentBadge.CardOnDelivery => K.PayCardOnDelivery,
        CourierPaymentBadge.PaidCash => K.PayPaidCash,
        _ => K.PayCash,
    };

    /// <summary>
    /// Only cash and card-on-delivery name a collection method; null or any other method shows
    /// none.
    /// </summary>
    public static string? PodMethod(string? selectedMethod) => selectedMethod switch
    {
        "cash" => K.CollectCash,
        "card-on-delivery" => K.CollectCard,
        _ => null,
    };

    public static string TrackPublish(TrackPublishState state) =>
        state == TrackPublishState.Unsupported ? K.TrackPublishUnsupported : K.TrackPublishFailed;

    /// <summary>The route build failure: "needs_stops", "no_coords" or any other ("failed").</summary>
    public static string RouteError(string error) => error switch
    {
        "needs_stops" => K.RouteNeedsStops,
        "no_coords" => K.NoCoords,
        _ => K.RouteError,
    };
}
