/*
 * Builds the courier settings page in code: navigator choice, location sharing, start with
 * Windows, language, theme and size, the version, and sign-out. Navigator and sharing changes go
 * straight to the host preferences. The three appearance combos share Apply, which saves them
 * through the window's UiPreferences and applies the theme. The autostart checkbox stays disabled
 * until Loaded reads the real state from CourierAutostart, and every toggle is followed by another
 * read. Render only refreshes the courier name line.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Auth;
using PelneVex.Core;
using PelneVex.Platform;
using PelneVex.Strings;
using PelneVex.Ui;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using Garvora.UI.Preferences;
using Garvora.UI.Strings;
using Garvora.UI.Theme;

namespace PelneVex.Screens;

/// <summary>Настройки курьера: навигатор, геопередача, оформление (общие с десктопом — UiPreferences).</summary>
public sealed class SettingsView : UserControl {
    /// <summary>
    /// Order matters: each language's combo index is its position plus one, because index 0 is the
    /// system-language item.
    /// </summary>
    static readonly string[] Languages = ["en", "ru", "ka"];
    readonly CourierHome _home;
    readonly ActionCheckBox _autostart;
    readonly TextBlock _autostartHint;
    readonly TextBlock _name;

    public SettingsView(CourierHome home) {
        _home = home;
        var prefs = home.Host.Prefs;
        var panel = new StackPanel();
        panel.Children.Add(Kit.Title(CourierStrings.SettingsTitle));
        _name = Kit.Muted("");
        panel.Children.Add(_name);

        var nav = new StackPanel();
        nav.Children.Add(Kit.Text(CourierStrings.NavApp, "Garvora.Text.Body", weight: true));
        foreach (var o in SettingsProjection.Of(prefs, home.Controller.Ui).NavApps) {
            var id = o.Id;
            var r = new RadioButton {
                Content = o.Label,
                GroupName = "courier-nav-app",
                IsChecked = o.Selected,
                MinHeight = 40,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // The handler is attached after IsChecked is set, so building the list writes nothing.
            // The comparison skips writes that would not change the preference.
            r.Checked += (_, _) => {
                if (prefs.NavApp != id) prefs.SetNavApp(id);
            };
            nav.Children.Add(r);
        }
        panel.Children.Add(Kit.Card(nav));

        // The callback saves the preference and then mirrors the value onto the same box through
        // ShareBox.
        var share = new ActionCheckBox(on => {
            prefs.SetShareLocation(on);
            ShareBox.IsChecked = on;
        }) {
            Content = CourierStrings.ShareLocation,
            IsChecked = prefs.ShareLocation,
            MinHeight = 40,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        ShareBox = share;
        AutomationProperties.SetName(share, CourierStrings.ShareLocation);
        panel.Children.Add(Kit.Card(share));

        var device = new StackPanel();
        device.Children.Add(Kit.Text(CourierStrings.DeviceSection, "Garvora.Text.Body", weight: true));
        // Disabled until the Loaded handler fills in the current state. The task is discarded and
        // ShowAutostart reports the result.
        _autostart = new ActionCheckBox(on => _ = SetAutostartAsync(on)) {
            Content = CourierStrings.DeviceAutostart,
            MinHeight = 40,
            VerticalContentAlignment = VerticalAlignment.Center,
            IsEnabled = false,
        };
        AutomationProperties.SetName(_autostart, CourierStrings.DeviceAutostart);
        device.Children.Add(_autostart.TestId("settings-device-autostart"));
        _autostartHint = Kit.Caption(CourierStrings.DeviceAutostartHint);
        device.Children.Add(_autostartHint);
        panel.Children.Add(Kit.Card(device));

        var look = new StackPanel();
        var cur = home.Window.UiPreferences.Load();
        var lang = new ComboBox {
            MinWidth = 260,
            Margin = new Thickness(0, 2, 0, 10),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        lang.Items.Add(new ComboBoxItem { Content = UiStrings.LanguageSystem, Tag = null });
        foreach (var l in Languages)
            lang.Items.Add(new ComboBoxItem { Content = GarvoraLanguage.Of(l)?.Name ?? l, Tag = l });
        // For example, a saved "ru" gives IndexOf 1, so index 2. A saved code not in Languages
        // gives -1 + 1 = 0, which falls back to the system item.
        lang.SelectedIndex = cur.Language is { } sv ? Array.IndexOf(Languages, sv) + 1 : 0;
        AutomationProperties.SetName(lang, CourierStrings.Language);
        // Enum values double as combo indices, so the string order must match the enum order.
        // Combo clamps anything out of range.
        var theme = Combo([UiStrings.ThemeSystem, UiStrings.ThemeLight, UiStrings.ThemeDark], (int)cur.Theme, UiStrings.ThemeTitle);
        var size = Combo([UiStrings.SizeNormal, UiStrings.SizeLarger], (int)cur.Density, UiStrings.SizeTitle);
        look.Children.Add(Kit.Caption(CourierStrings.Language));
        look.Children.Add(lang);
        look.Children.Add(Kit.Caption(UiStrings.ThemeTitle));
        look.Children.Add(theme);
        look.Children.Add(Kit.Caption(UiStrings.SizeTitle));
        look.Children.Add(size);
        // Handlers are attached after the initial selections so that building the page does not
        // trigger a save.
        theme.SelectionChanged += (_, _) => Apply();
        size.SelectionChanged += (_, _) => Apply();
        lang.SelectionChanged += (_, _) => Apply();
        panel.Children.Add(Kit.Card(look));

        panel.Children.Add(Kit.Split(Kit.Muted(CourierStrings.Version), Kit.Muted(Program.Version)));
        var signOut = Kit.Button(CourierStrings.SignOut, () => home.Window.SignOutAsync(), ButtonKind.Normal)
            .TestId("settings-sign-out");
        signOut.Margin = new Thickness(0, 12, 0, 0);
        panel.Children.Add(signOut);
        Content = Kit.Page(panel);
        // This runs on every load, so the checkbox reflects the current state each time the page
        // is shown.
        Loaded += async (_, _) => ShowAutostart(await CourierAutostart.GetAsync());

        void Apply() {
            // Math.Max turns a missing selection (-1) into the first choice. A null Tag stores no
            // language, meaning the system language.
            var next = new UiPreferences(
                (ThemeChoice)Math.Max(0, theme.SelectedIndex),
                (UiDensity)Math.Max(0, size.SelectedIndex),
                (lang.SelectedItem as ComboBoxItem)?.Tag as string);
            // This must be read before Save, or the stored value would already equal next.
            var languageChanged = next.Language != home.Window.UiPreferences.Load().Language;
            home.Window.UiPreferences.Save(next);
            GarvoraTheme.Apply(next);
            // The home is rebuilt only when the language differs; theme and size changes apply in
            // place.
            if (languageChanged) home.Window.RebuildHome();
        }
    }

    CheckBox ShareBox { get; set; }

    public void Render(CourierUiState ui) => _name.Text = ui.MyName;

    async Task SetAutostartAsync(bool on) {
        // Locking the box prevents a second toggle while the request is pending. ShowAutostart
        // unlocks it only if CanChange allows.
        _autostart.IsEnabled = false;
        ShowAutostart(await CourierAutostart.SetAsync(on));
    }

    void ShowAutostart(AutostartState s) {
        // The box shows the actual outcome, so a refused or failed request snaps it back.
        _autostart.IsChecked = s.Enabled;
        _autostart.IsEnabled = s.CanChange;
    }

    static ComboBox Combo(string[] items, int selected, string name) {
        var c = new ComboBox {
            MinWidth = 260,
            Margin = new Thickness(0, 2, 0, 10),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        foreach (var it in items) c.Items.Add(it);
        // For example, a stored 5 with two items clamps to 1.
        c.SelectedIndex = Math.Clamp(selected, 0, items.Length - 1);
        AutomationProperties.SetName(c, name);
        return c;
    }
}
