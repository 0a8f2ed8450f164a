/*
 * Reports and changes whether the courier app starts at Windows sign-in. It checks whether the
 * process runs from a package and uses the startup task in that case, or a per-user Run registry
 * value otherwise. SetAsync never returns the value it was asked for. It returns a fresh reading,
 * through GetAsync or RunEnabled, so the caller sees what Windows actually did.
 */
using System.IO;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace PelneVex.Platform;

/// <summary>What Windows will do when the courier signs in.</summary>
public sealed record AutostartState(bool Enabled, bool CanChange, bool Packaged);

/// <summary>Start with Windows.
///
/// Packaged build: the package's own startup task (`PelneVexStartup`). A disabled task is enabled
/// on request (Windows may ask the user); a task enabled by policy cannot be changed here.
///
/// Portable build: the `HKCU\...\Run` value, which starts this executable with `--minimized`.</summary>
public static class CourierAutostart {
    const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    const string ValueName = "PelneVex";

    public static async Task<AutostartState> GetAsync() {
        // Portable installs can always be changed, because the Run value is per-user and needs no
        // prompt.
        if (!Garvora.Platform.WindowsAppPaths.Package().IsPackaged) return new(RunEnabled(), CanChange: true, Packaged: false);
        try {
            var task = await Windows.ApplicationModel.StartupTask.GetAsync("PelneVexStartup");
            // Enabled and EnabledByPolicy both count as on, but only plain Enabled may be switched
            // off. Disabled may be switched on. Any other state, such as disabled by the user or
            // by policy, reads as off and locked.
            return task.State switch {
                Windows.ApplicationModel.StartupTaskState.Enabled
                    or Windows.ApplicationModel.StartupTaskState.EnabledByPolicy =>
                    new(Enabled: true, CanChange: task.State == Windows.ApplicationModel.StartupTaskState.Enabled, Packaged: true),
                Windows.ApplicationModel.StartupTaskState.Disabled => new(Enabled: false, CanChange: true, Packaged: true),
                _ => new(Enabled: false, CanChange: false, Packaged: true),
            };
        } catch (Exception) { return new(false, CanChange: false, Packaged: true); }
    }

    public static async Task<AutostartState> SetAsync(bool enabled) {
        if (!Garvora.Platform.WindowsAppPaths.Package().IsPackaged) {
            SetRun(enabled);
            return new(RunEnabled(), CanChange: true, Packaged: false);
        }
        try {
            var task = await Windows.ApplicationModel.StartupTask.GetAsync("PelneVexStartup");
            // Only the two user-changeable states are acted on. The RequestEnableAsync result is
            // discarded because GetAsync reads the outcome afterwards.
            if (enabled && task.State == Windows.ApplicationModel.StartupTaskState.Disabled)
                _ = await task.RequestEnableAsync();
            else if (!enabled && task.State == Windows.ApplicationModel.StartupTaskState.Enabled)
                task.Disable();
        } catch (Exception) { } // fall through to re-read the real state
        return await GetAsync();
    }

    static bool RunEnabled() {
        try {
            using var run = Registry.CurrentUser.OpenSubKey(RunKey);
            // A value counts only if it contains this executable's path, ignoring case, so an
            // entry left by a copy elsewhere reads as off.
            if (run?.GetValue(ValueName) is string v && v.Contains(ExePath(), StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) {
            return false;
        }
    }

    static void SetRun(bool enabled) {
        try {
            using var run = Registry.CurrentUser.CreateSubKey(RunKey);
            if (run is null) return;
            // The path is quoted so a folder with spaces still launches. Passing false to
            // DeleteValue means a missing value is not an error.
            if (enabled) run.SetValue(ValueName, "\"" + ExePath() + "\" --minimized"); else run.DeleteValue(ValueName, false);
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) { }
    }

    /// <summary>
    /// ProcessPath can be null, so fall back to the expected executable beside the app's base
    /// directory.
    /// </summary>
    static string ExePath() => Environment.ProcessPath
        ?? Path.Combine(AppContext.BaseDirectory, "PelneVex.exe");
}
