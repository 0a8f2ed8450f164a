/*
 * Exposes named strings as static members that all read one shared GarvoraStringTable, built from
 * this class's own assembly. Plain texts are read-only properties that pass their key to Table.Get
 * on every read. Texts that take values are methods that hand their arguments to Table.Format as
 * named pairs or to Table.FormatPositional by position. The nested Keys class and the AllKeys
 * array repeat the same key strings for callers that need the key rather than its text. A module
 * initializer registers Table with GarvoraStrings when the module loads, before any other code in
 * the module runs.
 */
namespace PelneVex.Strings;

using System.Reflection;

/// <summary>Curated string accessors bound to this project's resources.</summary>
public static class CourierStrings
{
    /// <summary>
    /// The one table that every accessor here reads. It is created in the type initializer from the
    /// assembly containing this class, with a second argument that spells out this class's full
    /// name and a third identifier; what those arguments select is decided inside
    /// GarvoraStringTable. The name is a plain literal, so renaming the namespace or class does not
    /// update it. If the constructor throws, the runtime raises TypeInitializationException on
    /// first use of CourierStrings, and every later access to its members fails the same way,
    /// including the registration at the end.
    /// </summary>
    public static readonly Garvora.UI.Localization.GarvoraStringTable Table = new Garvora.UI.Localization.GarvoraStringTable(typeof(CourierStrings).Assembly, "PelneVex.Strings.CourierStrings", "courier");

    /// <summary>
    /// Holds the keys in the same order as the accessors below and the Keys constants. It is a
    /// separate literal array rather than something built from Keys or by reflection, so adding,
    /// renaming or removing a key means editing this array, the accessor and the constant by hand;
    /// nothing here checks that the three agree. Being a static field initializer placed after
    /// Table, it is filled in the same type initializer, so touching AllKeys also constructs Table.
    /// </summary>
    public static readonly string[] AllKeys = new string[] { "AppTitle", "SignIn", "SignOut", "Email", "Password", "InvalidCredentials", "SignInWithQr", "Refresh", "Retry", "LoadError", "ActionNotSaved", "ActionVerifyUnknown", "ActionSuperseded", "PaymentRejected", "PaymentUnchecked", "ActionPendingBlocked", "PendingActionTitle", "PendingActionPaymentUnchecked", "CheckOrderState", "Cancel", "Confirm", "Close", "Live", "Offline", "GoOnline", "GoOffline", "OnShift", "OffShift", "SharingLocation", "LocationPermNeeded", "GrantLocation", "TrackingOffHint", "TabOrders", "TabMap", "TabEarnings", "TabSettings", "SosConfirmTitle", "SosConfirmBody", "SosSend", "SosActiveBanner", "SosClearAction", "SosClearTitle", "SosClearBody", "SosClearConfirm", "SectionMyActive", "SectionReady", "SectionPreparing", "SectionDeliveredToday", "EmptyActive", "EmptyActiveHint", "FeedStale", "FeedStaleHint", "FeedPartial", "FeedIncomplete", "FeedUnavailable", "FeedUnavailableHint", "HistoryPartial", "TakeNeedsFreshData", "OrderUnavailable", "OrderTakenByOther", "OrderHandedOver", "YcSnapshotTitle", "YcSnapshotBody", "YcSnapshotDataAt", "YcSnapshotNever", "StatusNew", "StatusInProgress", "StatusAwaitingPickup", "UrgencyRisk", "UrgencyLate", "StatusDelivering", "StatusDelivered", "CourierLabel", "Me", "TakenAt", "DeliveredAt", "NoCoords", "Total", "CollectOnDelivery", "ScheduledFor", "PayCash", "PayCardOnDelivery", "PayOnline", "PayPaidCard", "PayPaidCash", "PayPaid", "PaidLabel", "PendingLabel", "Take", "Navigate", "Call", "Whatsapp", "AddToRoute", "ReturnOrder", "OpenDetails", "DeliveryFlowTitle", "NavToRestaurant", "ConfirmPickup", "NavToCustomer", "CompleteDelivery", "StepPickup", "StepDeliver", "PodTitle", "TakePhoto", "RetakePhoto", "PodCameraFailed", "PodPhotoFailed", "PodCameraRetry", "RecipientName", "LeftAtDoor", "EnterPin", "PaymentCollected", "CollectCash", "CollectCard", "AlreadyPaid", "NoPaymentDue", "ConfirmDelivery", "TrackPublishFailed", "TrackPublishUnsupported", "AskCashier", "PodCollectAck", "PodNoPhoto", "PodPinOptional", "Uploading", "RouteTitle", "BuildRoute", "OptimizeRoute", "ClearRoute", "RouteSummary", "RouteStraightLine", "RouteOpenNav", "RouteStops", "RouteError", "RouteNeedsStops", "MyLocation", "Restaurant", "MapLoadError", "EarningsTitle", "TodayDeliveries", "TodayTips", "TodayDistance", "CashToSettle", "History", "NoHistory", "SettingsTitle", "Language", "NavApp", "ShareLocation", "DeviceSection", "DeviceAutostart", "DeviceAutostartHint", "DeviceWifiKeepAlive", "DeviceWifiKeepAliveHint", "DeviceBackgroundMode", "DeviceBackgroundModeHint", "Version", "QrSignInTitle", "QrCameraPermNeeded", "QrGrantPermission", "QrEnterManually", "QrUseScanner", "QrEnterCodeTitle", "QrCodeLabel", "QrPinLabel", "QrAlignHint", "QrPinRequired", "QrInvalidPin", "QrExpired", "QrNotFound", "QrNotConnected", "StatusReturning", "StatusCancelled", "LcCustomerUnavailable", "LcReturnToVenue", "LcWaitUntil", "LcWaitOver", "LcCallVenue", "LcContactDispatcher", "LcReturning", "LcReturningCancelled", "LcNavigateVenue", "LcVenueNoCoords", "LcModalReturnHint", "LcReasonLabel", "LcNoteLabel", "LcSubmit", "LcCancel", "LcReasonNoAnswer", "LcReasonWrongAddress", "LcReasonRefused", "LcReasonAccessDenied", "LcReasonOther", "LcReasonCourierIssue", "LcStatePending", "LcStateUnconfirmed", "LcStateUnknown", "LcRecheck", "LcDismiss", "LcRejStale", "LcRejClosed", "LcRejAttemptOpen", "LcRejNoOpenAttempt", "LcRejReturnOpen", "LcRejNoOpenReturn", "LcRejGeneric", "LcRejForbidden", "LcRejNoSession", "LcDialogStale", "NotifChannelDeliveries", "NotifChannelDeliveriesDesc", "ShiftCloseTitle", "ShiftCloseBody", "ShiftCloseConfirm", "ShiftKeepOpen", "ShiftNotOpened", "ShiftNotClosed", "PodPinRequiredLabel", "PodPinRequiredHint", "PodPinAttemptsLeft", "PodPinBlocked", "PodPinWrongNotice", "PodPinMissingNotice", "PodPhotoRequiredLabel", "PodPhotoRequiredNotice", "PodPhotoQueuedNotice", "PodFromFile", "PodOpenCameraSettings", "PodNoCamera", "PodNoCameraAccess", "PodCameraUnavailable", "PodFileError", "PodFileDialogTitle", "PodFileFilterName" };

    /// <summary>
    /// Expression-bodied, so nothing is stored here: each read calls Table.Get again and returns
    /// whatever it yields at that moment. A caller that keeps the returned string will not see a
    /// later change in what Table.Get returns for the key. Every parameterless accessor below
    /// follows this same pattern.
    /// </summary>
    public static string AppTitle => Table.Get("AppTitle");

    /// <summary>
    /// The key is a string literal written out separately from the property name rather than
    /// produced with nameof. A refactoring rename of the property therefore leaves the key, and the
    /// text it reads, unchanged, while editing only the literal changes which entry is read.
    /// </summary>
    public static string SignIn => Table.Get("SignIn");

    public static string SignOut => Table.Get("SignOut");

    public static string Email => Table.Get("Email");

    public static string Password => Table.Get("Password");

    public static string InvalidCredentials => Table.Get("InvalidCredentials");

    public static string SignInWithQr => Table.Get("SignInWithQr");

    public static string Refresh => Table.Get("Refresh");

    public static string Retry => Table.Get("Retry");

    public static string LoadError => Table.Get("LoadError");

    /// <summary>
    /// These accessors are plain lookups with no arguments, so any order number, amount or time
    /// that belongs next to such a message has to be supplied and placed by the caller.
    /// </summary>
    public static string ActionNotSaved => Table.Get("ActionNotSaved");

    public static string ActionVerifyUnknown => Table.Get("ActionVerifyUnknown");

    public static string ActionSuperseded => Table.Get("ActionSuperseded");

    public static string PaymentRejected => Table.Get("PaymentRejected");

    public static string PaymentUnchecked => Table.Get("PaymentUnchecked");

    public static string ActionPendingBlocked => Table.Get("ActionPendingBlocked");

    public static string PendingActionTitle => Table.Get("PendingActionTitle");

    public static string PendingActionPaymentUnchecked => Table.Get("PendingActionPaymentUnchecked");

    public static string CheckOrderState => Table.Get("CheckOrderState");

    /// <summary>
    /// Cancel is its own key and is separate from LcCancel further down, so the two texts can
    /// differ and editing one entry leaves the other as it is.
    /// </summary>
    public static string Cancel => Table.Get("Cancel");

    public static string Confirm => Table.Get("Confirm");

    public static string Close => Table.Get("Close");

    public static string Live => Table.Get("Live");

    public static string Offline => Table.Get("Offline");

    public static string GoOnline => Table.Get("GoOnline");

    public static string GoOffline => Table.Get("GoOffline");

    public static string OnShift => Table.Get("OnShift");

    public static string OffShift => Table.Get("OffShift");

    public static string SharingLocation => Table.Get("SharingLocation");

    public static string LocationPermNeeded => Table.Get("LocationPermNeeded");

    public static string GrantLocation => Table.Get("GrantLocation");

    public static string TrackingOffHint => Table.Get("TrackingOffHint");

    public static string TabOrders => Table.Get("TabOrders");

    public static string TabMap => Table.Get("TabMap");

    public static string TabEarnings => Table.Get("TabEarnings");

    public static string TabSettings => Table.Get("TabSettings");

    public static string SosConfirmTitle => Table.Get("SosConfirmTitle");

    public static string SosConfirmBody => Table.Get("SosConfirmBody");

    public static string SosSend => Table.Get("SosSend");

    public static string SosActiveBanner => Table.Get("SosActiveBanner");

    public static string SosClearAction => Table.Get("SosClearAction");

    public static string SosClearTitle => Table.Get("SosClearTitle");

    public static string SosClearBody => Table.Get("SosClearBody");

    public static string SosClearConfirm => Table.Get("SosClearConfirm");

    public static string SectionMyActive => Table.Get("SectionMyActive");

    public static string SectionReady => Table.Get("SectionReady");

    public static string SectionPreparing => Table.Get("SectionPreparing");

    public static string SectionDeliveredToday => Table.Get("SectionDeliveredToday");

    public static string EmptyActive => Table.Get("EmptyActive");

    public static string EmptyActiveHint => Table.Get("EmptyActiveHint");

    /// <summary>
    /// FeedStale, FeedPartial, FeedIncomplete and FeedUnavailable are distinct keys with no shared
    /// fallback. Picking one of them for a given feed state is done by callers, not here.
    /// </summary>
    public static string FeedStale => Table.Get("FeedStale");

    public static string FeedStaleHint => Table.Get("FeedStaleHint");

    public static string FeedPartial => Table.Get("FeedPartial");

    public static string FeedIncomplete => Table.Get("FeedIncomplete");

    public static string FeedUnavailable => Table.Get("FeedUnavailable");

    public static string FeedUnavailableHint => Table.Get("FeedUnavailableHint");

    public static string HistoryPartial => Table.Get("HistoryPartial");

    public static string TakeNeedsFreshData => Table.Get("TakeNeedsFreshData");

    public static string OrderUnavailable => Table.Get("OrderUnavailable");

    public static string OrderTakenByOther => Table.Get("OrderTakenByOther");

    public static string OrderHandedOver => Table.Get("OrderHandedOver");

    public static string YcSnapshotTitle => Table.Get("YcSnapshotTitle");

    public static string YcSnapshotBody => Table.Get("YcSnapshotBody");

    /// <summary>
    /// A method rather than a property because its text takes one value. The argument goes to
    /// FormatPositional positionally with no name attached, so it fills whatever the stored text
    /// treats as its first positional slot. The object parameter accepts any type, so a value type
    /// such as an int or DateTime is boxed on the way in, and how it is rendered is decided inside
    /// FormatPositional. No null check happens here; the argument is passed on unchanged.
    /// </summary>
    public static string YcSnapshotDataAt(object arg1) => Table.FormatPositional("YcSnapshotDataAt", arg1);

    /// <summary>
    /// YcSnapshotNever is separate from YcSnapshotDataAt and takes no argument. The choice between
    /// the two is made by the caller.
    /// </summary>
    public static string YcSnapshotNever => Table.Get("YcSnapshotNever");

    public static string StatusNew => Table.Get("StatusNew");

    public static string StatusInProgress => Table.Get("StatusInProgress");

    public static string StatusAwaitingPickup => Table.Get("StatusAwaitingPickup");

    public static string UrgencyRisk => Table.Get("UrgencyRisk");

    public static string UrgencyLate => Table.Get("UrgencyLate");

    public static string StatusDelivering => Table.Get("StatusDelivering");

    public static string StatusDelivered => Table.Get("StatusDelivered");

    public static string CourierLabel => Table.Get("CourierLabel");

    public static string Me => Table.Get("Me");

    public static string TakenAt => Table.Get("TakenAt");

    public static string DeliveredAt => Table.Get("DeliveredAt");

    public static string NoCoords => Table.Get("NoCoords");

    public static string Total => Table.Get("Total");

    public static string CollectOnDelivery => Table.Get("CollectOnDelivery");

    public static string ScheduledFor => Table.Get("ScheduledFor");

    public static string PayCash => Table.Get("PayCash");

    public static string PayCardOnDelivery => Table.Get("PayCardOnDelivery");

    public static string PayOnline => Table.Get("PayOnline");

    public static string PayPaidCard => Table.Get("PayPaidCard");

    public static string PayPaidCash => Table.Get("PayPaidCash");

    public static string PayPaid => Table.Get("PayPaid");

    /// <summary>
    /// PaidLabel, PayPaid, PayPaidCard and PayPaidCash are four distinct keys, so each can have its
    /// own wording. Which one is shown for a given payment is decided by callers.
    /// </summary>
    public static string PaidLabel => Table.Get("PaidLabel");

    public static string PendingLabel => Table.Get("PendingLabel");

    /// <summary>
    /// Take and TakeNeedsFreshData are independent entries. Reading one does not read or check the
    /// other.
    /// </summary>
    public static string Take => Table.Get("Take");

    public static string Navigate => Table.Get("Navigate");

    public static string Call => Table.Get("Call");

    public static string Whatsapp => Table.Get("Whatsapp");

    public static string AddToRoute => Table.Get("AddToRoute");

    public static string ReturnOrder => Table.Get("ReturnOrder");

    public static string OpenDetails => Table.Get("OpenDetails");

    public static string DeliveryFlowTitle => Table.Get("DeliveryFlowTitle");

    public static string NavToRestaurant => Table.Get("NavToRestaurant");

    public static string ConfirmPickup => Table.Get("ConfirmPickup");

    public static string NavToCustomer => Table.Get("NavToCustomer");

    public static string CompleteDelivery => Table.Get("CompleteDelivery");

    public static string StepPickup => Table.Get("StepPickup");

    public static string StepDeliver => Table.Get("StepDeliver");

    public static string PodTitle => Table.Get("PodTitle");

    public static string TakePhoto => Table.Get("TakePhoto");

    public static string RetakePhoto => Table.Get("RetakePhoto");

    public static string PodCameraFailed => Table.Get("PodCameraFailed");

    public static string PodPhotoFailed => Table.Get("PodPhotoFailed");

    public static string PodCameraRetry => Table.Get("PodCameraRetry");

    public static string RecipientName => Table.Get("RecipientName");

    public static string LeftAtDoor => Table.Get("LeftAtDoor");

    public static string EnterPin => Table.Get("EnterPin");

    public static string PaymentCollected => Table.Get("PaymentCollected");

    public static string CollectCash => Table.Get("CollectCash");

    public static string CollectCard => Table.Get("CollectCard");

    public static string AlreadyPaid => Table.Get("AlreadyPaid");

    public static string NoPaymentDue => Table.Get("NoPaymentDue");

    public static string ConfirmDelivery => Table.Get("ConfirmDelivery");

    /// <summary>
    /// TrackPublishFailed and TrackPublishUnsupported are plain texts. Nothing here records or
    /// tests which condition happened.
    /// </summary>
    public static string TrackPublishFailed => Table.Get("TrackPublishFailed");

    public static string TrackPublishUnsupported => Table.Get("TrackPublishUnsupported");

    public static string AskCashier => Table.Get("AskCashier");

    public static string PodCollectAck => Table.Get("PodCollectAck");

    public static string PodNoPhoto => Table.Get("PodNoPhoto");

    public static string PodPinOptional => Table.Get("PodPinOptional");

    public static string Uploading => Table.Get("Uploading");

    public static string RouteTitle => Table.Get("RouteTitle");

    public static string BuildRoute => Table.Get("BuildRoute");

    public static string OptimizeRoute => Table.Get("OptimizeRoute");

    public static string ClearRoute => Table.Get("ClearRoute");

    /// <summary>
    /// The two values are passed to Table.Format as named pairs, so RouteSummary(12.5, 30) becomes
    /// Format("RouteSummary", ("km", 12.5), ("min", 30)), with both numbers boxed into object.
    /// Binding is by these names rather than by position, so swapping the arguments at a call site
    /// silently swaps the values. Changing either name literal here without changing the stored
    /// text alters what gets filled in.
    /// </summary>
    public static string RouteSummary(object km, object min) => Table.Format("RouteSummary", ("km", km), ("min", min));

    /// <summary>
    /// RouteStraightLine, RouteError and RouteNeedsStops are parameterless. Any distances or stop
    /// counts that go with them must be shown separately by the caller.
    /// </summary>
    public static string RouteStraightLine => Table.Get("RouteStraightLine");

    public static string RouteOpenNav => Table.Get("RouteOpenNav");

    public static string RouteStops => Table.Get("RouteStops");

    public static string RouteError => Table.Get("RouteError");

    public static string RouteNeedsStops => Table.Get("RouteNeedsStops");

    public static string MyLocation => Table.Get("MyLocation");

    public static string Restaurant => Table.Get("Restaurant");

    public static string MapLoadError => Table.Get("MapLoadError");

    public static string EarningsTitle => Table.Get("EarningsTitle");

    public static string TodayDeliveries => Table.Get("TodayDeliveries");

    public static string TodayTips => Table.Get("TodayTips");

    public static string TodayDistance => Table.Get("TodayDistance");

    public static string CashToSettle => Table.Get("CashToSettle");

    public static string History => Table.Get("History");

    public static string NoHistory => Table.Get("NoHistory");

    public static string SettingsTitle => Table.Get("SettingsTitle");

    public static string Language => Table.Get("Language");

    public static string NavApp => Table.Get("NavApp");

    public static string ShareLocation => Table.Get("ShareLocation");

    public static string DeviceSection => Table.Get("DeviceSection");

    public static string DeviceAutostart => Table.Get("DeviceAutostart");

    public static string DeviceAutostartHint => Table.Get("DeviceAutostartHint");

    public static string DeviceWifiKeepAlive => Table.Get("DeviceWifiKeepAlive");

    public static string DeviceWifiKeepAliveHint => Table.Get("DeviceWifiKeepAliveHint");

    public static string DeviceBackgroundMode => Table.Get("DeviceBackgroundMode");

    public static string DeviceBackgroundModeHint => Table.Get("DeviceBackgroundModeHint");

    /// <summary>
    /// Version returns only the text stored under its key. Nothing here reads the assembly's
    /// version, so any version number has to come from the caller or from the stored text itself.
    /// </summary>
    public static string Version => Table.Get("Version");

    public static string QrSignInTitle => Table.Get("QrSignInTitle");

    public static string QrCameraPermNeeded => Table.Get("QrCameraPermNeeded");

    public static string QrGrantPermission => Table.Get("QrGrantPermission");

    public static string QrEnterManually => Table.Get("QrEnterManually");

    public static string QrUseScanner => Table.Get("QrUseScanner");

    public static string QrEnterCodeTitle => Table.Get("QrEnterCodeTitle");

    public static string QrCodeLabel => Table.Get("QrCodeLabel");

    public static string QrPinLabel => Table.Get("QrPinLabel");

    public static string QrAlignHint => Table.Get("QrAlignHint");

    public static string QrPinRequired => Table.Get("QrPinRequired");

    public static string QrInvalidPin => Table.Get("QrInvalidPin");

    public static string QrExpired => Table.Get("QrExpired");

    public static string QrNotFound => Table.Get("QrNotFound");

    /// <summary>
    /// Like YcSnapshotDataAt, this passes its single argument positionally through
    /// FormatPositional, unlike the named-pair methods. Converting it to a named pair would require
    /// changing both this call and the stored text together.
    /// </summary>
    public static string QrNotConnected(object arg1) => Table.FormatPositional("QrNotConnected", arg1);

    /// <summary>
    /// StatusReturning and StatusCancelled sit apart from the other Status keys. Position in this
    /// list carries no meaning beyond matching the order of AllKeys and Keys.
    /// </summary>
    public static string StatusReturning => Table.Get("StatusReturning");

    public static string StatusCancelled => Table.Get("StatusCancelled");

    public static string LcCustomerUnavailable => Table.Get("LcCustomerUnavailable");

    public static string LcReturnToVenue => Table.Get("LcReturnToVenue");

    /// <summary>
    /// The value goes to Format under the name "time", so LcWaitUntil(t) becomes
    /// Format("LcWaitUntil", ("time", t)). Whatever type t has is boxed and handed on, and its
    /// formatting is left to Format.
    /// </summary>
    public static string LcWaitUntil(object time) => Table.Format("LcWaitUntil", ("time", time));

    public static string LcWaitOver => Table.Get("LcWaitOver");

    public static string LcCallVenue => Table.Get("LcCallVenue");

    public static string LcContactDispatcher => Table.Get("LcContactDispatcher");

    public static string LcReturning => Table.Get("LcReturning");

    public static string LcReturningCancelled => Table.Get("LcReturningCancelled");

    public static string LcNavigateVenue => Table.Get("LcNavigateVenue");

    public static string LcVenueNoCoords => Table.Get("LcVenueNoCoords");

    public static string LcModalReturnHint => Table.Get("LcModalReturnHint");

    public static string LcReasonLabel => Table.Get("LcReasonLabel");

    public static string LcNoteLabel => Table.Get("LcNoteLabel");

    public static string LcSubmit => Table.Get("LcSubmit");

    /// <summary>
    /// LcCancel is distinct from the general Cancel key above, so it can be worded differently
    /// without affecting other places that show Cancel.
    /// </summary>
    public static string LcCancel => Table.Get("LcCancel");

    /// <summary>
    /// The LcReason accessors return labels only. Mapping a chosen label back to a reason value
    /// that is sent or stored is done outside this class.
    /// </summary>
    public static string LcReasonNoAnswer => Table.Get("LcReasonNoAnswer");

    public static string LcReasonWrongAddress => Table.Get("LcReasonWrongAddress");

    public static string LcReasonRefused => Table.Get("LcReasonRefused");

    public static string LcReasonAccessDenied => Table.Get("LcReasonAccessDenied");

    public static string LcReasonOther => Table.Get("LcReasonOther");

    public static string LcReasonCourierIssue => Table.Get("LcReasonCourierIssue");

    public static string LcStatePending => Table.Get("LcStatePending");

    public static string LcStateUnconfirmed => Table.Get("LcStateUnconfirmed");

    public static string LcStateUnknown => Table.Get("LcStateUnknown");

    public static string LcRecheck => Table.Get("LcRecheck");

    public static string LcDismiss => Table.Get("LcDismiss");

    /// <summary>
    /// The LcRej keys are plain texts with no arguments. Which rejection maps to which key, and
    /// what is shown when none fits, is decided by callers.
    /// </summary>
    public static string LcRejStale => Table.Get("LcRejStale");

    public static string LcRejClosed => Table.Get("LcRejClosed");

    public static string LcRejAttemptOpen => Table.Get("LcRejAttemptOpen");

    public static string LcRejNoOpenAttempt => Table.Get("LcRejNoOpenAttempt");

    public static string LcRejReturnOpen => Table.Get("LcRejReturnOpen");

    public static string LcRejNoOpenReturn => Table.Get("LcRejNoOpenReturn");

    public static string LcRejGeneric => Table.Get("LcRejGeneric");

    public static string LcRejForbidden => Table.Get("LcRejForbidden");

    public static string LcRejNoSession => Table.Get("LcRejNoSession");

    public static string LcDialogStale => Table.Get("LcDialogStale");

    public static string NotifChannelDeliveries => Table.Get("NotifChannelDeliveries");

    public static string NotifChannelDeliveriesDesc => Table.Get("NotifChannelDeliveriesDesc");

    public static string ShiftCloseTitle => Table.Get("ShiftCloseTitle");

    public static string ShiftCloseBody => Table.Get("ShiftCloseBody");

    public static string ShiftCloseConfirm => Table.Get("ShiftCloseConfirm");

    public static string ShiftKeepOpen => Table.Get("ShiftKeepOpen");

    public static string ShiftNotOpened => Table.Get("ShiftNotOpened");

    public static string ShiftNotClosed => Table.Get("ShiftNotClosed");

    public static string PodPinRequiredLabel => Table.Get("PodPinRequiredLabel");

    public static string PodPinRequiredHint => Table.Get("PodPinRequiredHint");

    /// <summary>
    /// The count is passed to Format under the name "n", so PodPinAttemptsLeft(3) becomes
    /// Format("PodPinAttemptsLeft", ("n", 3)) with 3 boxed as an int. Any wording that varies with
    /// the number, such as singular versus plural, is up to Format and the stored text.
    /// </summary>
    public static string PodPinAttemptsLeft(object n) => Table.Format("PodPinAttemptsLeft", ("n", n));

    public static string PodPinBlocked => Table.Get("PodPinBlocked");

    /// <summary>
    /// This also names its value "n" but uses its own key, so its text and PodPinAttemptsLeft's
    /// text are edited independently even though they share the argument name.
    /// </summary>
    public static string PodPinWrongNotice(object n) => Table.Format("PodPinWrongNotice", ("n", n));

    public static string PodPinMissingNotice => Table.Get("PodPinMissingNotice");

    public static string PodPhotoRequiredLabel => Table.Get("PodPhotoRequiredLabel");

    public static string PodPhotoRequiredNotice => Table.Get("PodPhotoRequiredNotice");

    /// <summary>
    /// PodPhotoQueuedNotice and PodPhotoRequiredNotice are plain texts. Nothing here tracks whether
    /// a photo is queued or required.
    /// </summary>
    public static string PodPhotoQueuedNotice => Table.Get("PodPhotoQueuedNotice");

    public static string PodFromFile => Table.Get("PodFromFile");

    public static string PodOpenCameraSettings => Table.Get("PodOpenCameraSettings");

    public static string PodNoCamera => Table.Get("PodNoCamera");

    public static string PodNoCameraAccess => Table.Get("PodNoCameraAccess");

    public static string PodCameraUnavailable => Table.Get("PodCameraUnavailable");

    public static string PodFileError => Table.Get("PodFileError");

    public static string PodFileDialogTitle => Table.Get("PodFileDialogTitle");

    /// <summary>
    /// This is the last accessor. A new key belongs here, at the matching position in AllKeys and
    /// in Keys, to keep the three listings aligned.
    /// </summary>
    public static string PodFileFilterName => Table.Get("PodFileFilterName");

    /// <summary>
    /// Compile-time constants holding the same strings the accessors pass to Table, for code that
    /// needs the key itself. Because they are const, each value is copied into any referencing
    /// assembly at compile time, so changing a value requires recompiling those callers. Reading a
    /// constant does not run CourierStrings' type initializer, so Keys can be used without Table
    /// being constructed.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// Each constant's value is the same as its own name and the same as the literal its
        /// matching accessor passes to Table. That lets Keys.X stand in for the key that accessor X
        /// reads.
        /// </summary>
        public const string AppTitle = "AppTitle";

        public const string SignIn = "SignIn";

        public const string SignOut = "SignOut";

        public const string Email = "Email";

        public const string Password = "Password";

        public const string InvalidCredentials = "InvalidCredentials";

        public const string SignInWithQr = "SignInWithQr";

        public const string Refresh = "Refresh";

        public const string Retry = "Retry";

        public const string LoadError = "LoadError";

        public const string ActionNotSaved = "ActionNotSaved";

        public const string ActionVerifyUnknown = "ActionVerifyUnknown";

        public const string ActionSuperseded = "ActionSuperseded";

        public const string PaymentRejected = "PaymentRejected";

        public const string PaymentUnchecked = "PaymentUnchecked";

        public const string ActionPendingBlocked = "ActionPendingBlocked";

        public const string PendingActionTitle = "PendingActionTitle";

        public const string PendingActionPaymentUnchecked = "PendingActionPaymentUnchecked";

        public const string CheckOrderState = "CheckOrderState";

        public const string Cancel = "Cancel";

        public const string Confirm = "Confirm";

        public const string Close = "Close";

        public const string Live = "Live";

        public const string Offline = "Offline";

        public const string GoOnline = "GoOnline";

        public const string GoOffline = "GoOffline";

        public const string OnShift = "OnShift";

        public const string OffShift = "OffShift";

        public const string SharingLocation = "SharingLocation";

        public const string LocationPermNeeded = "LocationPermNeeded";

        public const string GrantLocation = "GrantLocation";

        public const string TrackingOffHint = "TrackingOffHint";

        public const string TabOrders = "TabOrders";

        public const string TabMap = "TabMap";

        public const string TabEarnings = "TabEarnings";

        public const string TabSettings = "TabSettings";

        public const string SosConfirmTitle = "SosConfirmTitle";

        public const string SosConfirmBody = "SosConfirmBody";

        public const string SosSend = "SosSend";

        public const string SosActiveBanner = "SosActiveBanner";

        public const string SosClearAction = "SosClearAction";

        public const string SosClearTitle = "SosClearTitle";

        public const string SosClearBody = "SosClearBody";

        public const string SosClearConfirm = "SosClearConfirm";

        public const string SectionMyActive = "SectionMyActive";

        public const string SectionReady = "SectionReady";

        public const string SectionPreparing = "SectionPreparing";

        public const string SectionDeliveredToday = "SectionDeliveredToday";

        public const string EmptyActive = "EmptyActive";

        public const string EmptyActiveHint = "EmptyActiveHint";

        public const string FeedStale = "FeedStale";

        public const string FeedStaleHint = "FeedStaleHint";

        public const string FeedPartial = "FeedPartial";

        public const string FeedIncomplete = "FeedIncomplete";

        public const string FeedUnavailable = "FeedUnavailable";

        public const string FeedUnavailableHint = "FeedUnavailableHint";

        public const string HistoryPartial = "HistoryPartial";

        public const string TakeNeedsFreshData = "TakeNeedsFreshData";

        public const string OrderUnavailable = "OrderUnavailable";

        public const string OrderTakenByOther = "OrderTakenByOther";

        public const string OrderHandedOver = "OrderHandedOver";

        public const string YcSnapshotTitle = "YcSnapshotTitle";

        public const string YcSnapshotBody = "YcSnapshotBody";

        /// <summary>
        /// YcSnapshotDataAt and the other keys whose accessors are methods (RouteSummary,
        /// QrNotConnected, LcWaitUntil, PodPinAttemptsLeft, PodPinWrongNotice) sit among the plain
        /// keys with nothing marking that their texts take values. Code that uses the key directly
        /// has to know which formatting call and which argument names or positions the matching
        /// accessor uses.
        /// </summary>
        public const string YcSnapshotDataAt = "YcSnapshotDataAt";

        public const string YcSnapshotNever = "YcSnapshotNever";

        public const string StatusNew = "StatusNew";

        public const string StatusInProgress = "StatusInProgress";

        public const string StatusAwaitingPickup = "StatusAwaitingPickup";

        public const string UrgencyRisk = "UrgencyRisk";

        public const string UrgencyLate = "UrgencyLate";

        public const string StatusDelivering = "StatusDelivering";

        public const string StatusDelivered = "StatusDelivered";

        public const string CourierLabel = "CourierLabel";

        public const string Me = "Me";

        public const string TakenAt = "TakenAt";

        public const string DeliveredAt = "DeliveredAt";

        public const string NoCoords = "NoCoords";

        public const string Total = "Total";

        public const string CollectOnDelivery = "CollectOnDelivery";

        public const string ScheduledFor = "ScheduledFor";

        public const string PayCash = "PayCash";

        public const string PayCardOnDelivery = "PayCardOnDelivery";

        public const string PayOnline = "PayOnline";

        public const string PayPaidCard = "PayPaidCard";

        public const string PayPaidCash = "PayPaidCash";

        public const string PayPaid = "PayPaid";

        public const string PaidLabel = "PaidLabel";

        public const string PendingLabel = "PendingLabel";

        public const string Take = "Take";

        public const string Navigate = "Navigate";

        public const string Call = "Call";

        public const string Whatsapp = "Whatsapp";

        public const string AddToRoute = "AddToRoute";

        public const string ReturnOrder = "ReturnOrder";

        public const string OpenDetails = "OpenDetails";

        public const string DeliveryFlowTitle = "DeliveryFlowTitle";

        public const string NavToRestaurant = "NavToRestaurant";

        public const string ConfirmPickup = "ConfirmPickup";

        public const string NavToCustomer = "NavToCustomer";

        public const string CompleteDelivery = "CompleteDelivery";

        public const string StepPickup = "StepPickup";

        public const string StepDeliver = "StepDeliver";

        public const string PodTitle = "PodTitle";

        public const string TakePhoto = "TakePhoto";

        public const string RetakePhoto = "RetakePhoto";

        public const string PodCameraFailed = "PodCameraFailed";

        public const string PodPhotoFailed = "PodPhotoFailed";

        public const string PodCameraRetry = "PodCameraRetry";

        public const string RecipientName = "RecipientName";

        public const string LeftAtDoor = "LeftAtDoor";

        public const string EnterPin = "EnterPin";

        public const string PaymentCollected = "PaymentCollected";

        public const string CollectCash = "CollectCash";

        public const string CollectCard = "CollectCard";

        public const string AlreadyPaid = "AlreadyPaid";

        public const string NoPaymentDue = "NoPaymentDue";

        public const string ConfirmDelivery = "ConfirmDelivery";

        public const string TrackPublishFailed = "TrackPublishFailed";

        public const string TrackPublishUnsupported = "TrackPublishUnsupported";

        public const string AskCashier = "AskCashier";

        public const string PodCollectAck = "PodCollectAck";

        public const string PodNoPhoto = "PodNoPhoto";

        public const string PodPinOptional = "PodPinOptional";

        public const string Uploading = "Uploading";

        public const string RouteTitle = "RouteTitle";

        public const string BuildRoute = "BuildRoute";

        public const string OptimizeRoute = "OptimizeRoute";

        public const string ClearRoute = "ClearRoute";

        /// <summary>
        /// The accessor for this key supplies the named values "km" and "min". A caller formatting
        /// through the key itself needs to supply the same two names to get the same result.
        /// </summary>
        public const string RouteSummary = "RouteSummary";

        public const string RouteStraightLine = "RouteStraightLine";

        public const string RouteOpenNav = "RouteOpenNav";

        public const string RouteStops = "RouteStops";

        public const string RouteError = "RouteError";

        public const string RouteNeedsStops = "RouteNeedsStops";

        public const string MyLocation = "MyLocation";

        public const string Restaurant = "Restaurant";

        public const string MapLoadError = "MapLoadError";

        public const string EarningsTitle = "EarningsTitle";

        public const string TodayDeliveries = "TodayDeliveries";

        public const string TodayTips = "TodayTips";

        public const string TodayDistance = "TodayDistance";

        public const string CashToSettle = "CashToSettle";

        public const string History = "History";

        public const string NoHistory = "NoHistory";

        public const string SettingsTitle = "SettingsTitle";

        public const string Language = "Language";

        public const string NavApp = "NavApp";

        public const string ShareLocation = "ShareLocation";

        public const string DeviceSection = "DeviceSection";

        public const string DeviceAutostart = "DeviceAutostart";

        public const string DeviceAutostartHint = "DeviceAutostartHint";

        public const string DeviceWifiKeepAlive = "DeviceWifiKeepAlive";

        public const string DeviceWifiKeepAliveHint = "DeviceWifiKeepAliveHint";

        public const string DeviceBackgroundMode = "DeviceBackgroundMode";

        public const string DeviceBackgroundModeHint = "DeviceBackgroundModeHint";

        public const string Version = "Version";

        public const string QrSignInTitle = "QrSignInTitle";

        public const string QrCameraPermNeeded = "QrCameraPermNeeded";

        public const string QrGrantPermission = "QrGrantPermission";

        public const string QrEnterManually = "QrEnterManually";

        public const string QrUseScanner = "QrUseScanner";

        public const string QrEnterCodeTitle = "QrEnterCodeTitle";

        public const string QrCodeLabel = "QrCodeLabel";

        public const string QrPinLabel = "QrPinLabel";

        public const string QrAlignHint = "QrAlignHint";

        public const string QrPinRequired = "QrPinRequired";

        public const string QrInvalidPin = "QrInvalidPin";

        public const string QrExpired = "QrExpired";

        public const string QrNotFound = "QrNotFound";

        /// <summary>
        /// The accessor for this key formats by position with one argument, unlike RouteSummary's
        /// named pairs. A direct caller must follow the same convention.
        /// </summary>
        public const string QrNotConnected = "QrNotConnected";

        public const string StatusReturning = "StatusReturning";

        public const string StatusCancelled = "StatusCancelled";

        public const string LcCustomerUnavailable = "LcCustomerUnavailable";

        public const string LcReturnToVenue = "LcReturnToVenue";

        /// <summary>
        /// The accessor for this key supplies one named value, "time". Callers using the key
        /// directly need the same name.
        /// </summary>
        public const string LcWaitUntil = "LcWaitUntil";

        public const string LcWaitOver = "LcWaitOver";

        public const string LcCallVenue = "LcCallVenue";

        public const string LcContactDispatcher = "LcContactDispatcher";

        public const string LcReturning = "LcReturning";

        public const string LcReturningCancelled = "LcReturningCancelled";

        public const string LcNavigateVenue = "LcNavigateVenue";

        public const string LcVenueNoCoords = "LcVenueNoCoords";

        public const string LcModalReturnHint = "LcModalReturnHint";

        public const string LcReasonLabel = "LcReasonLabel";

        public const string LcNoteLabel = "LcNoteLabel";

        public const string LcSubmit = "LcSubmit";

        public const string LcCancel = "LcCancel";

        public const string LcReasonNoAnswer = "LcReasonNoAnswer";

        public const string LcReasonWrongAddress = "LcReasonWrongAddress";

        public const string LcReasonRefused = "LcReasonRefused";

        public const string LcReasonAccessDenied = "LcReasonAccessDenied";

        public const string LcReasonOther = "LcReasonOther";

        public const string LcReasonCourierIssue = "LcReasonCourierIssue";

        public const string LcStatePending = "LcStatePending";

        public const string LcStateUnconfirmed = "LcStateUnconfirmed";

        public const string LcStateUnknown = "LcStateUnknown";

        public const string LcRecheck = "LcRecheck";

        public const string LcDismiss = "LcDismiss";

        public const string LcRejStale = "LcRejStale";

        public const string LcRejClosed = "LcRejClosed";

        public const string LcRejAttemptOpen = "LcRejAttemptOpen";

        public const string LcRejNoOpenAttempt = "LcRejNoOpenAttempt";

        public const string LcRejReturnOpen = "LcRejReturnOpen";

        public const string LcRejNoOpenReturn = "LcRejNoOpenReturn";

        public const string LcRejGeneric = "LcRejGeneric";

        public const string LcRejForbidden = "LcRejForbidden";

        public const string LcRejNoSession = "LcRejNoSession";

        public const string LcDialogStale = "LcDialogStale";

        public const string NotifChannelDeliveries = "NotifChannelDeliveries";

        public const string NotifChannelDeliveriesDesc = "NotifChannelDeliveriesDesc";

        public const string ShiftCloseTitle = "ShiftCloseTitle";

        public const string ShiftCloseBody = "ShiftCloseBody";

        public const string ShiftCloseConfirm = "ShiftCloseConfirm";

        public const string ShiftKeepOpen = "ShiftKeepOpen";

        public const string ShiftNotOpened = "ShiftNotOpened";

        public const string ShiftNotClosed = "ShiftNotClosed";

        public const string PodPinRequiredLabel = "PodPinRequiredLabel";

        public const string PodPinRequiredHint = "PodPinRequiredHint";

        /// <summary>
        /// The accessors for this key and PodPinWrongNotice both supply a value named "n". The keys
        /// stay separate, so each entry can phrase the count its own way.
        /// </summary>
        public const string PodPinAttemptsLeft = "PodPinAttemptsLeft";

        public const string PodPinBlocked = "PodPinBlocked";

        public const string PodPinWrongNotice = "PodPinWrongNotice";

        public const string PodPinMissingNotice = "PodPinMissingNotice";

        public const string PodPhotoRequiredLabel = "PodPhotoRequiredLabel";

        public const string PodPhotoRequiredNotice = "PodPhotoRequiredNotice";

        public const string PodPhotoQueuedNotice = "PodPhotoQueuedNotice";

        public const string PodFromFile = "PodFromFile";

        public const string PodOpenCameraSettings = "PodOpenCameraSettings";

        public const string PodNoCamera = "PodNoCamera";

        public const string PodNoCameraAccess = "PodNoCameraAccess";

        public const string PodCameraUnavailable = "PodCameraUnavailable";

        public const string PodFileError = "PodFileError";

        public const string PodFileDialogTitle = "PodFileDialogTitle";

        /// <summary>
        /// This is the last constant. It closes the same sequence as AllKeys, whose final element
        /// is the same string.
        /// </summary>
        public const string PodFileFilterName = "PodFileFilterName";
    }

    /// <summary>
    /// The runtime calls this once, before any other code in this module runs, such as a field
    /// access or a method call. Reading Table here runs CourierStrings' type initializer first, so
    /// Table and AllKeys are built at module load rather than on first use, and any failure in the
    /// GarvoraStringTable constructor surfaces at this point. The attribute requires the method to
    /// stay static, parameterless, non-generic, void-returning and internal or public.
    /// </summary>
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RegisterTable()
    {
        // Registers the same instance the accessors read, so lookups through GarvoraStrings and
        // through the properties here use one shared table. What Register does with the table is
        // decided inside GarvoraStrings.
        Garvora.UI.Localization.GarvoraStrings.Register(Table);
    }
}
