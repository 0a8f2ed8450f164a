/*
 * Builds the courier's WPF screens from projections of the courier UI state: map markers, an
 * earnings page and an orders list. Each Render call rebuilds that view's whole element tree from
 * a fresh projection instead of patching the previous one, then restores the previous vertical
 * scroll offset. EarningsView creates a new page viewer on every call. OrdersView keeps one
 * ScrollViewer across calls. Order cards send every user action (take, open, navigate, dial,
 * toggle route) to the CourierHome passed to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Garvora.Delivery.Format;
using Garvora.Delivery.Models;
using PelneVex.Core;
using PelneVex.Ui;
using PelneVex.Strings;
using Garvora.UI.Controls;
using MapStop  = Garvora.Delivery.Windows.Map.MapStop;
using MapKind  = Garvora.Delivery.Windows.Map.MapStopKind;
using Garvora.Delivery.Lifecycle;

namespace PelneVex.Screens;

/// <summary>Projects the courier's map stops onto map markers. The courier's own
/// position is not a stop and is left out.</summary>
public static class MapStops
{
    /// <summary>
    /// Drops the courier's own stop, maps pickups to Explicit markers and every other remaining
    /// kind to Project. For example, stops of kinds Courier, Pickup and one other kind give two
    /// markers: Explicit, then Project. ToList materialises the result, so the source is enumerated
    /// once.
    /// </summary>
    public static IReadOnlyList<MapStop> Of(IEnumerable<CourierMapStop> stops) =>
        stops
            .Where(s => s.Kind != CourierMapStopKind.Courier)
            .Select(s => new MapStop(
                s.Id, new LatLng(s.Lat, s.Lng),
                s.Kind == CourierMapStopKind.Pickup
                    ? MapKind.Explicit : MapKind.Project,
                s.Label, s.Status, s.Selected))
            .ToList();
}

/// <summary>Earnings: today's numbers plus the order history. When the history is
/// only partly loaded, the number of rows still to come is shown.</summary>
public sealed class EarningsView : UserControl
{
    /// <summary>
    /// Rebuilds the whole page from the projection on every call, so call it again whenever the
    /// state changes.
    /// </summary>
    public void Render(CourierUiState ui)
    {
        // The projection supplies pre-formatted texts, such as tips and cash to settle, so this
        // method only lays them out.
        CourierEarningsView e = EarningsProjection.Of(ui);

        StackPanel panel = new();
        StackPanel today = new();
        today.Children.Add(Kit.Title(CourierStrings.EarningsTitle));
        // The count is formatted in the current culture, while order numbers below use the
        // invariant culture.
        today.Children.Add(Stat(CourierStrings.TodayDeliveries, e.DeliveredCount.ToString(System.Globalization.CultureInfo.CurrentCulture)));
        today.Children.Add(Stat(CourierStrings.TodayTips,       e.TipsText));
        today.Children.Add(Stat(CourierStrings.TodayDistance,   Kit.Km(e.DistanceKm)));
        today.Children.Add(Stat(CourierStrings.CashToSettle,    e.CashToSettleText));
        panel.Children.Add(Kit.Card(today));

        TextBlock historyHeader = Kit.Section(CourierStrings.History);
        historyHeader.Margin = new Thickness(0, 8, 0, 6);
        panel.Children.Add(historyHeader);

        // The partial note and the rows can both appear; with HistoryDeferred = 12 the caption
        // ends in "(+12)".
        if (e.HistoryPartial)
        {
            // Explicit deferred count, never a vague hint.
            panel.Children.Add(Kit.Caption($"{CourierStrings.HistoryPartial} (+{e.HistoryDeferred})"));
        }
        // With an empty history only this message shows, because the loop below adds nothing.
        if (e.History.Count == 0)
        {
            panel.Children.Add(Kit.Muted(CourierStrings.NoHistory));
        }

        foreach (CourierOrder done in e.History)
        {
            // The order number uses the invariant culture, so no digit grouping appears, and a
            // null number shows "#—". A null address passes null as the column's second child.
            StackPanel left = Kit.Column(
                Kit.Text("#" + (done.OrderNumber?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "—"),
                         "Garvora.Text.Body", null, true, true),
                done.Address is { } addr ? Kit.Muted(addr) : null);
            TextBlock price = Kit.Text(DeliveryFormat.FormatPrice(done.Total, done.Currency), "Garvora.Text.Body", null, true);
            price.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(Kit.Card(Kit.Split(left, price)));
        }

        // Reads the offset from the outgoing viewer before Content is replaced; on the first
        // render Content is not a ScrollViewer, so the offset is 0.
        double keep = (Content as ScrollViewer)?.VerticalOffset ?? 0;
        ScrollViewer page = Kit.Page(panel, 760);
        Content = page;
        page.ScrollToVerticalOffset(keep);
    }

    /// <summary>
    /// Label on the left and bold value on the right; the 6-unit top margin spaces the stat rows
    /// apart.
    /// </summary>
    private static DockPanel Stat(string label, string value)
    {
        DockPanel row = Kit.Split(Kit.Muted(label), Kit.Text(value, "Garvora.Text.Body", null, true));
        row.Margin = new Thickness(0, 6, 0, 0);
        return row;
    }
}

/// <summary>One online courier's orders, projected through
/// <see cref="OrdersProjection"/>: section order, copy, accent and actions all come
/// from the projection.</summary>
public sealed class OrdersView : UserControl
{
    /// <summary>
    /// Receives every action raised from a card; this view never changes order state itself.
    /// </summary>
    private readonly CourierHome _home;
    // The one scroll viewer for every Render: replacing it would lose the
    // viewport on a re-render.
    private readonly ScrollViewer _scroll = new()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
    };

    /// <summary>
    /// The test id and automation name are set once here because _scroll is reused for every
    /// Render.
    /// </summary>
    public OrdersView(CourierHome home)
    {
        _home = home;
        _scroll.TestId("orders-list");
        AutomationProperties.SetName(_scroll, CourierStrings.TabOrders);
    }

    /// <summary>
    /// nowMs goes to both the projection and each card, so elapsed times and urgency are computed
    /// against the same instant.
    /// </summary>
    public void Render(CourierUiState ui, long nowMs)
    {
        CourierOrdersView view = OrdersProjection.Of(ui, nowMs);
        // The empty view replaces Content directly and returns before _scroll or its panel is
        // touched.
        if (view.Empty)
        {
            Content = EmptyView(view);
            return;
        }

        // Captured before the new panel is swapped into _scroll and reapplied at the end, so a
        // re-render keeps the viewport.
        double keep = _scroll.VerticalOffset;
        StackPanel panel = new() { Margin = new Thickness(12), MaxWidth = 860, HorizontalAlignment = HorizontalAlignment.Stretch };

        // Offline gets the antenna glyph and every other alert gets the warning glyph; the hint
        // line is added only when a hint key exists.
        if (view.Alert is FeedAlert alert)
        {
            (string titleKey, string? hintKey) = CourierTextKeys.Alert(alert, view.AlertHintIncomplete);
            string glyph = alert == FeedAlert.Offline ? "📡 " : "⚠️ ";
            panel.Children.Add(Kit.Banner(
                Kit.Column(
                    Kit.Text(glyph + CourierStrings.Table.Get(titleKey), "Garvora.Text.Body", Kit.Warn, true, true),
                    hintKey is null ? null : Kit.Muted(CourierStrings.Table.Get(hintKey))),
                Kit.Warn));
        }
        if (view.HistoryStandalone)
        {
            // The earnings cache prefix is on screen but the feed is down: the user
            // must see this is partial, with the deferred-rows count.
            panel.Children.Add(HistoryPartialNote(view.HistoryDeferred));
        }

        foreach (CourierOrderSection section in view.Sections)
        {
            // Mine and Closed have their own glyphs; any other section kind gets the hourglass.
            string glyph = section.Kind switch
            {
                CourierSectionKind.Mine => "🛵",
                CourierSectionKind.Closed => "✅",
                _ => "⏳",
            };
            // The header shows the card count, for example a section with three cards reads "(3)".
            panel.Children.Add(SectionHeader(
                glyph + " " + CourierStrings.Table.Get(CourierTextKeys.Section(section.Kind)),
                section.Cards.Count));
            foreach (CourierOrderCard card in section.Cards) panel.Children.Add(Card(card, nowMs));
        }

        // The delivered-today block appears only when it has cards. Its partial note and cash line
        // sit inside it, under its header.
        if (view.DeliveredToday.Count > 0)
        {
            // Today's delivered orders, below the active sections.
            panel.Children.Add(SectionHeader("🏁 " + CourierStrings.SectionDeliveredToday, view.DeliveredToday.Count));
            if (view.HistoryPartial)
            {
                // The cached prefix may be an incomplete day.
                panel.Children.Add(HistoryPartialNote(view.HistoryDeferred));
            }
            // The cash line appears only when the projection gives text for it.
            if (view.CashToSettleText is { } cash)
            {
                panel.Children.Add(Kit.Text(CourierStrings.CashToSettle + ": " + cash, "Garvora.Text.Caption", Kit.Delivering, false, true));
            }
            foreach (CourierOrderCard card in view.DeliveredToday) panel.Children.Add(Card(card, nowMs));
        }

        _scroll.Content = panel;
        Content = _scroll;
        _scroll.ScrollToVerticalOffset(keep);
    }

    /// <summary>
    /// Any empty kind other than NoOrders counts as stale. It gets the antenna glyph and a
    /// different test id, while title and hint come from the same key lookup.
    /// </summary>
    private UIElement EmptyView(CourierOrdersView v)
    {
        bool stale = v.EmptyKind != CourierEmptyKind.NoOrders;
        StackPanel panel = new() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, MaxWidth = 520 };
        panel.Children.Add(new TextBlock { Text = stale ? "📡" : "🛵", FontSize = 44, HorizontalAlignment = HorizontalAlignment.Center });
        TextBlock title = Kit.Title(CourierStrings.Table.Get(CourierTextKeys.EmptyTitle(v.EmptyKind)));
        title.HorizontalAlignment = HorizontalAlignment.Center;
        title.TextAlignment = TextAlignment.Center;
        title.Margin = new Thickness(0, 8, 0, 4);
        panel.Children.Add(title);
        TextBlock hint = Kit.Muted(CourierStrings.Table.Get(CourierTextKeys.EmptyHint(v.EmptyKind)));
        hint.TextAlignment = TextAlignment.Center;
        panel.Children.Add(hint);
        if (v.HistoryPartial)
        {
            // The empty view still names the partial earnings prefix so the user
            // never misreads an empty-looking home as "no deliveries".
            FrameworkElement note = HistoryPartialNote(v.HistoryDeferred);
            note.Margin = new Thickness(0, 8, 0, 0);
            panel.Children.Add(note);
        }
        // The title text doubles as the group's name.
        UserControl holder = Kit.Group(panel, title.Text);
        return stale ? holder.TestId("courier-feed-stale-empty") : holder.TestId("courier-empty");
    }

    /// <summary>
    /// Produces headers such as "🛵 Mine (3)": the title text followed by the count in parentheses.
    /// </summary>
    private static TextBlock SectionHeader(string title, int count)
    {
        TextBlock t = Kit.Text($"{title} ({count})", "Garvora.Text.Section", null, false, true);
        t.Margin = new Thickness(0, 10, 0, 4);
        return t;
    }

    /// <summary>The shared cached-prefix note.</summary>
    private static FrameworkElement HistoryPartialNote(int deferred) =>
        Kit.Caption($"{CourierStrings.HistoryPartial} (+{deferred})").TestId("courier-history-partial");

    /// <summary>
    /// Builds one order card in a fixed order: identity row, lifecycle line, lifecycle action
    /// state, destination, warnings, customer and payment, items, then actions. It wraps all of
    /// this in a focusable holder that opens the order.
    /// </summary>
    private UIElement Card(CourierOrderCard c, long nowMs)
    {
        CourierOrder o = c.Order;
        string id = o.OrderId;
        StackPanel panel = new();

        /* Glanceable identity first: "#87" / elapsed / urgency.
         * Order number separates two orders for one customer (they look
         * identical without it). */
        TextBlock number = Kit.Text("#" + (o.OrderNumber?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "—"), "Garvora.Text.Title", null, false, true);
        // Order number and elapsed time sit on the left; the status pill is split to the right
        // below.
        StackPanel top = Kit.Row(8, number, Kit.Caption(c.Elapsed));
        // Late urgency gets the fire glyph and the Late brush; any other urgency gets the warning
        // glyph and the Warn brush.
        if (c.Urgency is { } u)
        {
            bool late = u == DeliveryUrgency.Late;
            UserControl badge = Kit.Group(
                Kit.Pill((late ? "🔥 " : "⚠️ ") + CourierStrings.Table.Get(CourierTextKeys.Urgency(u)), late ? Kit.Late : Kit.Warn));
            top.Children.Add(badge.TestId("courier-urgency-" + id));
            badge.Margin = new Thickness(8, 0, 0, 0);
        }
        panel.Children.Add(Kit.Split(top, Kit.Pill(CourierStrings.Table.Get(CourierTextKeys.Status(c.Status)), AccentBrush(c.Accent))));

        // The derived lifecycle line, then the guided action with its current phase.
        if (CourierTextKeys.LifecycleLine(c.Lifecycle) is { } lcKey)
        {
            // BackoffWait shows the wait-until clock time and Offline shows its table text. Any
            // other line gets the return arrow, where U+FE0E asks for the text form of the arrow
            // rather than an emoji.
            string lcBody = c.Lifecycle switch
            {
                CourierLifecycleLine.BackoffWait => "📵 " + CourierStrings.LcWaitUntil(Kit.Clock(c.WaitUntil)),
                CourierLifecycleLine.Offline     => "📵 " + CourierStrings.Table.Get(lcKey),
                _                                => "↩\uFE0E " + CourierStrings.Table.Get(lcKey),
            };
            // Offline is drawn in the Late colour; every other lifecycle line uses Warn.
            Brush lcBrush = c.Lifecycle == CourierLifecycleLine.Offline ? Kit.Late : Kit.Warn;
            panel.Children.Add(Kit.Banner(Kit.Text(lcBody, "Garvora.Text.Body", lcBrush, true, true), lcBrush));
        }
        if (c.LifecycleAction is { } la)
        {
            // Only the Failed phase is coloured Late; other phases use the default brush.
            bool failed = la.Phase == CourierLifecycle.ActionPhase.Failed;
            TextBlock state = Kit.Text(CourierStrings.Table.Get(CourierTextKeys.LifecycleState(la)), "Garvora.Text.Body", failed ? Kit.Late : null, false, true);
            state.Margin = new Thickness(0, 2, 0, 2);
            panel.Children.Add(state.TestId("courier-lifecycle-state-" + id));
        }
        // A returning card shows the venue instead of the customer address. Blank venue parts are
        // dropped, so a name with a blank address shows just the name, and two blanks show "—".
        if (c.Returning)
        {
            // The return-to-restaurant headline instead of the customer one — the
            // returning courier goes back first. The venue's coords are optional,
            // so a note says when there is no line on the map.
            string[] venue = new[] { c.VenueName, c.VenueAddress }.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
            panel.Children.Add(Kit.Text("🏠 " + (venue.Length == 0 ? "—" : string.Join(" · ", venue)), "Garvora.Text.Body", null, false, true));
            if (c.VenueNoCoords) panel.Children.Add(Kit.Text("⚠️ " + CourierStrings.LcVenueNoCoords, "Garvora.Text.Caption", Kit.Warn, false, true));
        }
        else if (c.Address is { } addr)
        {
            // The distance is appended only when the card has one.
            panel.Children.Add(Kit.Text("📍 " + addr + (c.DistanceKm is { } km ? "  ·  " + Kit.Km(km) : ""), "Garvora.Text.Body", null, false, true));
        }
        // This warning is independent of the returning branch and can appear together with the
        // venue note.
        if (c.NoCoords) panel.Children.Add(Kit.Text("⚠️ " + CourierStrings.NoCoords, "Garvora.Text.Caption", Kit.Warn, false, true));
        if (c.Notes.Count > 0) panel.Children.Add(Kit.Muted("💬 " + string.Join(" · ", c.Notes)));

        // The customer name sits on the left and payment on the right; a null name shows as an
        // empty string.
        TextBlock money = Kit.Text(PaymentText(c), "Garvora.Text.Caption", PaymentBrush(c.Payment), true);
        panel.Children.Add(Kit.Split(Kit.Text(c.CustomerName ?? "", "Garvora.Text.Body", null, true, true), money));
        if (c.ItemsPreview is { } items) panel.Children.Add(Kit.Muted(items));

        /* Actions: the primary slot is the projection's verdict — take the order,
         * or open its detail. */
        if (c.Active)
        {
            WrapPanel actions = new() { Margin = new Thickness(0, 6, 0, 0) };
            // Busy and NeedsFix still show a take button with their own label, but its last
            // argument is true only in the Ready state.
            if (c.Primary == CourierPrimaryAction.Move)
            {
                string moveLabel = c.TakeState switch
                {
                    CourierTakeState.Busy     => "⏳ " + CourierStrings.SectionPreparing,
                    CourierTakeState.NeedsFix => "📡 " + CourierStrings.TakeNeedsFreshData,
                    _ => "🛵 " + CourierStrings.Take,
                };
                // The closure captures this card's order, so Take receives the order as it was
                // when the card was rendered.
                Button take = Kit.Button(moveLabel, () => _home.Take(o), ButtonKind.Primary, c.TakeState == CourierTakeState.Ready);
                actions.Children.Add(take.TestId("courier-take-" + id));
            }
            else
            {
                // "Open" navigates to the order's detail, where its actions live.
                Button open = Kit.Button(CourierStrings.OpenDetails, () => _home.OpenOrder(id), ButtonKind.Primary, true);
                actions.Children.Add(open.TestId("courier-open-" + id));
            }
            if (c.Nav is { } nav)
            {
                actions.Children.Add(Kit.IconButton("\uE707", CourierStrings.Navigate, () => _home.Navigate(nav)));
            }
            if (c.TelUri is { } tel)
            {
                actions.Children.Add(Kit.IconButton("\uE717", CourierStrings.Call, () => _home.Dial(tel)));
            }
            if (c.WhatsAppUrl is { } wa)
            {
                actions.Children.Add(Kit.IconButton("\uE8BD", CourierStrings.Whatsapp, () => _home.OpenUri(wa)));
            }
            // Add to route: a pressed-state toggle next to the call actions.
            if (c.CanAddToRoute)
            {
                // The toggle's checked state comes from c.InRoute on each render, and changing it
                // calls ToggleRoute with this order's id.
                ActionToggle toggle = new(_ => _home.ToggleRoute(id))
                {
                    Content = CourierStrings.AddToRoute,
                    IsChecked = c.InRoute,
                    MinHeight = 40,
                    Padding = new Thickness(12, 4, 12, 4),
                };
                AutomationProperties.SetName(toggle, CourierStrings.AddToRoute);
                actions.Children.Add(toggle);
            }
            // Gives every action the same right and bottom spacing; the cast expects each child to
            // be a FrameworkElement.
            foreach (UIElement child in actions.Children) ((FrameworkElement)child).Margin = new Thickness(0, 0, 8, 4);
            panel.Children.Add(actions);
        }

        // A card is the whole-order control: it reads as one even though it
        // carries its own buttons. A click or Enter on the card opens the order;
        // a click on an action button is left to the button.
        Border card = Kit.Card(panel, AccentBrush(c.Accent));
        // Focusable with a tab stop so the card itself can take keyboard focus and receive Enter.
        UserControl holder = new() { Content = card, Focusable = true, IsTabStop = true, Cursor = Cursors.Hand };
        AutomationProperties.SetName(holder, number.Text + " " + c.CustomerName);
        // A click whose source lies inside any button on the card is left to that button; any
        // other click opens the order.
        holder.MouseLeftButtonUp += (_, e) =>
        {
            if (e.OriginalSource is DependencyObject src && InsideButton(src, holder)) return;
            _home.OpenOrder(id);
        };
        holder.KeyDown += (_, e) =>
        {
            // Enter opens the order only when the holder itself is the source. Enter pressed on an
            // inner button has that button as its source and is ignored here.
            if (e.Key != Key.Enter || e.OriginalSource != holder) return;
            _home.OpenOrder(id);
            e.Handled = true;
        };
        return holder.TestId("courier-order-" + id);
    }

    private static bool InsideButton(DependencyObject src, DependencyObject stop)
    {
        // Walks up from the click source using the visual parent, falling back to the logical
        // parent, and stops at the card holder. ButtonBase also covers toggle buttons such as the
        // route toggle.
        for (DependencyObject? o = src; o is not null && o != stop; o = VisualTreeHelper.GetParent(o) ?? LogicalTreeHelper.GetParent(o))
        {
            if (o is System.Windows.Controls.Primitives.ButtonBase) return true;
        }
        return false;
    }

    /// <summary>
    /// For example, a Paid badge gives "✓ " plus the payment word, then " · " and the total text;
    /// any badge not listed gets the money-bag glyph.
    /// </summary>
    private static string PaymentText(CourierOrderCard c)
    {
        string word = CourierStrings.Table.Get(CourierTextKeys.Payment(c.Payment));
        string glyph = c.Payment switch { CourierPaymentBadge.Paid => "✓ ", CourierPaymentBadge.Pending => "⏳ ", CourierPaymentBadge.CardOnDelivery => "💳 ", _ => "💰 " };
        return glyph + word + " · " + c.TotalText;
    }

    /// <summary>
    /// Only Paid uses the delivered colour; every other payment state uses Warn.
    /// </summary>
    private static Brush PaymentBrush(CourierPaymentBadge p) => p == CourierPaymentBadge.Paid ? Kit.Delivered : Kit.Warn;

    /// <summary>Shared with the detail card: one accent→brush mapping.</summary>
    public static Brush AccentBrush(CourierAccent a) => a switch
    {
        CourierAccent.Delivering      => Kit.Delivering,
        CourierAccent.Warn            => Kit.Warn,
        CourierAccent.AwaitingPickup  => Kit.AwaitingPickup,
        CourierAccent.Delivered       => Kit.Delivered,
        _                             => Kit.Offline,
    };
}
