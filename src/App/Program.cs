/*
 * The entry point parses two kinds of argument, applies the saved UI theme, then runs the courier
 * window as the main window. The app shuts down when that window closes, and Main returns the code
 * Application.Run gives back.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using Garvora.Core.Platform;
using Garvora.UI.Preferences;
using Garvora.UI.Theme;

namespace PelneVex;

/// <summary>Точка входа: тема и язык из UiPreferences, затем окно курьера.</summary>
public static class Program
{
    /// <summary>
    /// Build metadata after '+' is dropped, so "1.4.0+abc123" becomes "1.4.0". Without the
    /// informational attribute the assembly version is used, and "0" if that is missing too.
    /// </summary>
    public static string Version { get; } =
        typeof(Program).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? typeof(Program).Assembly.GetName().Version?.ToString() ?? "0";

    /// <param name="args"><c>--minimized</c> (автозапуск) и/или ссылка <c>courier://order/{id}</c> (из тоста).</param>
    [STAThread]
    public static int Main(string[] args)
    {
        var minimized = args.Contains("--minimized", StringComparer.OrdinalIgnoreCase);
        // Only the first argument with the courier: scheme is kept; case does not matter here.
        var link = args.FirstOrDefault(a => a.StartsWith("courier:", StringComparison.OrdinalIgnoreCase));

        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        var store = new UiPreferencesStore(Path.Combine(AppDataLayout.For("PelneVex").Root, "ui.json"));
        // The theme is applied before the window is built, so its resource references resolve
        // against the saved theme.
        GarvoraTheme.Apply(store.Load());
        var window = new CourierWindow(store, link);
        if (minimized) window.WindowState = WindowState.Minimized;
        return app.Run(window);
    }
}
