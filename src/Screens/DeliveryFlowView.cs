/*
 * Builds the courier's screen for one order. The constructor creates the map, its host and the
 * scaffold once. Render rebuilds the whole scrollable body from a DeliveryFlowProjection of the UI
 * state and keeps the scroll position. Sections go in a fixed order: tracking banner, map,
 * lifecycle banners, address, customer contact, payment and items, then step buttons picked by the
 * flow step. The buttons call back into CourierHome and its controller, and two of them open
 * AskReasonAsync, which reports a reason and note against a snapshot taken before its dialog
 * opens. UniformGridRow places such buttons side by side in a single row.
 */
using PelneVex.Core;
using PelneVex.Strings;
using PelneVex.Ui;
using Garvora.Delivery.Format;
using Garvora.Delivery.Windows.Map;
using Garvora.Delivery.Lifecycle;
using Garvora.Delivery.Models;
using Garvora.UI.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace PelneVex.Screens;

/// <summary>Delivery flow screen: order detail, lifecycle banners and step actions.</summary>
public sealed class DeliveryFlowView : UserControl
{
    private readonly CourierHome _home;
    private readonly string _orderId;
    private readonly ScreenScaffold _scaffold;
    private readonly CourierMap _map;
    private readonly UserControl _mapHost;
    /// <summary>
    /// Kept as a field so Render can read the old offset before it swaps in a new body.
    /// </summary>
    private readonly ScrollViewer _scroll = new()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
    };
    /// <summary>
    /// True only while the reason dialog is being awaited, so a second tap returns at once instead
    /// of stacking a second dialog.
    /// </summary>
    private bool _reasonOpen;

    public DeliveryFlowView(CourierHome home, string orderId)
    {
        _home = home;
        _orderId = orderId;
        // The map is built once per view, with its labels and the prefix for its per-stop test
        // ids.
        _map = new CourierMap(home.Host.Tiles)
        {
            ZoomInLabel = "+",
            ZoomOutLabel = "−",
            MyLocationLabel = CourierStrings.MyLocation,
            StopTestIdPrefix = "courier-map-stop-",
        };
        // The map is wrapped in a fixed-height host so the same host can be moved into each
        // freshly built body.
        _mapHost = new UserControl
        {
            Content = _map,  // hosted once, reparented between rebuilds
            Height = 220,
            Margin = new(0, 0, 0, 8),
            IsTabStop = false,
        };
        AutomationProperties.SetName(_mapHost, CourierStrings.TabMap);
        _scaffold = new ScreenScaffold
        {
            BackCommand = new RelayCommand(home.CloseOrder),
            Content = _scroll,
        };
        Content = _scaffold;
    }

    public string OrderId => _orderId;
    public ScreenScaffold Scaffold => _scaffold;

    /// <summary>
    /// Builds a new body and replaces the old one. When the projection yields null, it returns
    /// early and the previous body stays on screen unchanged.
    /// </summary>
    public void Render(CourierUiState ui, long nowMs)
    {
        var flow = DeliveryFlowProjection.Of(ui, _orderId, nowMs);
        if (flow == null)
            return;
        var o = flow.Order;
        // The order number is formatted with the invariant culture, or shown as "—" when absent,
        // so order 1042 gives "… · #1042".
        _scaffold.Title = CourierStrings.DeliveryFlowTitle + " · #"
            + (o.OrderNumber?.ToString(CultureInfo.InvariantCulture) ?? "—");
        // The offset is read before the content is replaced and restored at the end, so a rebuild
        // does not jump back to the top.
        var scroll = _scroll.VerticalOffset;
        var body = new StackPanel { Margin = new(16, 12, 16, 24), MaxWidth = 760, HorizontalAlignment = HorizontalAlignment.Stretch };

        if (flow.TrackBanner is { } tb)
            body.Children.Add(Kit.Group(Kit.Banner(
                Kit.Text("📡 " + CourierStrings.Table.Get(CourierTextKeys.TrackPublish(tb)),
                    "Garvora.Text.Body", Kit.Late), Kit.Late), null).TestId("track-publish-banner"));

        // With no stops, the map host is left out of the new body, and its stops and location are
        // not updated.
        if (flow.Stops.Count > 0)
        {
            _map.SetStops(MapStops.Of(flow.Stops));
            _map.SetMyLocation(ui.LastLocation);
            // The control outlives the rebuild — reparent out of the previous host first.
            if (_mapHost.Parent is Panel prev)
                prev.Children.Remove(_mapHost);
            body.Children.Add(_mapHost);
        }

        if (flow.LifecycleAction is { } action)
        {
            // An overdue phase switches the banner from the awaiting-pickup style to the late
            // style.
            var overdue = action.Phase == CourierLifecycle.ActionPhase.Overdue;
            var bar = new DockPanel();
            // The recheck and dismiss buttons are each passed as null when the projection does not
            // allow them.
            var end = Kit.Row(4,
                flow.CanRecheckLifecycle
                    ? Kit.Button(CourierStrings.LcRecheck, () => _home.Controller.RecheckLifecycle(o.OrderId), ButtonKind.Normal, true, false)
                        .TestId("lifecycle-recheck")
                    : null,
                flow.CanDismissLifecycle
                    ? Kit.Button(CourierStrings.LcDismiss, () => _home.Controller.DismissLifecycle(o.OrderId), ButtonKind.Normal, true, false)
                        .TestId("lifecycle-dismiss")
                    : null);
            DockPanel.SetDock(end, Dock.Right);
            bar.Children.Add(end);
            // An hourglass prefix marks a lifecycle request that is still in progress.
            var state = Kit.Text((flow.LifecycleBusy ? "⏳ " : "") + CourierStrings.Table.Get(CourierTextKeys.LifecycleState(action)), "Garvora.Text.Body");
            state.VerticalAlignment = VerticalAlignment.Center;
            bar.Children.Add(state);
            body.Children.Add(Kit.Group(Kit.Banner(bar, overdue ? Kit.Late : Kit.AwaitingPickup), state.Text).TestId("flow-lifecycle-state"));
        }

        if (flow.Unavailable)
        {
            var b = new StackPanel();
            b.Children.Add(Kit.Text("📵 " + CourierStrings.LcCustomerUnavailable, "Garvora.Text.Title"));
            // Once the wait is over, a fixed message replaces the wait-until clock time.
            b.Children.Add(Kit.Text(flow.Overdue ? CourierStrings.LcWaitOver : CourierStrings.LcWaitUntil(Kit.Clock(flow.WaitUntil)), "Garvora.Text.Body"));
            // A call button appears only when there is a venue phone and TelUri turns it into a
            // URI; otherwise a caption tells the courier to contact the dispatcher.
            if (flow.VenuePhone is { } vp && DeliveryIntents.TelUri(vp) is { } vtel)
            {
                var call = Kit.Button("📞 " + CourierStrings.LcCallVenue, () => _home.Dial(vtel), ButtonKind.Primary);
                call.Margin = new(0, 8, 0, 0);
                b.Children.Add(call.TestId("flow-call-venue"));
            }
            else
                b.Children.Add(Kit.Caption("📞 " + CourierStrings.LcContactDispatcher).TestId("flow-contact-dispatcher"));
            body.Children.Add(Kit.Group(Kit.Banner(b, flow.Overdue ? Kit.Late : Kit.Warn), null).TestId("flow-lifecycle-unavailable"));
        }

        if (flow.Step == CourierFlowStep.Returning)
        {
            var ret = new StackPanel();
            // The heading differs when the return was caused by a cancellation. The venue address
            // line is added only when there is address text.
            ret.Children.Add(Kit.Text("↩︎ " + (flow.ReturningCancelled ? CourierStrings.LcReturningCancelled : CourierStrings.LcReturning), "Garvora.Text.Title"));
            if (flow.VenueNav.AddressText is { } venueAddr)
                ret.Children.Add(Kit.Text("🏠 " + venueAddr, "Garvora.Text.Body"));
            body.Children.Add(Kit.Group(Kit.Banner(ret, Kit.Warn), null).TestId("flow-lifecycle-returning"));
        }

        if (flow.ShowAddress)
        {
            var addr = new StackPanel();
            if (o.Address is { } oa)
                addr.Children.Add(Kit.Text("📍 " + oa, "Garvora.Text.Body"));
            if (o.DistanceKm is { } km)
                addr.Children.Add(Kit.Muted(Kit.Km(km)));
            foreach (var n in flow.Notes)
                addr.Children.Add(Kit.Text("💬 " + n, "Garvora.Text.Body"));
            // The address card is added only when at least one of the address, distance or note
            // lines was produced.
            if (addr.Children.Count > 0)
                body.Children.Add(Kit.Card(addr));
        }

        // The contact card needs both permission and a customer name. Each icon button appears
        // only when the phone converts to that kind of link.
        if (flow.CustomerContact && o.CustomerName is { } cn)
        {
            var row = Kit.Row(4,
                flow.Phone is { } ph && DeliveryIntents.TelUri(ph) is { } tel
                    ? Kit.IconButton("\uE717", CourierStrings.Call, () => _home.Dial(tel))
                    : null,
                flow.Phone is { } ph2 && DeliveryIntents.WhatsAppUrl(ph2) is { } wa
                    ? Kit.IconButton("\uE8BD", CourierStrings.Whatsapp, () => _home.OpenUri(wa))
                    : null);
            var name = Kit.Text(cn, "Garvora.Text.Title");
            name.VerticalAlignment = VerticalAlignment.Center;
            body.Children.Add(Kit.Card(Kit.Split(name, row)));
        }

        {
            // The money card gets a line for the payment state, the item previews and an overflow
            // count.
            var money = new StackPanel();
            switch (flow.Cod)
            {
                case CodCollection.Collect:
                    money.Children.Add(Kit.Text(CourierStrings.CollectOnDelivery + ": " + flow.CodAmountText, "Garvora.Text.Title", Kit.Delivering));
                    break;
                case CodCollection.AskCashier:
                    money.Children.Add(Kit.Text(CourierStrings.CollectOnDelivery + ": " + CourierStrings.AskCashier, "Garvora.Text.Title"));
                    break;
                // The paid case must come before the general Nothing case, which then catches only
                // unpaid orders.
                case CodCollection.Nothing { Paid: true }:
                    money.Children.Add(Kit.Text("✓ " + CourierStrings.AlreadyPaid + " · " + flow.CodAmountText, "Garvora.Text.Body", Kit.Delivered));
                    break;
                case CodCollection.Nothing:
                    money.Children.Add(Kit.Muted(CourierStrings.NoPaymentDue));
                    break;
            }
            foreach (var it in o.ItemsPreview)
                money.Children.Add(Kit.Text("• " + it, "Garvora.Text.Body"));
            // Items beyond the preview are counted, so 5 items with 3 previewed add "…+2".
            if (o.ItemsCount > o.ItemsPreview.Count)
                money.Children.Add(Kit.Caption($"…+{o.ItemsCount - o.ItemsPreview.Count}"));
            // The card is skipped when no payment line matched and there are no items.
            if (money.Children.Count > 0)
                body.Children.Add(Kit.Card(money));
        }

        var steps = new StackPanel { Margin = new(0, 4, 0, 0) };
        // Only these four steps get step buttons; any other step leaves the panel empty, apart
        // from the legacy return button below.
        switch (flow.Step)
        {
            case CourierFlowStep.Take:
                // While the order cannot be taken, the button is disabled and labelled as still
                // preparing.
                var tlabel = flow.CanTake ? "🛵 " + CourierStrings.Take : "⏳ " + CourierStrings.SectionPreparing;
                steps.Children.Add(Step(Kit.Button(tlabel, () => _home.Take(o), ButtonKind.Primary, flow.CanTake).TestId("flow-take")));
                break;
            case CourierFlowStep.Returning:
                // Navigating back to the venue needs both a venue that can be navigated to and a
                // target in Nav; a hint is shown instead when the venue has no coordinates.
                if (flow.VenueNav.CanNavigate && flow.Nav is { } toVenue)
                    steps.Children.Add(Step(Kit.Button("🧭 " + CourierStrings.LcNavigateVenue, () => _home.Navigate(toVenue)).TestId("flow-navigate-venue")));
                if (flow.VenueNav.ShowNoCoordsHint)
                    steps.Children.Add(Kit.Caption(CourierStrings.LcVenueNoCoords).TestId("flow-venue-no-coords"));
                break;
            case CourierFlowStep.Confirm:
                if (flow.Nav is { } toRest)
                    steps.Children.Add(Step(Kit.Button("🧭 " + CourierStrings.NavToRestaurant, () => _home.Navigate(toRest))));
                steps.Children.Add(Step(Kit.Button("📦 " + CourierStrings.ConfirmPickup, () => _home.Controller.MarkPickedUp(o), ButtonKind.Primary).TestId("flow-picked-up")));
                break;
            case CourierFlowStep.Deliver:
                if (flow.Nav is { } toGuest)
                    steps.Children.Add(Step(Kit.Button("🧭 " + CourierStrings.NavToCustomer, () => _home.Navigate(toGuest))));
                if (flow.ShowComplete)
                    steps.Children.Add(Step(Kit.Button("✅ " + CourierStrings.CompleteDelivery, () => _home.OpenPod(o.OrderId), ButtonKind.Primary).TestId("flow-complete")));
                if (flow.ShowLifecycleButtons)
                {
                    var lc = new UniformGridRow();
                    // The returned task is discarded, so these handlers don't wait for the dialog.
                    // Both buttons are disabled while a lifecycle request is in progress.
                    lc.Add(Kit.Button("📵 " + CourierStrings.LcCustomerUnavailable, () => _ = AskReasonAsync(unavailable: true), ButtonKind.Normal, !flow.LifecycleBusy).TestId("flow-customer-unavailable"));
                    lc.Add(Kit.Button("↩︎ " + CourierStrings.LcReturnToVenue, () => _ = AskReasonAsync(unavailable: false), ButtonKind.Normal, !flow.LifecycleBusy).TestId("flow-return-venue"));
                    steps.Children.Add(Step(lc));
                }
                break;
        }
        // Added after the step buttons whatever the current step is.
        if (flow.ShowLegacyReturn)
        {
            var ret = Kit.Button("↩︎ " + CourierStrings.ReturnOrder, () => _home.ReturnOrder(o), ButtonKind.Normal, true, false);
            ret.HorizontalAlignment = HorizontalAlignment.Center;
            steps.Children.Add(Step(ret.TestId("flow-legacy-return")));
        }
        body.Children.Add(steps);
        // Assigning the new panel drops the whole previous body; only the map host survives across
        // rebuilds.
        _scroll.Content = body;
        _scroll.ScrollToVerticalOffset(scroll);
    }

    /// <summary>
    /// Gives the element a bottom margin of 8, and buttons also a minimum height of 52. Returns the
    /// same element so calls can be chained.
    /// </summary>
    private static FrameworkElement Step(FrameworkElement e)
    {
        e.Margin = new(0, 0, 0, 8);
        if (e is Button) e.MinHeight = 52;
        return e;
    }

    /// <summary>Reason dialog for an unavailable customer or a return to the venue;
    /// the optional note is clamped before it is reported.</summary>
    private async Task AskReasonAsync(bool unavailable)
    {
        // Ignores a tap while a dialog from an earlier tap is still open.
        if (_reasonOpen)
            return;
        var ui = _home.Controller.Ui;
        // The snapshot is taken before the dialog opens, so the report uses the state at that
        // moment, not the state after the courier finishes. No snapshot means no dialog.
        var snapshot = DeliveryFlowProjection.ReasonFormSnapshot(ui, _orderId, _home.NowMs);
        if (snapshot == null)
            return;
        var reasons = CourierReasons.For(unavailable);
        // The first code is preselected, so this expects For to return at least one reason.
        var chosen = reasons[0];
        var body = new StackPanel { MinWidth = 360 };
        if (!unavailable)
            body.Children.Add(Kit.Caption(CourierStrings.LcModalReturnHint));
        var rLabel = Kit.Section(CourierStrings.LcReasonLabel);
        rLabel.Margin = new(0, 6, 0, 2);
        body.Children.Add(rLabel);
        foreach (var code in reasons)
        {
            // Sharing one GroupName makes the radio buttons mutually exclusive.
            var rb = new RadioButton
            {
                Content = CourierStrings.Table.Get(CourierTextKeys.Reason(code)),
                GroupName = "courier-reason",
                IsChecked = code == chosen,
                MinHeight = 44,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // The closure updates the captured chosen variable, which is read after the dialog
            // closes.
            rb.Checked += (_, _) => chosen = code;
            body.Children.Add(rb.TestId("flow-reason-" + code));
        }
        var nLabel = Kit.Caption(CourierStrings.LcNoteLabel);
        nLabel.Margin = new(0, 8, 0, 2);
        body.Children.Add(nLabel);
        // MaxLength limits typing, and ClampNote is still applied to the text before it is
        // reported.
        var note = new TextBox
        {
            MaxLength = CourierReasons.NoteMax,
            MinHeight = 36,
            AcceptsReturn = false,
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetName(note, CourierStrings.LcNoteLabel);
        body.Children.Add(note.TestId("flow-reason-note"));
        var dialog = new GarvoraDialog
        {
            Title = unavailable ? CourierStrings.LcCustomerUnavailable : CourierStrings.LcReturnToVenue,
            Content = body,
            PrimaryText = CourierStrings.LcSubmit,
            SecondaryText = CourierStrings.LcCancel,
            PrimaryTestId = "flow-reason-submit",
            SecondaryTestId = "flow-reason-cancel",
        };
        // The flag is set before awaiting and cleared in finally, so it is reset even if ShowAsync
        // throws.
        _reasonOpen = true;
        bool ok;
        try { ok = await GarvoraDialogs.ShowAsync(_scaffold, dialog); }
        finally { _reasonOpen = false; }
        // A cancelled dialog reports nothing.
        if (!ok)
            return;
        var localNote = CourierReasons.ClampNote(note.Text);
        // The flag chooses the controller call: an unavailable customer or a return to the venue,
        // each with the snapshot, reason and note.
        if (unavailable)
            _home.Controller.ReportCustomerUnavailable(snapshot, chosen, localNote);
        else
            _home.Controller.ReturnToVenue(snapshot, chosen, localNote);
    }
}

/// <summary>Mobile-width button row.</summary>
public sealed class UniformGridRow : UniformGrid
{
    /// <summary>
    /// With a single row, each added child gets an equal share of the width.
    /// </summary>
    public UniformGridRow() { Rows = 1; }

    public void Add(FrameworkElement e)
    {
        // The first child gets a right margin of 4 and each later one a left margin of 4, so two
        // buttons end up 8 apart.
        e.Margin = new(Children.Count == 0 ? 0 : 4, 0, Children.Count == 0 ? 4 : 0, 0);
        Children.Add(e);
    }
}
