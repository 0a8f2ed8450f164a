/*
 * The window swaps its content between the sign-in host and the courier home screen. It creates
 * one CourierHost per signed-in session and drops it on sign-out. On load it asks the auth
 * sessions whether someone is signed in. A deep link given at startup is handed to the controller
 * the first time the home screen appears, and the host is disposed when the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Auth;
using Garvora.UI.Navigation;
using Garvora.UI.Preferences;
using PelneVex.Screens;
using PelneVex.Strings;

namespace PelneVex;

/// <summary>Окно курьера: вход, пока нет сессии, затем главный экран; выход возвращает ко входу.</summary>
public sealed class CourierWindow : Window
{
    /// <summary>
    /// Auth services come from the environment and outlive each CourierHost; a new host after
    /// sign-in reuses them.
    /// </summary>
    readonly AuthServices _auth = AuthServices.FromEnvironment();
    /// <summary>
    /// Kept only until the first ShowHome, which forwards it and clears it so it is opened once.
    /// </summary>
    string? _deepLink;
    CourierHost? _host;
    CourierHome? _home;

    public CourierWindow(UiPreferencesStore uiPreferences, string? deepLink = null)
    {
        UiPreferences = uiPreferences;
        _deepLink = deepLink;
        Title = AppTitle;
        Width = 1024;
        Height = 760;
        MinWidth = 420;
        MinHeight = 480;
        SetResourceReference(BackgroundProperty, "Garvora.Background");
        SetResourceReference(ForegroundProperty, "Garvora.Foreground");
        SetResourceReference(FontSizeProperty, "Garvora.FontSize");
        Loaded += async (_, _) =>
        {
            if (await _auth.Sessions.IsSignedInAsync()) ShowHome();
            else ShowSignIn();
        };
        // Disposing the host on close cancels the controller's background work and stops location
        // tracking.
        Closed += (_, _) => _host?.Dispose();
    }

    public static string AppTitle => CourierStrings.AppTitle;

    public UiPreferencesStore UiPreferences { get; }

    /// <summary>Снимает push-установку, затем сессию; ресурсы курьера освобождаются, окно возвращается ко входу.</summary>
    public async Task SignOutAsync()
    {
        // _host is cleared before the first await, so a second sign-out started meanwhile returns
        // here instead of tearing the host down twice.
        if (_host is not { } host) return;
        _host = null;
        try
        {
            await host.Push.SignOutAsync(() => _auth.Sessions.SignOutAsync());
        }
        catch (Exception e)
        {
            // If the push channel's sign-out throws, the failure is logged and the session is
            // signed out directly, so the window still returns to sign-in.
            host.Log.Warn("auth", "выход: " + e.Message, e);
            await _auth.Sessions.SignOutAsync();
        }
        // The sign-in screen replaces the home screen before the host is disposed, so the home
        // screen is gone by the time the host's services shut down.
        ShowSignIn();
        host.Dispose();
    }

    /// <summary>Пересобирает главный экран (после смены языка) на той же вкладке.</summary>
    public void RebuildHome()
    {
        if (_host is null || _home is null) return;
        // The selected tab is remembered by its test id, because the rebuilt CourierHome is a new
        // tree with new tab objects.
        var tab = Shell(_home)?.SelectedItem?.TestId;
        _home = new CourierHome(this, _host);
        Title = AppTitle;
        Content = _home;
        if (tab is not null) Shell(_home)?.Select(tab);
    }

    void ShowSignIn()
    {
        _home = null;
        Title = AppTitle;
        // After a successful sign-in the callback shows the home screen, which creates a fresh
        // host.
        Content = new SignInHost(_auth, () =>
        {
            ShowHome();
            return Task.CompletedTask;
        });
    }

    void ShowHome()
    {
        // ??= reuses an existing host, so rebuilding the home screen never starts a second
        // controller.
        _host ??= new CourierHost(this, _auth);
        if (_deepLink is { } link)
        {
            _host.Controller.OpenDeepLink(link);
            _deepLink = null;
        }
        _home = new CourierHome(this, _host);
        Content = _home;
    }

    /// <summary>
    /// Depth-first search over the logical tree that returns the first NavigationShell found, or
    /// null when the content holds none.
    /// </summary>
    static NavigationShell? Shell(DependencyObject root)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            if ((child as NavigationShell ?? Shell(child)) is { } shell) return shell;
        return null;
    }
}
