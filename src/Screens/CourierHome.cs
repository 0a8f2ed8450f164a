/*
 * Runs the courier's main screen: a grid with an SOS banner row, a pending-form row and a stage
 * that shows the tabbed scaffold, a delivery flow view or a proof-of-delivery view. Controller
 * change events, a 30-second timer, navigation intents and tab switches all end in Render, which
 * refuses to nest, loops RenderOnce until no further pass is queued, and then restores keyboard
 * focus. RenderOnce reads the controller's UI state, toasts and consumes notices, asks the
 * navigation object which overlay applies, swaps the stage content and rebuilds the SOS and
 * pending banners. The controller subscription and the timer are active only between Loaded and
 * Unloaded. Sending and clearing an SOS both pass through confirmation dialogs that share one
 * open-dialog flag.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Net;
using Garvora.Core.Support;
using PelneVex.Core;
using PelneVex.Platform;
using PelneVex.Strings;
using PelneVex.Ui;
using Garvora.Delivery.Models;
using Garvora.UI.Controls;
using Garvora.UI.Navigation;
using AutomationProperties = System.Windows.Automation.AutomationProperties;

namespace PelneVex.Screens
{
    /// <summary>
    /// The single home of the courier app: tab navigation, the floating SOS button, the SOS
    /// banner, notices and deep links.
    /// <para>
    /// The controller stays reachable while an order or proof screen replaces this home — this
    /// screen simply stops redrawing then, and rebuilds from the controller's latest state on close.
    /// </para>
    /// </summary>
    public sealed class CourierHome : UserControl
    {
        /// <summary>
        /// Exposed unchanged through the Window property.
        /// </summary>
        private readonly CourierWindow _window;
        /// <summary>
        /// Supplies the Controller, the log used for failed deliveries and the navigator preference
        /// used by Navigate.
        /// </summary>
        private readonly CourierHost _host;
        /// <summary>
        /// Holds which order or proof screen is open and whether a handoff is in progress;
        /// RenderOnce asks it for the overlay on every pass.
        /// </summary>
        private readonly CourierScreenNav _nav = new();

        /// <summary>
        /// Its Content is swapped by ShowTab to the cached view of the selected tab.
        /// </summary>
        private readonly NavigationShell _shell = new();
        /// <summary>
        /// Shown on the stage whenever no overlay applies; its title, actions and banners are
        /// rebuilt by RenderTabs.
        /// </summary>
        private readonly ScreenScaffold _tabs;
        /// <summary>
        /// Cleared and refilled on every RenderBanners call.
        /// </summary>
        private readonly StackPanel _banners = new();
        /// <summary>
        /// Cleared and refilled on every RenderActions call.
        /// </summary>
        private readonly StackPanel _actions = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Has no row set, so it sits in grid row 0; its content is null while no SOS is active.
        /// </summary>
        private readonly ContentControl _sosBanner = new() { Focusable = false, IsTabStop = false };
        /// <summary>
        /// Grid row 1; shows the pending banner only for the order whose flow or proof screen is
        /// open.
        /// </summary>
        private readonly ContentControl _formPending = new() { Focusable = false, IsTabStop = false };
        private readonly ContentControl _stage = new() { Focusable = false, IsTabStop = false };
        /// <summary>
        /// Shares grid row 2 with the stage, so it floats over the right edge of whatever the stage
        /// shows.
        /// </summary>
        private readonly Button _sosFloat;
        /// <summary>
        /// Tab views are created on first visit and kept, so returning to a tab reuses the same
        /// view.
        /// </summary>
        private readonly Dictionary<CourierHomeTab, UserControl> _views = [];
        /// <summary>
        /// Each tick renders; every second tick also pulls from the inbox, so a refresh happens
        /// once a minute.
        /// </summary>
        private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The current overlay views; each is reused while its order id matches and set to null
        /// when another stage is shown.
        /// </summary>
        private DeliveryFlowView? _flow;
        private PodView? _pod;
        /// <summary>
        /// Set by ShowTab and read by RenderTabs to choose the scaffold title.
        /// </summary>
        private CourierHomeTab _tab = CourierHomeTab.Orders;
        private int _ticks;
        /// <summary>
        /// Checked by both the send and clear confirmations, so at most one SOS dialog is open at a
        /// time.
        /// </summary>
        private bool _sosDialogOpen;

        // Render() re-entrancy guard: one render at time, and a re-entrant call queues the next
        // pass instead of nesting into this one; the focus snapshot is taken once around the
        // whole pass.
        private bool _rendering;
        /// <summary>
        /// Cleared at the start of each pass, so only a request made during that pass causes
        /// another one.
        /// </summary>
        private bool _renderAgain;

        /// <summary>
        /// Only builds the tree; nothing is subscribed to the controller until Loaded.
        /// </summary>
        public CourierHome(CourierWindow window, CourierHost host)
        {
            _window = window;
            _host = host;

            // Orders / map / shift / settings.
            foreach (CourierHomeTab tab in CourierHomeTabs.All)
                _shell.Items.Add(tab switch
                {
                    CourierHomeTab.Orders => new NavItem(CourierHomeTabs.TestId(tab), CourierStrings.TabOrders, "orders"),
                    CourierHomeTab.Map => new NavItem(CourierHomeTabs.TestId(tab), CourierStrings.TabMap, "map"),
                    CourierHomeTab.Shift => new NavItem(CourierHomeTabs.TestId(tab), CourierStrings.TabEarnings, "earnings"),
                    _ => new NavItem(CourierHomeTabs.TestId(tab), CourierStrings.TabSettings, "settings")
                });
            // Passes the selected item's test id, or null, to ShowTab; an id matching no tab
            // yields the enum's default value there.
            _shell.SelectionChanged += (_, e) => ShowTab(e.Item2?.TestId);
            // Placeholder until the first tab is selected and ShowTab assigns a real view.
            _shell.Content = new ContentControl();

            _tabs = new ScreenScaffold
            {
                Title = CourierStrings.AppTitle,
                Actions = _actions,
                Banners = _banners,
                Content = _shell
            };

            // SOS is sent only after a confirmation.
            _sosFloat = Kit.Button("SOS", () => _ = ConfirmSosAsync(),
                ButtonKind.Danger, true, false);
            // Width and height are both set so the button stays a square touch target.
            _sosFloat.MinWidth = 56;
            _sosFloat.MinHeight = 56; // at least 48 dip
            _sosFloat.FontWeight = FontWeights.Bold;
            _sosFloat.HorizontalAlignment = HorizontalAlignment.Right;
            _sosFloat.VerticalAlignment = VerticalAlignment.Center;
            _sosFloat.Margin = new Thickness(0, 0, 12, 0);
            _sosFloat.ToolTip = CourierStrings.SosSend;
            AutomationProperties.SetName(_sosFloat, CourierStrings.SosSend);
            // The header variant of this button uses a different test id, so tests can tell the
            // two apart.
            _sosFloat.TestId("sos-button");

            // Rows are: SOS banner (auto), pending banner (auto), then the stage taking the
            // remaining height.
            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_formPending, 1);
            Grid.SetRow(_stage, 2);
            Grid.SetRow(_sosFloat, 2);
            root.Children.Add(_sosBanner);
            root.Children.Add(_formPending);
            root.Children.Add(_stage);
            root.Children.Add(_sosFloat);
            // The stage starts on the tabs; RenderOnce swaps it when an overlay applies.
            _stage.Content = _tabs;
            Content = root;

            _tick.Tick += (_, _) =>
            {
                // Pre-increment makes the first tick 1, which renders without refreshing; tick 2
                // refreshes and renders.
                if (++_ticks % 2 == 0) Controller.RefreshFromInbox();
                Render();
            };

            // Preview (tunnelling) so the shortcuts work even when a child control has focus and
            // would handle the key.
            PreviewKeyDown += OnKey;
            // Loaded can fire again after the control is re-added, which is why subscription is
            // paired with the Unloaded handler and the tab is selected only when none is.
            Loaded += (_, _) =>
            {
                Controller.Changed += OnChanged;
                _tick.Start();
                // Selecting only when nothing is selected keeps the courier's current tab across
                // unload and reload.
                if (_shell.SelectedItem == null) _shell.Select(CourierHomeTabs.TestId(CourierHomeTab.Orders));
                Render();
            };
            Unloaded += (_, _) =>
            {
                // Unsubscribing here stops a removed screen from rendering and avoids a second
                // subscription on the next Loaded.
                Controller.Changed -= OnChanged;
                _tick.Stop();
            };
        }

        public CourierHost Host => _host;
        public CourierWindow Window => _window;
        public CourierController Controller => _host.Controller;
        /// <summary>
        /// Current UTC time in Unix milliseconds; used as "now" by the navigation sync, the flow
        /// view and the orders projection.
        /// </summary>
        public long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public bool PodBusy => _nav.PodBusy;

        // The scaffold that owns the active screen — the parent the toasts and dialogs anchor to.
        public ScreenScaffold CurrentScaffold => _stage.Content switch
        {
            DeliveryFlowView f => f.Scaffold,
            PodView p => p.Scaffold,
            _ => _tabs
        };

        /// <summary>
        /// The state argument is ignored: Render rereads Controller.Ui, so a queued render sees the
        /// latest state, not this snapshot.
        /// </summary>
        private void OnChanged(CourierUiState state)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Queued asynchronously when raised off the UI thread; several changes queue
                // several renders, and each reads the current state.
                _ = Dispatcher.BeginInvoke(new Action(Render));
                return;
            }

            Render();
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            // F5 / Ctrl+R force-refresh every screen.
            if (e.Key == Key.F5 || (e.Key == Key.R && Keyboard.Modifiers == ModifierKeys.Control))
            {
                // Passes true, unlike the snapshot banner's Refresh button, which passes false.
                Controller.Refresh(true);
                // Marked handled so the key does not also reach the focused child.
                e.Handled = true;
            }
        }

        // ----------------------------------------------------------- navigation intents

        public void OpenOrder(string orderId) { _nav.OpenOrder(orderId); Render(); }
        /// <summary>
        /// Each intent updates the navigation object first, then renders so the stage swaps at
        /// once.
        /// </summary>
        public void CloseOrder() { _nav.CloseOrder(); Render(); }
        public void OpenPod(string orderId) { _nav.OpenPod(orderId); Render(); }

        /// <summary>Closes the proof screen unless it is still handing the delivery off — see
        /// <see cref="CourierScreenNav.PodBusy"/>.</summary>
        public void ClosePod() { if (_nav.ClosePod()) Render(); }

        /// <summary>
        /// Does not render itself; the redraw comes from the controller's Changed event or the next
        /// timer tick.
        /// </summary>
        public void Take(CourierOrder order) => Controller.TakeOrder(order);

        public void ReturnOrder(CourierOrder order)
        {
            // The order is returned before the flow screen closes, so the closing render already
            // sees the returned state.
            Controller.ReturnOrder(order);
            CloseOrder();
        }

        public void ToggleRoute(string orderId) => Controller.ToggleRouteSelection(orderId);

        public void EnsureTracking() => Controller.EnsureTracking();

        /// <summary>
        /// Marks the proof screen busy, renders, awaits the controller, then ends the busy state
        /// with the outcome and renders again; ClosePod is refused meanwhile.
        /// </summary>
        public async Task CompleteDeliveryAsync(
            CourierOrder order,
            byte[]? photo,
            string? recipient,
            bool leftAtDoor,
            string? pin,
            string method)
        {
            // Must precede the first await so a close request during the handoff is already
            // refused.
            _nav.BeginPod();
            Render();
            bool completed;
            try
            {
                completed = await Controller.CompleteDeliveryAsync(order, photo, recipient, leftAtDoor, pin, method);
            }
            catch (Exception e)
            {
                _host.Log.Warn("courier", "вручение: " + e.Message, e);
                // Any exception counts as not completed, so EndPod is still reached and the busy
                // state always ends.
                completed = false;
            }

            // The outcome decides what the navigation object does next with the proof screen; the
            // following render shows that.
            _nav.EndPod(completed);
            Render();
        }

        /// <summary>Opens the preferred installed navigator with the first destination shape it
        /// accepts.</summary>
        public void Navigate(CourierNavTarget target)
            => UriLauncher.OpenFirst(target.Candidates(_host.Prefs.NavApp));

        /// <summary>Dials the given <c>tel:</c> URI; with no telephony app the number is
        /// surfaced for manual dialling instead of a dead tap.</summary>
        public void Dial(string telUri)
        {
            // Open is tried only when CanOpen agrees; if either returns false, the number is
            // toasted instead.
            if (UriLauncher.CanOpen(telUri) && UriLauncher.Open(telUri))
            {
                return;
            }

            // Anchor to the current screen.
            var number = telUri["tel:".Length..];
            GarvoraToasts.Show(CurrentScaffold, "📞 " + number);
        }

        /// <summary>Opens an external link.</summary>
        public void OpenUri(string uri) => UriLauncher.Open(uri);

        /// <summary>
        /// Anchored to CurrentScaffold, so over a flow or proof screen the toast appears on that
        /// screen rather than on the hidden tabs.
        /// </summary>
        public void Toast(string text) => GarvoraToasts.Show(CurrentScaffold, text);

        // ----------------------------------------------------------- SOS

        private void ToggleShift(bool online)
        {
            // Called by the shift checkbox with its new checked state.
            if (online) Controller.GoOnline(); else Controller.GoOffline();
        }

        private async Task ConfirmSosAsync()
        {
            // A second tap while any SOS dialog is open is ignored.
            if (_sosDialogOpen) return;
            _sosDialogOpen = true;
            try
            {
                // A cancelled or dismissed dialog returns false here and leaves without sending;
                // the finally still clears the flag.
                if (!await GarvoraDialogs.ShowAsync(CurrentScaffold, new GarvoraDialog
                {
                    Title = CourierStrings.SosConfirmTitle,
                    Content = new TextBlock
                    {
                        Text = CourierStrings.SosConfirmBody,
                        TextWrapping = TextWrapping.Wrap
                    },
                    PrimaryText = CourierStrings.SosSend,
                    SecondaryText = CourierStrings.Cancel,
                    IsDestructive = true,
                    PrimaryTestId = "sos-confirm-send"
                })) return;

                // SOS dispatch order: distress signal → back online → emergency dialler.
                Controller.TriggerSos();
                // Going online happens only when currently offline.
                if (!Controller.Ui.Online) Controller.GoOnline();

                // With no dialler available, Dial falls back to a toast showing the number.
                Dial("tel:" + UriLauncher.EmergencyNumber());
            }
            finally
            {
                // Runs whether the dialog was confirmed, cancelled or threw, so the SOS buttons
                // never stay locked.
                _sosDialogOpen = false;
            }
        }

        /// <summary>
        /// Same guard and flag as the send dialog; ClearSos runs only on confirmation.
        /// </summary>
        private async Task ConfirmClearSosAsync()
        {
            if (_sosDialogOpen) return;
            _sosDialogOpen = true;
            try
            {
                if (await GarvoraDialogs.ShowAsync(CurrentScaffold, new GarvoraDialog
                {
                    Title = CourierStrings.SosClearTitle,
                    Content = new TextBlock
                    {
                        Text = CourierStrings.SosClearBody,
                        TextWrapping = TextWrapping.Wrap
                    },
                    PrimaryText = CourierStrings.SosClearConfirm,
                    SecondaryText = CourierStrings.Cancel,
                    PrimaryTestId = "sos-confirm-clear"
                }))
                {
                    Controller.ClearSos();
                }
            }
            finally
            {
                _sosDialogOpen = false;
            }
        }

        private void ShowTab(string? testId)
        {
            // An id matching no tab, including null, yields the enum's default value through
            // FirstOrDefault.
            _tab = CourierHomeTabs.All.FirstOrDefault(t => CourierHomeTabs.TestId(t) == testId);
            // The switch below maps any tab other than Orders, Map and Shift to the settings view,
            // matching the shell items built in the constructor.
            if (!_views.TryGetValue(_tab, out var view))
            {
                view = _tab switch
                {
                    CourierHomeTab.Orders => new OrdersView(this),
                    CourierHomeTab.Map => new RouteMapView(this),
                    CourierHomeTab.Shift => new EarningsView(),
                    _ => new SettingsView(this)
                };
                // Cached so the view's own state survives switching away and back.
                _views[_tab] = view;
            }

            // Shell content is changed first so RenderTabs, reached through Render, dispatches to
            // the new view.
            _shell.Content = view;
            Render();
        }

        public void Render()
        {
            // A call made during a pass only flags another pass; the running loop performs it.
            if (_rendering)
            {
                _renderAgain = true;
                return;
            }

            _rendering = true;
            // Captured before anything is rebuilt, while the old focused control still exists.
            var focusAnchor = FocusAnchor();
            // Kept to compare after the passes; a different stage object means the screen changed.
            object? stage = _stage.Content;
            try
            {
                do
                {
                    _renderAgain = false;
                    // Loops so that renders requested from inside RenderOnce, for example by a
                    // toast or a controller call, run here instead of nesting.
                    RenderOnce();
                } while (_renderAgain);
            }
            finally
            {
                // Reset in finally so an exception in one pass does not block every later render.
                _rendering = false;
            }

            // Focus is handled once per Render call, not once per pass.
            KeepFocus(focusAnchor, !ReferenceEquals(stage, _stage.Content));
        }

        /// <summary>The focused element, when it is inside this screen: the <c>automation-id</c> it
        /// is recreated by (an empty string when it has none), or null when focus is outside.</summary>
        private object? FocusAnchor()
        {
            // Returns null when nothing focusable has focus or focus is outside this screen.
            if (Keyboard.FocusedElement is not DependencyObject focused || !IsInside(this, focused))
            {
                return null;
            }

            // An empty string still marks focus as inside, so a restore is attempted even without
            // an id to match.
            return AutomationProperties.GetAutomationId(focused) ?? "";
        }

        // Renders recreate every widget, and focus dies with the control under it — so while
        // someone is filling in a form every background refresh would dump the keyboard back into
        // the document (client report: "а клавиатура что-то не работает"). Re-press the focused
        // control's twin after the tree settles.
        private void KeepFocus(object? anchor, bool screenChanged)
        {
            // Focus outside and the same screen: nothing to repair.
            if (anchor is null && !screenChanged)
            {
                return;
            }

            // Loaded priority runs after layout, so recreated controls are in the tree and visible
            // when searched.
            _ = Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                // A hidden screen (for example, replaced in the window) keeps its hands off focus.
                if (!IsVisible)
                {
                    return;
                }

                // A control grabbed this gap for itself: leave it alone. A focus left behind inside
                // this screen but now hidden is not such a control — skipping it on that count would
                // strand the keyboard in the hidden surface, which is exactly what this restore
                // exists to repair.
                if (Keyboard.FocusedElement is DependencyObject fe && IsInside(this, fe)
                    && (fe is not UIElement fu || fu.IsVisible))
                {
                    return;
                }

                // Prefer the id recreated twin.
                if (!screenChanged && anchor is string id && id.Length > 0
                    && FindById(this, id) is { } twin
                    && twin.Focus())
                {
                    return;
                }

                (_stage.Content as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }));
        }

        /// <summary>
        /// Walks upward using the visual parent for Visual and Visual3D nodes and the logical
        /// parent otherwise, so focus inside content elements is still traced.
        /// </summary>
        private static bool IsInside(DependencyObject root, DependencyObject node)
        {
            for (DependencyObject? n = node; n != null; n = n is Visual or System.Windows.Media.Media3D.Visual3D
                     ? VisualTreeHelper.GetParent(n) : LogicalTreeHelper.GetParent(n))
            {
                // Reaching the root by reference means the node lies inside it; running out of
                // parents means it does not.
                if (ReferenceEquals(n, root))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first, pre-order search over the visual tree returning the first visible,
        /// focusable element with the id.
        /// </summary>
        private static UIElement? FindById(DependencyObject root, string id)
        {
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(root); i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                // A match that is hidden or not focusable is skipped, but its children are still
                // searched.
                if (child is UIElement { IsVisible: true, Focusable: true } el
                    && AutomationProperties.GetAutomationId(child) == id)
                {
                    return el;
                }

                if (FindById(child, id) is { } hit)
                {
                    return hit;
                }
            }

            return null;
        }

        private void RenderOnce()
        {
            // A snapshot; reread after consuming a notice so later steps do not see it again.
            var ui = Controller.Ui;
            var now = NowMs;

            if (ui.Notice is { } notice)
            {
                // The notice is toasted once and then consumed, so the next pass does not toast it
                // again.
                Toast(CourierStrings.Table.Get(CourierTextKeys.Notice(notice)));
                Controller.ConsumeNotice();
                ui = Controller.Ui;
            }

            // Sync updates navigation for the current state; any value it returns is toasted as a
            // notice.
            if (_nav.Sync(ui, now) is { } vanished)
            {
                Toast(CourierStrings.Table.Get(CourierTextKeys.Notice(vanished)));
            }

            // A deep link the navigator could not present is surfaced as a toast.
            if (_nav.PresentDeepLink(Controller) is { } deepLink)
            {
                // Toasted when the navigation object returns a deep link it could not present.
                Toast(CourierStrings.Table.Get(CourierTextKeys.DeepLinkUnavailable(deepLink)));
            }

            // Decides which of the three stage contents this pass shows.
            var overlay = _nav.Overlay(ui, now);
            // The proof branch needs a proof order id; without one the flow branch or the tabs are
            // tried.
            if (overlay == CourierOverlay.Proof && _nav.PodOrderId is { } podOrderId)
            {
                // A new view only when the order changes; otherwise the existing view and its
                // state are kept.
                if (_pod?.OrderId != podOrderId)
                {
                    _pod = new PodView(this, podOrderId);
                }

                _flow = null;
                // Assigned only on change, so an unchanged stage is not reloaded on every pass.
                if (!ReferenceEquals(_stage.Content, _pod))
                {
                    _stage.Content = _pod;
                }

                _pod.Render(ui);
            }
            else if (overlay == CourierOverlay.Flow && _nav.SelectedOrderId is { } orderId)
            {
                // Same reuse rule as the proof view: a new flow view only when the selected order
                // changes.
                if (_flow?.OrderId != orderId) _flow = new DeliveryFlowView(this, orderId);
                _pod = null;
                if (!ReferenceEquals(_stage.Content, _flow))
                    _stage.Content = _flow;
                _flow.Render(ui, now);
            }
            else
            {
                // Both overlay views are dropped, so reopening an order builds a fresh view.
                _flow = null;
                _pod = null;
                if (!ReferenceEquals(_stage.Content, _tabs))
                    _stage.Content = _tabs;
                RenderTabs(ui, now);
            }

            // Whether an overlay is showing decides the floating SOS button's visibility.
            RenderSos(ui, overlay != CourierOverlay.None);

            // Only flow and proof screens have a form order; on the tabs this is null and row 1 is
            // emptied.
            var formOrderId = overlay switch
            {
                CourierOverlay.Flow => _nav.SelectedOrderId,
                CourierOverlay.Proof => _nav.PodOrderId,
                _ => null
            };
            // Row 1 shows only the open order's pending entry; on the tabs, RenderBanners lists
            // every entry in the scaffold instead.
            _formPending.Content = formOrderId != null && ui.PendingActions.TryGetValue(formOrderId, out var e)
                ? PendingBanner(e)
                : null;
        }

        private void RenderTabs(CourierUiState ui, long now)
        {
            // Any tab not listed, including Orders, uses the app title.
            _tabs.Title = _tab switch
            {
                CourierHomeTab.Map => CourierStrings.RouteTitle,
                CourierHomeTab.Shift => CourierStrings.EarningsTitle,
                CourierHomeTab.Settings => CourierStrings.SettingsTitle,
                _ => CourierStrings.AppTitle
            };

            // Actions and banners are rebuilt on every tab render, not only when the state
            // changes.
            RenderActions(ui);
            RenderBanners(ui);

            switch (_shell.Content)
            {
                // Loading with no orders yet replaces the orders view's content with a loading
                // box; this case must come before the plain OrdersView case.
                case OrdersView o when ui.Loading && ui.Orders.Count == 0:
                    o.Content = new LoadingBox();
                    break;
                case OrdersView o:
                    // Once orders exist, loading or not, the view renders them normally.
                    o.Render(ui, now);
                    break;
                case RouteMapView m:
                    m.Render(ui);
                    break;
                case EarningsView e:
                    e.Render(ui);
                    break;
                case SettingsView s:
                    s.Render(ui);
                    break;
            }
        }

        private void RenderActions(CourierUiState ui)
        {
            // Cleared first because every child is recreated on each render.
            _actions.Children.Clear();

            // Socket health dot.
            var connected = ui.Socket == WsState.Connected;
            // Green-or-red state follows only whether the socket state equals Connected; every
            // other state shows as offline.
            var dot = new System.Windows.Shapes.Ellipse
            {
                Width = 10,
                Height = 10,
                Fill = connected ? Kit.Online : Kit.Offline,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = connected ? CourierStrings.Live : CourierStrings.Offline
            };
            _actions.Children.Add(dot);

            // SOS next to the global actions, with its own confirmation, while no SOS is active.
            if (ui.Sos?.Active != true)
            {
                // The header SOS button is hidden while an SOS is active, matching the floating
                // button rule.
                var sos = Kit.IconButton("\uE7BA", CourierStrings.SosSend, () => _ = ConfirmSosAsync());
                sos.Foreground = Kit.Sos;
                _actions.Children.Add(sos.TestId("sos-header-button"));
            }

            // ToggleShift receives the checkbox's new state; IsChecked mirrors ui.Online on every
            // render.
            var shift = new ActionCheckBox(ToggleShift)
            {
                Content = ui.Online ? CourierStrings.OnShift : CourierStrings.OffShift,
                IsChecked = ui.Online,
                MinHeight = 40,
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            // The accessible name stays the on-shift label while the visible Content switches
            // between the two states.
            AutomationProperties.SetName(shift, CourierStrings.OnShift);
            _actions.Children.Add(shift.TestId("shift-toggle"));

            // Same forced refresh as the F5 and Ctrl+R shortcut.
            _actions.Children.Add(Kit.IconButton("\uE72C", CourierStrings.Refresh, () => Controller.Refresh(true)));
        }

        private void RenderBanners(CourierUiState ui)
        {
            // Cleared first; snapshot, tracking and pending banners are all rebuilt below.
            _banners.Children.Clear();

            // Two separate service notices: the dispatch-data snapshot and the tracking grant.
            var view = OrdersProjection.Of(ui, NowMs);

            // The cached snapshot banner — the courier needs to see when that data was last
            // confirmed before acting on it, with its own Refresh back to live sync.
            if (view.SnapshotBanner)
            {
                var text = new StackPanel();
                text.Children.Add(Kit.Text(
                    CourierStrings.YcSnapshotTitle,
                    "Garvora.Text.Caption", null, true, true));
                text.Children.Add(Kit.Caption(CourierStrings.YcSnapshotBody));

                // The instant the data was last confirmed, so the courier knows how stale the
                // snapshot is.
                var timestampText = view.SnapshotAtMs is { } snapshotAt
                    ? CourierStrings.YcSnapshotDataAt(Kit.Clock(snapshotAt))
                    : CourierStrings.YcSnapshotNever;
                text.Children.Add(Kit.Caption(timestampText).TestId("yc-snapshot-timestamp"));

                // Passes false, unlike the header and keyboard refresh, which pass true.
                var refresh = Kit.Button(CourierStrings.Refresh, () => Controller.Refresh(false));
                refresh.VerticalAlignment = VerticalAlignment.Center;
                var content = Kit.Group(
                    Kit.Banner(Kit.Split(text, refresh.TestId("yc-snapshot-refresh")), Kit.AwaitingPickup),
                    CourierStrings.YcSnapshotTitle);
                _banners.Children.Add(content.TestId("yc-snapshot-banner"));
            }

            // No background tracking allowed — the courier sees why and gets a way to grant it.
            if (view.TrackingGrantCta)
            {
                var grant = Kit.Button(CourierStrings.GrantLocation,
                    () => CourierLocation.OpenSettings());
                grant.VerticalAlignment = VerticalAlignment.Center;
                var grantText = Kit.Text("📍 " + CourierStrings.TrackingOffHint, "Garvora.Text.Caption", wrap: true);
                grantText.VerticalAlignment = VerticalAlignment.Center;
                var content = Kit.Group(
                    Kit.Banner(Kit.Split(grantText, grant.TestId("tracking-off-grant")), Kit.Warn),
                    CourierStrings.TrackingOffHint);
                _banners.Children.Add(content.TestId("tracking-off-banner"));
            }

            // Every pending entry appears here, not only the open order's.
            foreach (var entry in ui.PendingActions.Values)
                _banners.Children.Add(PendingBanner(entry));
        }

        // The fate of a form write the connection dropped is unknown, so the entry is shown
        // with a way to re-check the order's state.
        private UIElement PendingBanner(CourierPending.Entry entry)
        {
            var orderId = entry.Order.OrderId;
            // Invariant culture keeps the number free of locale digit grouping, e.g. 1042 gives
            // "#1042"; a missing number shows a dash.
            var orderNumberText = entry.Order.OrderNumber?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "—";
            var text = Kit.Text(
                $"#{orderNumberText} · {CourierStrings.Table.Get(CourierTextKeys.PendingTitle(entry))}",
                "Garvora.Text.Caption", wrap: true);
            text.VerticalAlignment = VerticalAlignment.Center;
            var check = Kit.Button(CourierStrings.CheckOrderState,
                () => Controller.RecheckPending(orderId),
                enabled: !entry.Sending);
            check.VerticalAlignment = VerticalAlignment.Center;
            // A spinner while sending, otherwise a static icon.
            UIElement progress = entry.Sending
                ? new Spinner { Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center }
                : new GarvoraIcon { Glyph = "\uE7BA", Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            // The icon is docked left and the text, added last, fills the remaining width.
            var row = new DockPanel();
            DockPanel.SetDock(progress, Dock.Left);
            row.Children.Add(progress);
            row.Children.Add(text);
            // The group's accessible label reuses the banner text.
            var content = Kit.Group(Kit.Banner(Kit.Split(row, check.TestId($"pending-action-check-{orderId}")), Kit.AwaitingPickup), text.Text);
            content.Margin = new Thickness(12, 4, 12, 0);
            // Test ids include the order id, so each pending banner and its check button can be
            // found separately.
            return content.TestId($"pending-action-banner-{orderId}");
        }

        // The SOS banner shows while an SOS is active. The floating SOS button shows only over
        // an open order or proof screen, and not while an SOS is active.
        private void RenderSos(CourierUiState ui, bool overlay)
        {
            // A missing SOS state counts as not active.
            var active = ui.Sos?.Active == true;

            if (active)
            {
                var alert = new TextBlock
                {
                    Text = "🆘 " + CourierStrings.SosActiveBanner,
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
                // The clear action is confirmed through ConfirmClearSosAsync, never cleared
                // directly.
                var clear = new Button
                {
                    Content = CourierStrings.SosClearAction,
                    MinHeight = 48,
                    Padding = new Thickness(14, 6, 14, 6),
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                AutomationProperties.SetName(clear, CourierStrings.SosClearAction);
                clear.Click += (_, _) => _ = ConfirmClearSosAsync();
                var row = Kit.Split(alert, clear.TestId("sos-clear-button"));
                _sosBanner.Content = Kit.Group(new Border
                {
                    Background = Kit.Sos,
                    Padding = new Thickness(12, 8, 12, 8),
                    Child = row
                }, CourierStrings.SosActiveBanner).TestId("sos-active-banner");
            }
            else
            {
                // Clearing the content collapses row 0, since its height is Auto.
                _sosBanner.Content = null;
            }

            // Visible only when an overlay is showing and no SOS is active; for example, an active
            // SOS over an order screen hides it.
            _sosFloat.Visibility = active || !overlay ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Starts a fresh navigation session.</summary>
        public void ResetNavigation()
        {
            // Does not render; the next Render call shows the reset state.
            _nav.Reset();
        }
    }
}
