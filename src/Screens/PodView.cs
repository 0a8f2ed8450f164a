/*
 * Runs the proof-of-delivery screen for one order. The screen collects a camera photo, a recipient
 * name, a left-at-door flag, a PIN and a payment section chosen by the order's cash-on-delivery
 * plan. Render reads the order from CourierUiState and keeps a local PodPayment.State, which is
 * reset when the order's state key changes. It projects that state, the photo and the busy flag
 * into a CourierPodView, which enables or disables confirm. Camera events and payment controls
 * feed back into rendering. ConfirmAsync sends the last projected order and emitted method, with
 * the trimmed text fields, to CompleteDeliveryAsync.
 */
namespace PelneVex.Screens;

using System.Windows.Automation;
using PelneVex;
using PelneVex.Core;
using PelneVex.Strings;
using PelneVex.Ui;
using System.Windows;
using System.Windows.Controls;
using Garvora.Delivery.Models;
using Garvora.Delivery.Pod;
using Garvora.Delivery.Windows.Pod;
using Garvora.UI;
using Garvora.UI.Controls;

// Host-owned proof: photo/PIN/left-at-door draft over the core's
// PodPayment method+emit rule.
public sealed class PodView : UserControl
{
    readonly CourierHome _home;
    readonly string _orderId;
    readonly ScreenScaffold _scaffold;
    readonly PodCameraView _camera;
    readonly TextBox _recipient;
    readonly ActionCheckBox _leftAtDoor;
    readonly TextBox _pin;
    readonly TextBlock _pinHint;
    readonly ContentControl _payment;
    readonly ContentControl _summary;
    readonly LoadingButton _confirm;

    /// <summary>
    /// Payment choice and acknowledgment for this screen; always replaced through PodPayment
    /// functions, never edited in place.
    /// </summary>
    PodPayment.State _state = new(null, false);
    /// <summary>
    /// Key of the last rendered order and plan; null until the first Render that finds the order,
    /// so that render never resets _state.
    /// </summary>
    PodPayment.StateKey? _key;
    /// <summary>
    /// Latest projection; ConfirmAsync works from this snapshot rather than re-reading the UI
    /// state.
    /// </summary>
    CourierPodView? _view;
    (PodPayment.StateKey Key, PodPayment.State State, bool Photo, CodCollection Plan)?
        _rendered;
    /// <summary>
    /// The value ConfirmAsync sends, written only by the checkbox callback below.
    /// </summary>
    bool _leftAtDoorValue;

    public PodView(CourierHome home, string orderId)
    {
        _home = home;
        _orderId = orderId;

        _camera = new PodCameraView
        {
            ShutterText = CourierStrings.TakePhoto,
            RetakeText = CourierStrings.RetakePhoto,
            FromFileText = CourierStrings.PodFromFile,
            OpenSettingsText = CourierStrings.PodOpenCameraSettings,
            NoCameraText = CourierStrings.PodNoCamera,
            NoAccessText = CourierStrings.PodNoCameraAccess,
            UnavailableText = CourierStrings.PodCameraUnavailable,
            FileErrorText = CourierStrings.PodFileError,
            FileDialogTitle = CourierStrings.PodFileDialogTitle,
            FileFilterName = CourierStrings.PodFileFilterName,
            MinHeight = 260,
        };
        // Taking or clearing a photo re-renders with the current UI state so HasPhoto and
        // CanConfirm follow the camera.
        _camera.PhotoTaken += _ => Render(_home.Controller.Ui);
        _camera.PhotoCleared += () => Render(_home.Controller.Ui);

        _recipient = new TextBox { MinHeight = 36 };

        _leftAtDoor = new ActionCheckBox(on =>
        {
            _leftAtDoorValue = on;
            _leftAtDoor.IsChecked = on;
        })
        {
            Content = CourierStrings.LeftAtDoor,
            MinHeight = 40,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        _pin = new TextBox { MinHeight = 36 };

        _payment = new ContentControl { Focusable = false, IsTabStop = false };
        _summary = new ContentControl { Focusable = false, IsTabStop = false };

        AutomationProperties.SetName(_recipient, CourierStrings.RecipientName);
        AutomationProperties.SetName(_pin, CourierStrings.EnterPin);

        _confirm = new LoadingButton
        {
            Label = "✅ " + CourierStrings.ConfirmDelivery,
            MinHeight = 52,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Every click goes through ConfirmAsync, which re-checks CanConfirm itself.
        _confirm.Click += async (_, _) => await ConfirmAsync();
        _confirm.TestId("pod-confirm");

        var panel = new StackPanel
        {
            Margin = new Thickness(16, 12, 16, 24),
            MaxWidth = 760,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        panel.Children.Add(_camera);
        panel.Children.Add(Field(CourierStrings.RecipientName, _recipient));
        _leftAtDoor.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(_leftAtDoor);
        var pinField = Field(CourierStrings.EnterPin, _pin, CourierStrings.PodPinOptional);
        // Field appends the hint as its last child when a hint is given, so this cast depends on
        // that order; Render later rewrites the hint text.
        _pinHint = (TextBlock)pinField.Children[^1];
        panel.Children.Add(pinField);
        var divider = new Border { Margin = new Thickness(0, 12, 0, 8) };
        divider.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Divider");
        panel.Children.Add(divider);
        panel.Children.Add(_payment);
        panel.Children.Add(_summary);
        _confirm.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(_confirm);

        _scaffold = new ScreenScaffold
        {
            BackCommand = new RelayCommand(() => home.ClosePod()),
            Content = new ScrollViewer
            {
                Content = panel,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            }
        };
        Content = _scaffold;
    }

    public string OrderId => _orderId;

    public ScreenScaffold Scaffold => _scaffold;

    public void Render(CourierUiState ui)
    {
        // If the order is no longer in the UI state, the screen keeps whatever it last showed.
        var order = ui.OrderById(_orderId);
        if (order is null)
        {
            return;
        }
        var plan = order.CodCollectionPlan();
        var key = PodPayment.StateKeyOf(order, plan);
        // A different key discards the chosen method and acknowledgment. For example, a plan
        // moving from Collect to AskCashier does not carry an earlier "cash" choice over.
        if (_key is { } stored && stored != key)
        {
            _state = new PodPayment.State(null, false);
        }
        _key = key;
        var view = PodProjection.Of(
            order,
            _state,
            _camera.Photo is not null,
            _home.PodBusy);
        _view = view;

        Scaffold.Title = $"{CourierStrings.PodTitle} · #{order.OrderNumber?.ToString(
            System.Globalization.CultureInfo.InvariantCulture) ?? "—"}";
        // These are set before the fingerprint check, so busy and confirm changes still reach the
        // button when the panels are not rebuilt.
        _confirm.IsEnabled = view.CanConfirm;
        _confirm.IsLoading = view.Busy;

        // The panels depend on key, payment state, photo and plan; if all four equal the last
        // rendered tuple, the payment and summary rebuild is skipped.
        var fingerprint = (key, _state, view.HasPhoto, view.Plan);
        if (_rendered is { } last && last.Equals(fingerprint))
        {
            return;
        }
        _rendered = fingerprint;

        // Payment panel: collect / ask cashier / already-paid / none.
        var payment = new StackPanel();
        switch (view.Plan)
        {
            case CodCollection.Collect:
                payment.Children.Add(Kit.Text(
                    $"{CourierStrings.PaymentCollected}: {view.AmountText}",
                    "Garvora.Text.Body",
                    null,
                    true,
                    true));
                // Method ids "cash" and "card-on-delivery" are what PodPayment.SelectMethod stores
                // and what the radios compare against.
                var cash = Method("cash", CourierStrings.CollectCash)
                    .TestId("pod-method-cash");
                var card = Method("card-on-delivery", CourierStrings.CollectCard)
                    .TestId("pod-method-card");
                payment.Children.Add(Kit.Row(16, cash, card));
                // Toggling changes _state and triggers a full home render; the changed state
                // alters the fingerprint, so the panels are rebuilt with the new check state.
                var ack = new ActionCheckBox(on =>
                {
                    _state = PodPayment.Acknowledge(_state, on);
                    _home.Render();
                })
                {
                    Content = $"{CourierStrings.PodCollectAck}: {view.AmountText}",
                    IsChecked = _state.Acknowledged,
                    MinHeight = 40,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 6, 0, 0)
                };
                AutomationProperties.SetName(ack, CourierStrings.PodCollectAck);
                payment.Children.Add(ack.TestId("pod-ack"));
                break;
            case CodCollection.AskCashier:
                payment.Children.Add(Kit.Text(
                    $"{CourierStrings.CollectOnDelivery}: {CourierStrings.AskCashier}",
                    "Garvora.Text.Body",
                    null,
                    true,
                    true));
                break;
            // Only a Nothing plan marked paid shows the already-paid line; an unpaid Nothing and
            // any other plan fall to the default.
            case CodCollection.Nothing { Paid: true }:
                payment.Children.Add(Kit.Text("✓ " + CourierStrings.AlreadyPaid,
                    "Garvora.Text.Body",
                    Kit.Delivered,
                    false,
                    true));
                break;
            default:
                payment.Children.Add(Kit.Text(
                    CourierStrings.NoPaymentDue,
                    "Garvora.Text.Body",
                    null,
                    true,
                    true));
                break;
        }
        _payment.Content = payment;

        // With no selected method, or no text key for it, the summary shows the amount without a "
        // · method" suffix.
        var methodKey = CourierTextKeys.PodMethod(_state.SelectedMethod);
        var methodLabel = methodKey is null ? null :
            CourierStrings.Table.Get(methodKey);
        var paymentSummary = view.Plan switch
        {
            CodCollection.Collect => $"💵 {CourierStrings.PaymentCollected}: " +
                view.AmountText +
                (methodLabel is null ? "" : " · " + methodLabel),
            CodCollection.AskCashier =>
                $"💵 {CourierStrings.CollectOnDelivery}: " + CourierStrings.AskCashier,
            CodCollection.Nothing { Paid: true } =>
                "💵 ✓ " + CourierStrings.AlreadyPaid,
            _ => "💵 " + CourierStrings.NoPaymentDue
        };
        // The hint text follows the order's PinRequired flag.
        _pinHint.Text = order.PinRequired ? CourierStrings.PodPinRequiredHint : CourierStrings.PodPinOptional;
        _summary.Content = Kit.Card(Kit.Column(
            Kit.Caption(paymentSummary),
            Kit.Caption(
                "📷 " + (view.HasPhoto ? "✓" : CourierStrings.PodNoPhoto)),
            Kit.Caption("🔑 " + (order.PinRequired ? CourierStrings.PodPinRequiredLabel : "PIN: " + CourierStrings.PodPinOptional))));
    }

    RadioButton Method(string method, string label)
    {
        // The group name includes the order id, so radio groups of different orders stay separate.
        var radio = new RadioButton
        {
            Content = label,
            GroupName = "pod-method-" + _orderId,
            IsChecked = _state.SelectedMethod == method,
            MinHeight = 40,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        radio.Checked += (_, _) =>
        {
            // A Checked event for the method already in state makes no state change and no render.
            if (_state.SelectedMethod == method)
            {
                return;
            }
            _state = PodPayment.SelectMethod(_state, method);
            // Re-render after the RadioButton's own checked routing settles.
            Dispatcher.BeginInvoke(() => _home.Render());
        };
        return radio;
    }

    async Task ConfirmAsync()
    {
        // Returns without completing when there is no projection yet or the latest one does not
        // allow confirming.
        var view = _view;
        if (view is null || !view.CanConfirm)
        {
            return;
        }
        // Blank or whitespace input becomes null; other input is trimmed, so "  Ana " is sent as
        // "Ana".
        var recipient = string.IsNullOrWhiteSpace(_recipient.Text)
            ? null
            : _recipient.Text.Trim();
        var pin = string.IsNullOrWhiteSpace(_pin.Text) ? null : _pin.Text.Trim();
        // The order and emitted method come from the last projection, not from a fresh lookup.
        await _home.CompleteDeliveryAsync(
            view.Order,
            _camera.Photo,
            recipient,
            _leftAtDoorValue,
            pin,
            view.EmittedMethod);
    }

    /// <summary>
    /// Builds a caption, then the box, then the optional hint as the last child; the constructor's
    /// hint lookup relies on that order.
    /// </summary>
    static StackPanel Field(string label, TextBox box, string? hint = null)
    {
        var panel = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
        panel.Children.Add(Kit.Caption(label));
        box.Margin = new Thickness(0, 2, 0, 0);
        panel.Children.Add(box);
        if (hint is not null)
        {
            panel.Children.Add(Kit.Caption(hint));
        }
        return panel;
    }
}
