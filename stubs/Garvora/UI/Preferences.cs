// Stand-in for the maker's Garvora.UI.Preferences: theme, size and language, kept in a JSON file; the
// language is applied to GarvoraLanguage.Current on load and save.
using System.Text.Json;
using Garvora.UI.Localization;

namespace Garvora.UI.Preferences;

public enum ThemeChoice { System, Light, Dark }

public enum UiDensity { Normal, Larger }

/// <summary>Language null follows the system's.</summary>
public sealed record UiPreferences(ThemeChoice Theme, UiDensity Density, string? Language)
{
    public static UiPreferences Default { get; } = new(ThemeChoice.System, UiDensity.Normal, null);
}

public sealed class UiPreferencesStore(string path)
{
    public UiPreferences Load()
    {
        UiPreferences prefs;
        try
        {
            prefs = File.Exists(path)
                ? JsonSerializer.Deserialize<UiPreferences>(File.ReadAllText(path), JsonSerializerOptions.Web) ?? UiPreferences.Default
                : UiPreferences.Default;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            prefs = UiPreferences.Default;
        }
        GarvoraLanguage.Current = GarvoraLanguage.Of(prefs.Language);
        return prefs;
    }

    public void Save(UiPreferences prefs)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(prefs, JsonSerializerOptions.Web));
        GarvoraLanguage.Current = GarvoraLanguage.Of(prefs.Language);
    }
}
